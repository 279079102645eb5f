/*
 * View model for a filter that keeps trials in a window around chosen percentiles and, optionally,
 * the mean. Its settings feed two reactive paths. Filter is rebuilt from every setting and is null
 * when no source is ticked or the width is negative. The previews ask the parent's viewer which
 * first and last trials a window around one point would keep; they are subscribed on the task pool
 * scheduler and published on the main thread scheduler.
 */
using ZenmeTix.MonteCarlo;
using Newtonsoft.Json;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    public class WindowAroundPercentilesFilterViewModel : ReactiveObject, ITrialDataFilterViewModel
    {
        /// <summary>
        /// Half width of the window around each chosen point; the constructor sets 3, and the
        /// preview stream clamps negative values to 0.
        /// </summary>
        private int _WindowHalfWidth;
        public int WindowHalfWidth { get => _WindowHalfWidth; set => this.RaiseAndSetIfChanged(ref _WindowHalfWidth, value); }


        private bool _ShouldUseP90;
        public bool ShouldUseP90 { get => _ShouldUseP90; set => this.RaiseAndSetIfChanged(ref _ShouldUseP90, value); }

        private bool _ShouldUseP50;
        public bool ShouldUseP50 { get => _ShouldUseP50; set => this.RaiseAndSetIfChanged(ref _ShouldUseP50, value); }

        private bool _ShouldUseP10;
        public bool ShouldUseP10 { get => _ShouldUseP10; set => this.RaiseAndSetIfChanged(ref _ShouldUseP10, value); }

        private bool _ShouldUseMean;
        public bool ShouldUseMean { get => _ShouldUseMean; set => this.RaiseAndSetIfChanged(ref _ShouldUseMean, value); }

        private bool _ShouldUseCustom;
        public bool ShouldUseCustom { get => _ShouldUseCustom; set => this.RaiseAndSetIfChanged(ref _ShouldUseCustom, value); }

        /// <summary>
        /// NaN means unset: the constructor starts both custom values at NaN, and the custom
        /// preview streams drop NaN values.
        /// </summary>
        private double _CustomPValue;
        public double CustomPValue { get => _CustomPValue; set => this.RaiseAndSetIfChanged(ref _CustomPValue, value); }

        private bool _ShouldUseSecondCustom;
        public bool ShouldUseSecondCustom { get => _ShouldUseSecondCustom; set => this.RaiseAndSetIfChanged(ref _ShouldUseSecondCustom, value); }

        private double _SecondCustomPValue;
        public double SecondCustomPValue { get => _SecondCustomPValue; set => this.RaiseAndSetIfChanged(ref _SecondCustomPValue, value); }



        /// <summary>
        /// Each preview pair holds the first and last trial the viewer returns for a window around
        /// that single point.
        /// </summary>
        public (TrialInfo start, TrialInfo end) P90Preview => _P90Preview.Value;
        private readonly ObservableAsPropertyHelper<(TrialInfo start, TrialInfo end)> _P90Preview;

        public (TrialInfo start, TrialInfo end) P50Preview => _P50Preview.Value;
        private readonly ObservableAsPropertyHelper<(TrialInfo start, TrialInfo end)> _P50Preview;

        public (TrialInfo start, TrialInfo end) MeanPreview => _MeanPreview.Value;
        private readonly ObservableAsPropertyHelper<(TrialInfo start, TrialInfo end)> _MeanPreview;

        public (TrialInfo start, TrialInfo end) P10Preview => _P10Preview.Value;
        private readonly ObservableAsPropertyHelper<(TrialInfo start, TrialInfo end)> _P10Preview;

        public (TrialInfo start, TrialInfo end) PCustomPreview => _PCustomPreview.Value;
        private readonly ObservableAsPropertyHelper<(TrialInfo start, TrialInfo end)> _PCustomPreview;
        public (TrialInfo start, TrialInfo end) PSecondCustomPreview => _PSecondCustomPreview.Value;
        private readonly ObservableAsPropertyHelper<(TrialInfo start, TrialInfo end)> _PSecondCustomPreview;

        /// <summary>
        /// Supplies the Viewer used by every preview; preview values are dropped while the viewer
        /// is null.
        /// </summary>
        private FilterSelectorViewModel _ParentVm;
        public FilterSelectorViewModel ParentVm { get => _ParentVm; set => this.RaiseAndSetIfChanged(ref _ParentVm, value); }

        private string _FilteredProperty;
        public string FilteredPropertyLabelString { get => _FilteredProperty; set => this.RaiseAndSetIfChanged(ref _FilteredProperty, value); }

        /// <summary>
        /// Null when the settings check in the constructor fails, otherwise a new filter built from
        /// the settings at that moment.
        /// </summary>
        private readonly ObservableAsPropertyHelper<ITrialInfoFilter> _Filter;
        public ITrialInfoFilter Filter => _Filter.Value;

        public WindowAroundPercentilesFilterViewModel()
        {
            // Defaults tick the mean and the three fixed percentiles and leave both custom values
            // off and unset.
            WindowHalfWidth = 3;
            ShouldUseMean = true;
            ShouldUseP90 = true;
            ShouldUseP50 = true;
            ShouldUseP10 = true;
            ShouldUseCustom = false;
            CustomPValue = double.NaN;
            ShouldUseSecondCustom = false;
            SecondCustomPValue = double.NaN;

            // Any change to one of the nine settings re-runs the check and rebuilds Filter, so
            // every edit produces a new filter instance; a negative half width or no ticked source
            // yields null.
            this.WhenAnyValue(
                    x => x.WindowHalfWidth,
                    x => x.ShouldUseMean,
                    x => x.ShouldUseP90,
                    x => x.ShouldUseP50,
                    x => x.ShouldUseP10,
                    x => x.ShouldUseCustom,
                    x => x.CustomPValue,
                    x => x.ShouldUseSecondCustom,
                    x => x.SecondCustomPValue,
                    (halfWidth, mean, p90, p50, p10, useCustom, pCustom, useSecondCustom, pSecondCustom) =>
                    {
                        //… Just a check that something is present, otherwise it would just filter down
                        //… to only the results in `windowHalfWidth` of the start.
                        if (halfWidth >= 0
                            && (mean || p90 || p50 || p10
                                || (useCustom && (pCustom >= 0 || pCustom <= 1))
                                || (useSecondCustom && (pSecondCustom >= 0 || pSecondCustom <= 1)))
                            )
                            return true;
                        else
                            return false;
                    }
                )
                .Select(x => x ? buildFilter() : null)
                .ToProperty(this, nameof(Filter), out _Filter);

            // Combines the width and viewer with the viewer's Changed events, so previews
            // recompute whenever any of them fires; CombineLatest emits nothing until Changed has
            // fired at least once. Emissions without a viewer are dropped, and a negative width is
            // clamped, so -2 becomes 0.
            var windowHalfWidth = this.WhenAnyValue(x => x.WindowHalfWidth, x => x.ParentVm.Viewer).CombineLatest(this.WhenAnyObservable(x => x.ParentVm.Viewer.Changed), (a, evt) => (halfWidth: a.Item1, viewer: a.Item2, evt))
                .Where(x => x.viewer != null)
                .Select(x => x.halfWidth > 0 ? x.halfWidth : 0)
                .SubscribeOn(RxApp.TaskpoolScheduler);


            // The four fixed previews share the width stream; results move to the main thread
            // scheduler before the properties raise change notifications.
            windowHalfWidth.Select(x => previewFilter(0.9, x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, nameof(P90Preview), out _P90Preview);
            windowHalfWidth.Select(x => previewFilter(0.5, x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, nameof(P50Preview), out _P50Preview);
            // NaN skips the percentile branch in previewFilter, so this preview depends only on
            // the mean setting.
            windowHalfWidth.Select(x => previewFilter(double.NaN, x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, nameof(MeanPreview), out _MeanPreview);
            windowHalfWidth.Select(x => previewFilter(0.1, x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, nameof(P10Preview), out _P10Preview);



            // NaN custom values are filtered out, so this preview keeps its initial pair of
            // TrialInfo.Default until a real value arrives; after that it updates on width or
            // value changes.
            windowHalfWidth.CombineLatest(
                    this.WhenAnyValue(x => x.CustomPValue).Where(x => !double.IsNaN(x)),
                    (halfWidth, customPValue) => (halfWidth: halfWidth, customPValue: customPValue)
                )
                .Select(x => previewFilter(x.customPValue, x.halfWidth))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, nameof(PCustomPreview), out _PCustomPreview, () => (TrialInfo.Default, TrialInfo.Default));

            windowHalfWidth.CombineLatest(
                    this.WhenAnyValue(x => x.SecondCustomPValue).Where(x => !double.IsNaN(x)),
                    (halfWidth, customPValue) => (halfWidth: halfWidth, customPValue: customPValue)
                )
                .Select(x => previewFilter(x.customPValue, x.halfWidth))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, nameof(PSecondCustomPreview), out _PSecondCustomPreview, () => (TrialInfo.Default, TrialInfo.Default));

        }

        /// <summary>
        /// Reads the properties as they are at call time.
        /// </summary>
        private ITrialInfoFilter buildFilter()
        {
            var result = new WindowAroundPercentilesFilter()
            {
                WindowHalfWidth = WindowHalfWidth
            };

            // When the mean is unticked, None turns off the mean window, and only the
            // listed percentages are used.
            result.MeanCalculationMethod = ShouldUseMean ? ZenmeTixApp.UiConfig.WindowedPercentileFilter_MeanCalculationMethod : MeanCalculationMethod.None;

            // The order is fixed: 0.9, 0.5, 0.1, first custom, second custom. For example, P90 and
            // P10 ticked plus a custom value of 0.75 gives [0.9, 0.1, 0.75]. Custom values are
            // added as they stand.
            var percentages = new List<double>();
            if (ShouldUseP90) percentages.Add(0.9);
            if (ShouldUseP50) percentages.Add(0.5);
            if (ShouldUseP10) percentages.Add(0.1);
            if (ShouldUseCustom) percentages.Add(CustomPValue);
            if (ShouldUseSecondCustom) percentages.Add(SecondCustomPValue);

            result.Percentages = percentages;
            
            return result;
        }

        /// <summary>
        /// Builds a one-off filter for a single point, asks the viewer which trials it would keep,
        /// and returns only the first and the last.
        /// </summary>
        private (TrialInfo start, TrialInfo end) previewFilter(double percentile, int windowHalfWidth)
        {
            var filter = new WindowAroundPercentilesFilter();
            filter.WindowHalfWidth = windowHalfWidth;
            filter.MeanCalculationMethod = ShouldUseMean ? ZenmeTixApp.UiConfig.WindowedPercentileFilter_MeanCalculationMethod : MeanCalculationMethod.None;

            // A percentile in [0, 1] turns the mean off so the preview shows just that window; for
            // example, 0.5 with width 3 gives Percentages [0.5] and no mean. NaN, or an
            // out-of-range value such as 1.5, leaves only the mean setting chosen above.
            if (!double.IsNaN(percentile) && percentile >= 0 && percentile <= 1)
            {
                filter.MeanCalculationMethod = MeanCalculationMethod.None;
                filter.Percentages = Enumerable.Repeat(percentile, 1);
            }
            // With no percentages and the mean off there is nothing to preview, so the viewer is
            // not called.
            if (filter.Percentages.IsNullOrEmpty() && filter.MeanCalculationMethod == MeanCalculationMethod.None)
                return (TrialInfo.Default, TrialInfo.Default);

            var result = ParentVm.Viewer.PreviewFilter(filter);

            // An empty result gives the type's default value for both ends through FirstOrDefault
            // and LastOrDefault.
            return (result.FirstOrDefault(), result.LastOrDefault());
        }

    }
}
