/*
 * Connects a WPF user control to a WindowAroundPercentilesFilterViewModel for a filter that keeps
 * values within a window around one or more chosen percentiles. Six check boxes select which
 * reference statistics are used (P90, P50, mean, P10 and two custom percentiles). Three text
 * inputs hold the two custom percentile values and the window half-width. Read-only text fields
 * show each statistic's preview as a low-side and a high-side pair of value and percentile. All
 * bindings are created when the control activates and are released when it deactivates.
 */
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System.Reactive.Disposables;

namespace ZenmeTix.Wpf.Controls {
  public partial class WindowAroundPercentilesFilterView
      : WindowAroundPercentilesFilterViewBase {

    /// <summary>
    /// The constructor creates its own view model, so the control works without a parent supplying
    /// one; a parent can still replace ViewModel later.
    /// </summary>
    public WindowAroundPercentilesFilterView() {
      InitializeComponent();
      // The view model is set before WhenActivated runs, so the bindings below have an instance to
      // attach to when the control first activates.
      this.ViewModel = new WindowAroundPercentilesFilterViewModel();

      // Each binding is added to the disposables of this activation and torn down on deactivation.
      // Without DisposeWith, every reactivation would stack a second copy of each subscription on
      // the same controls.
      this.WhenActivated(disposables => {
        // DataContext follows ViewModel, including later replacements, so any plain XAML {Binding}
        // expressions resolve against the same object as these typed bindings.
        this.WhenAnyValue(v => v.ViewModel)
            .BindTo(this, v => v.DataContext)
            .DisposeWith(disposables);
        // This and the five Bind calls after it are two-way, so ticking an option updates the view
        // model and a change made in code updates the check box.
        this
            .Bind(
                this.ViewModel,
                vm => vm.ShouldUseP90,
                view => view.ShouldUseP90Option.IsChecked)
            .DisposeWith(disposables);
        this
            .Bind(
                this.ViewModel,
                vm => vm.ShouldUseP50,
                view => view.ShouldUseP50Option.IsChecked)
            .DisposeWith(disposables);
        this
            .Bind(
                this.ViewModel,
                vm => vm.ShouldUseMean,
                view => view.ShouldUseMeanOption.IsChecked)
            .DisposeWith(disposables);
        this
            .Bind(
                this.ViewModel,
                vm => vm.ShouldUseP10,
                view => view.ShouldUseP10Option.IsChecked)
            .DisposeWith(disposables);
        this
            .Bind(
                this.ViewModel,
                vm => vm.ShouldUseCustom,
                view => view.ShouldUseCustomOption.IsChecked)
            .DisposeWith(disposables);
        this
            .Bind(
                this.ViewModel,
                vm => vm.ShouldUseSecondCustom,
                view => view.ShouldUseSecondCustomOption.IsChecked)
            .DisposeWith(disposables);
        // The same PercentileConverter converts in both directions, so text shown in the box goes
        // back into the view model in the same form. The validator accepts only values from 0 to 1
        // inclusive.
        this
            .BindTextInput(
                this.ViewModel,
                vm => vm.CustomPValue,
                view => view.CustomPValueInput.Text,
                vmToViewConverterOverride: Converters.PercentileConverter.Instance,
                viewToVmConverterOverride: Converters.PercentileConverter.Instance,
                validator: x => ValidationHelper.Initialize(x)
                    .IsGreaterThanOrEqualTo(0, null, "N0")
                    .IsLessThanOrEqualTo(1, null, "N0")
                    .Validate())
            .DisposeWith(disposables);
        // Uses the same conversion and the same 0 to 1 range as the first custom percentile, so
        // both custom inputs behave alike.
        this
            .BindTextInput(
                this.ViewModel,
                vm => vm.SecondCustomPValue,
                view => view.SecondCustomPValueInput.Text,
                vmToViewConverterOverride: Converters.PercentileConverter.Instance,
                viewToVmConverterOverride: Converters.PercentileConverter.Instance,
                validator: x => ValidationHelper.Initialize(x)
                    .IsGreaterThanOrEqualTo(0, null, "N0")
                    .IsLessThanOrEqualTo(1, null, "N0")
                    .Validate())
            .DisposeWith(disposables);
        // The half-width input has no converter override and only a lower bound: any value of 0 or
        // more passes, and zero is allowed.
        this
            .BindTextInput(
                this.ViewModel,
                vm => vm.WindowHalfWidth,
                view => view.WindowHalfWidthInput.Text,
                validator: x => ValidationHelper.Initialize(x)
                    .IsGreaterThanOrEqualTo(0, null, "N0")
                    .Validate())
            .DisposeWith(disposables);
        // Each preview is a pair in which Item1 is the low side and Item2 the high side of the
        // window. Values are shown with one decimal place. "N" formats follow the current culture,
        // so 1234.56 shows as "1,234.6" under en-US.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P90Preview.Item1.Value,
                view => view.P90PreviewLowsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        // Percentiles are held as fractions and scaled to percent with two decimals, for example
        // 0.125 becomes "12.50". No percent sign is added here.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P90Preview.Item1.Percentile,
                view => view.P90PreviewLowsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P90Preview.Item2.Value,
                view => view.P90PreviewHighsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P90Preview.Item2.Percentile,
                view => view.P90PreviewHighsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        // The P50 preview uses the same four-field layout and the same formats as P90.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P50Preview.Item1.Value,
                view => view.P50PreviewLowsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P50Preview.Item1.Percentile,
                view => view.P50PreviewLowsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P50Preview.Item2.Value,
                view => view.P50PreviewHighsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P50Preview.Item2.Percentile,
                view => view.P50PreviewHighsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        // Only Item1 supplies ReferencePercentile, so the mean's own percentile is shown once, in
        // the same percent form as the other percentile fields.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.MeanPreview.Item1.ReferencePercentile,
                view => view.MeanPercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        // The mean's low and high sides are shown in the same value and percentile formats as the
        // fixed percentiles.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.MeanPreview.Item1.Value,
                view => view.MeanPreviewLowsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.MeanPreview.Item1.Percentile,
                view => view.MeanPreviewLowsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.MeanPreview.Item2.Value,
                view => view.MeanPreviewHighsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.MeanPreview.Item2.Percentile,
                view => view.MeanPreviewHighsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        // The P10 preview repeats the P90 layout and formats.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P10Preview.Item1.Value,
                view => view.P10PreviewLowsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P10Preview.Item1.Percentile,
                view => view.P10PreviewLowsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P10Preview.Item2.Value,
                view => view.P10PreviewHighsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.P10Preview.Item2.Percentile,
                view => view.P10PreviewHighsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        // NaN in CustomPValue collapses both custom statistic elements. Collapsed removes them
        // from layout instead of leaving empty space. Any other value, 0 and 1 included, makes
        // them visible.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.CustomPValue,
                view => view.PCustomStatistics0.Visibility,
                x => double.IsNaN(x)
                    ? System.Windows.Visibility.Collapsed
                    : System.Windows.Visibility.Visible)
            .DisposeWith(disposables);
        // This is the second element tied to the same NaN check, so both parts of the custom
        // preview appear and disappear together.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.CustomPValue,
                view => view.PCustomStatistics1.Visibility,
                x => double.IsNaN(x)
                    ? System.Windows.Visibility.Collapsed
                    : System.Windows.Visibility.Visible)
            .DisposeWith(disposables);
        // The custom preview fields still update while hidden; visibility depends only on
        // CustomPValue and not on these values.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PCustomPreview.Item1.Value,
                view => view.PCustomPreviewLowsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PCustomPreview.Item1.Percentile,
                view => view.PCustomPreviewLowsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PCustomPreview.Item2.Value,
                view => view.PCustomPreviewHighsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PCustomPreview.Item2.Percentile,
                view => view.PCustomPreviewHighsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        // The second custom percentile uses its own NaN check, so either custom preview can be
        // shown without the other.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.SecondCustomPValue,
                view => view.PSecondCustomStatistics0.Visibility,
                x => double.IsNaN(x)
                    ? System.Windows.Visibility.Collapsed
                    : System.Windows.Visibility.Visible)
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.SecondCustomPValue,
                view => view.PSecondCustomStatistics1.Visibility,
                x => double.IsNaN(x)
                    ? System.Windows.Visibility.Collapsed
                    : System.Windows.Visibility.Visible)
            .DisposeWith(disposables);
        // These bindings fill the second custom preview with the same value and percent formats as
        // every other preview.
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PSecondCustomPreview.Item1.Value,
                view => view.PSecondCustomPreviewLowsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PSecondCustomPreview.Item1.Percentile,
                view => view.PSecondCustomPreviewLowsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PSecondCustomPreview.Item2.Value,
                view => view.PSecondCustomPreviewHighsideValue.Text,
                x => x.ToString("N1"))
            .DisposeWith(disposables);
        this
            .OneWayBind(
                this.ViewModel,
                vm => vm.PSecondCustomPreview.Item2.Percentile,
                view => view.PSecondCustomPreviewHighsidePercentile.Text,
                x => (x * 100).ToString("N2"))
            .DisposeWith(disposables);
      });
    }

  }

  /// <summary>
  /// A XAML root cannot name a generic base type, so this non-generic subclass of
  /// ReactiveUserControl closes the generic. The partial class above derives from it and gets a
  /// typed ViewModel property.
  /// </summary>
  public class WindowAroundPercentilesFilterViewBase
      : ReactiveUserControl<WindowAroundPercentilesFilterViewModel> { }

}
