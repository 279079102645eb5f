/*
 * Wraps one IZone for a threshold row; Zone raises property-change notifications through
 * ReactiveUI, so bindings on paths that start at Zone refresh when it is replaced.
 */
using System.Windows;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using MathNet.Numerics.Distributions;
using ReactiveUI;
using Serilog;

namespace ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds
{
    public class ThresholdLineViewModel : ReactiveObject
    {
        public ThresholdLineViewModel(IZone zone)
        {
            Zone = zone;
        }

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }
        private IZone _Zone;
    }
}
