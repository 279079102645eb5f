/*
 * Holds the complex-trap state for one zone. It picks the rock-volume model that matches the
 * zone's evaluation method and keeps that model's P99 and P01 values filled from the active
 * prospect's distribution for ParentProperty. SetP99P10 runs once during construction and again
 * whenever the second-element flag or either element's value or chance changes. When no enabled
 * mapping is found, the view model switches to deterministic mode and sets both percentiles to
 * zero.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume
{
    public class ComplexTrapViewModel : ReactiveObject, IZoneViewModel
    {
        public Func<double, string> InstanceToViewConversion { get; set; } = (x => x.ToString("N1"));
        public Func<string, double> ViewToInstanceConversion { get; set; } = (x => ZenmeTixConvert.ToDouble(x, double.NaN));

        /// <summary>
        /// RockVolume must be chosen before SetP99P10 and the subscriptions run, since both read
        /// RockVolume.ComplexTrap. Any method other than net rock volume or area x net pay falls
        /// through to the area-by-depth model.
        /// </summary>
        public ComplexTrapViewModel(IZone zone, string parentProperty)
        {
            Zone = zone;

            // Net rock volume
            if (Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.NetRockVolume)
            {
                RockVolume = zone.Volume.NetRockVolume;
            }
            // Area x Net Pay
            else if (Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AreaXNet)
            {
                RockVolume = zone.Volume.AreaXNetPayRockVolume;
            }
            // Area x Depth
            else
            {
                RockVolume = zone.Volume.AvDRockVolume;
            }

            ParentProperty = parentProperty;

            // ParentProperty is assigned first because the distribution lookup filters on it.
            SetP99P10();

            // Skip(1) drops the value that WhenAnyValue emits on subscription, which avoids a
            // repeat of the call just above. Recalculation is moved onto the dispatcher.
            this.WhenAnyValue(x => x.RockVolume.ComplexTrap.UseSecondComplexTrap)
                .Skip(1)
                .ObserveOnDispatcher()
                .Subscribe(_ => { SetP99P10(); });

            this.WhenAnyValue(x => x.RockVolume.ComplexTrap.ComplexTrapElement2)
                .Skip(1)
                .ObserveOnDispatcher()
                .Subscribe(_ => { SetP99P10(); });

            this.WhenAnyValue(x => x.RockVolume.ComplexTrap.ComplexTrapChance1)
                .Skip(1)
                .ObserveOnDispatcher()
                .Subscribe(_ => { SetP99P10(); });

            this.WhenAnyValue(x => x.RockVolume.ComplexTrap.ComplexTrapElement1)
                .Skip(1)
                .ObserveOnDispatcher()
                .Subscribe(_ => { SetP99P10(); });

            this.WhenAnyValue(x => x.RockVolume.ComplexTrap.ComplexTrapChance2)
                .Skip(1)
                .ObserveOnDispatcher()
                .Subscribe(_ => { SetP99P10(); });

            // The commands only return Unit.Default; the view watches them to open help windows.
            ShowHelp1 = ReactiveCommand.Create(() => { return Unit.Default; });
            ShowHelp2 = ReactiveCommand.Create(() => { return Unit.Default; });
        }

        /// <summary>
        /// Both element labels in the view display this value.
        /// </summary>
        private string _Name = "";
        public string Name
        {
            get { return _Name; }
            set { this.RaiseAndSetIfChanged(ref _Name, value); }
        }

        private bool _IsDeterministic;
        public bool IsDeterministic
        {
            get { return _IsDeterministic; }
            set { this.RaiseAndSetIfChanged(ref _IsDeterministic, value); }
        }

        /// <summary>
        /// Each call recomputes statistics from scratch, so every edit to a watched input runs the
        /// distribution again.
        /// </summary>
        public void SetP99P10()
        {
            // Find the enabled distribution mapped to the parent property
            var probMap = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Distributions;
            // The first enabled mapping for the property is taken. The as-cast gives null if that
            // entry is not a DistributionMapping.
            var distMap = probMap?.Where(x => x.Property == ParentProperty && x.IsEnabled).FirstOrDefault() as DistributionMapping;

            // If distribution property is disabled use deterministic properties
            if (distMap == null || !distMap.IsEnabled)
            {
                // Null here covers no active prospect, no matching enabled mapping, or a mapping
                // of another type; all of these lead to deterministic mode.
                IsDeterministic = true;
                RockVolume.ComplexTrap.P99 = 0;
                RockVolume.ComplexTrap.P01 = 0;
            }
            else
            {
                var dist = distMap.GetDistribution();
                // The statistics come from GetStatistics with null and 10000 as its arguments.
                // Only P99 and P01 are kept from the result.
                var distStats = dist.GetStatistics(null, 10000);

                IsDeterministic = false;
                RockVolume.ComplexTrap.P99 = distStats.P99;
                RockVolume.ComplexTrap.P01 = distStats.P01;
            }
        }

        /// <summary>
        /// This names the distribution property that SetP99P10 looks for. Changing it later does
        /// not start a new lookup by itself.
        /// </summary>
        public string ParentProperty
        {
            get { return _ParentProperty; }
            set { this.RaiseAndSetIfChanged(ref _ParentProperty, value); }
        }

        public string ComplexTrapProperty1
        {
            get { return _ComplexTrapProperty1; }
            set { this.RaiseAndSetIfChanged(ref _ComplexTrapProperty1, value); }
        }

        public string ComplexTrapProperty2
        {
            get { return _ComplexTrapProperty2; }
            set { this.RaiseAndSetIfChanged(ref _ComplexTrapProperty2, value); }
        }

        private string _ParentProperty;
        private string _ComplexTrapProperty1;
        private string _ComplexTrapProperty2;

        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        public IRockVolumeModel RockVolume
        {
            get { return _RockVolume; }
            set { this.RaiseAndSetIfChanged(ref _RockVolume, value); }
        }

        public ReactiveCommand<Unit, Unit> ShowHelp1 { get; }
        public ReactiveCommand<Unit, Unit> ShowHelp2 { get; }
        private IZone _Zone;
        private IRockVolumeModel _RockVolume;

        public System.IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }
    }
}
