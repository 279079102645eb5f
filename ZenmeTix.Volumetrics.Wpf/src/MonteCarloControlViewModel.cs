/*
 * Prepares the active prospect's shared chance calculator for a fresh zone-combination run and
 * reports its progress to the view. The constructor binds the calculator to the prospect,
 * recalculates implied chances, clears earlier results and counters, and schedules a reset of the
 * Monte Carlo engine. The BuildZoneCombos command builds the combinations on the task pool.
 * Meanwhile, the calculator's StateChanged stream is moved to the UI thread and feeds
 * CurrentZoneComboNumber. Dispose releases that property's subscription.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf;
using MathNet.Numerics;
using Microsoft.AppCenter.Analytics;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using Splat;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class MonteCarloControlViewModel : ReactiveObject, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Backed by the helper created in the constructor, so it reads 0 until the calculator
        /// reports a state.
        /// </summary>
        readonly ObservableAsPropertyHelper<long> _CurrentZoneComboNumber; public long CurrentZoneComboNumber => _CurrentZoneComboNumber.Value;
        private double _PercentComplete; public double PercentComplete { get => _PercentComplete; set => this.RaiseAndSetIfChanged(ref _PercentComplete, value); }
        private double _NumberOfZonesCombosToCalculate; public double NumberOfZonesCombosToCalculate { get => _NumberOfZonesCombosToCalculate; set => this.RaiseAndSetIfChanged(ref _NumberOfZonesCombosToCalculate, value); }
        private int _PureSuccessZonesCount; public int PureSuccessZonesCount { get => _PureSuccessZonesCount; set => this.RaiseAndSetIfChanged(ref _PureSuccessZonesCount, value); }
        private int _DiceyZonesCount; public int DiceyZonesCount { get => _DiceyZonesCount; set => this.RaiseAndSetIfChanged(ref _DiceyZonesCount, value); }
        public IObservable<bool> CanGenerateCombos { get; }
        public ReactiveCommand<Unit, bool> BuildZoneCombos { get; }


        public MonteCarloControlViewModel()
        {
            Prospect = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active;

            MainVM = Splat.Locator.Current.GetService<MainViewModel>();

            this.ChanceCalculator = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Calculator.ChanceCalculator;
            this.ChanceCalculator.Prospect = this.Prospect;
            ZenmeTix.Volumetrics.ChanceCalculator.RecalculateComponentImpliedChances(Prospect);

            // The calculator comes from the app and is shared, so results and counters from an
            // earlier run are cleared here before any new build starts.
            this.ChanceCalculator.IsInitialized = false;
            this.ChanceCalculator.ZoneCombinationProbabilities.Clear();
            this.ChanceCalculator.ZonesCombosCompleted = 0;

            // Read after the reset so the progress target reflects the current prospect.
            NumberOfZonesCombosToCalculate = this.ChanceCalculator.NumberOfCombinationsWithoutSharedFailure;

            // The command's result is the bool returned by CreateZoneCombinations.
            this.BuildZoneCombos = ReactiveCommand.CreateFromObservable(this.buildZoneCombosAsync);

            // set up tracking for the progress of the zone combination calculation
            var currentZoneComboNumberObservable = this.ChanceCalculator.StateChanged.DistinctUntilChanged().ObserveOn(RxApp.MainThreadScheduler).Publish().RefCount();
            // The published, ref-counted stream shares one subscription to StateChanged, and
            // ToProperty raises change notifications on the UI thread for each distinct value.
            this._CurrentZoneComboNumber =
              currentZoneComboNumberObservable
              .Select(x => x)
              .DistinctUntilChanged()
              .ToProperty(this, nameof(this.CurrentZoneComboNumber), initialValue: 0)
              .DisposeWith(this.disposables);

            // Re-evaluated whenever Prospect.Data changes. It is true when at most 15 active zones
            // have a geologic chance below 1.0. For example, 15 such zones allow generation and 16
            // do not, while zones at exactly 1.0 never count.
            this.CanGenerateCombos = this.WhenAnyValue(
                    x => x.Prospect.Data,
                    (prospectData) => (prospectData.Zones.Where(ac => ac.IsActive).Where(w => w.Chances.GeologicChance.Chance < 1.0)).Count() <= 15);

            // Exact equality is used, so a zone at 0.9999 is counted as dicey rather than pure
            // success.
            this.PureSuccessZonesCount = this.Prospect.Data.Zones.Where(x => x.IsActive).Where(z => z.Chances.GeologicChance.Chance == 1.0).Count();
            this.DiceyZonesCount = this.Prospect.Data.Zones.Where(x => x.IsActive).Where(z => z.Chances.GeologicChance.Chance != 1.0).Count();

            ZenmeTix.Wpf.ZenmeTixApp.CurrentMonteCarlo.Simulator.Engine.ScheduleReset();
        }

        /// <summary>
        /// Defer delays the blocking CreateZoneCombinations call until subscription, and each
        /// command execution runs it again. SubscribeOn moves that call onto the task pool so the
        /// UI thread stays free.
        /// </summary>
        private IObservable<bool> buildZoneCombosAsync()
        {
            return Observable.
                Defer(() =>
                {
                    var result = Observable.Return(this.ChanceCalculator.CreateZoneCombinations());
                    return result;
                }
                ).SubscribeOn(RxApp.TaskpoolScheduler);
        }

        public IProspect Prospect { get; set; }
        public MainViewModel MainVM { get; set; }

        private ChanceCalculator _ChanceCalculator; public ChanceCalculator ChanceCalculator { get => _ChanceCalculator; set => this.RaiseAndSetIfChanged(ref _ChanceCalculator, value); }
        #region IDisposable Support
        private bool wasAlreadyDisposed = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!wasAlreadyDisposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();

                }

                wasAlreadyDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable Support
    }
}
