/*
 * Closes ReactiveUserControl over AreaByNetPayViewModel as a non-generic base class for the view.
 */
using ReactiveUI;


namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
  public class AreaByNetPayViewBase : ReactiveUserControl<AreaByNetPayViewModel>
  {
    public AreaByNetPayViewBase() : base()
    {
    }

  }

}
