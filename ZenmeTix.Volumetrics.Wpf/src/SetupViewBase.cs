/*
 * Fixes the ReactiveUI user control type to SetupViewModel, adding no members.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views
{
  public class SetupViewBase : ReactiveUI.ReactiveUserControl<SetupViewModel>
  {
  }
}
