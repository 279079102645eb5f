/*
 * Gives SelectorTree a non-generic ReactiveUserControl base typed to ISelectorTreeViewModel.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;


namespace ZenmeTix.Wpf.Controls
{
  public class SelectorTreeBase : ReactiveUserControl<ISelectorTreeViewModel>
  {
  }
}
