namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
  using ReactiveUI;

  /// <summary>
  /// Provides a XAML friendly front end for the <see cref="OptionColumnHeightViewModel" />
  /// </summary>
  /// <seealso cref="ReactiveUI.ReactiveUserControl{TViewModel}" />
  public class OptionColumnHeightViewBase : ReactiveUserControl<OptionColumnHeightViewModel>
  {
    /// <summary>
    /// Non-generic base so XAML can declare a control typed to the column height view model.
    /// </summary>
    public OptionColumnHeightViewBase()
    {
    }
  }
}
