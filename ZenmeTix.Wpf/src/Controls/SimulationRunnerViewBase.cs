/*
 * Gives SimulationRunnerView a non-generic ReactiveUserControl base typed to its view model.
 */
using ReactiveUI;


namespace ZenmeTix.Wpf.Controls
{
  public class SimulationRunnerViewBase : ReactiveUserControl<SimulationRunnerViewModel>
  {
  }
}
