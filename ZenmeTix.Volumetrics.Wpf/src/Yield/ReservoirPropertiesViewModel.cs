/*
 * Holds a zone and exposes its Yield as the read-only YieldModel through an
 * ObservableAsPropertyHelper that follows Zone.Yield. It also carries the disable-flag observable
 * that the view passes to its probabilistic inputs.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Yield;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    public class ReservoirPropertiesViewModel : ReactiveObject
    {
        private IZone _Zone;
        private readonly ObservableAsPropertyHelper<YieldModel> _YieldModel;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        public ReservoirPropertiesViewModel ()
        {
            // Null yields are filtered out, so YieldModel keeps the last non-null yield and stays
            // null until the first one arrives. Select(x => x) passes values through unchanged.
            this.WhenAnyValue (x => x.Zone.Yield)
                .Select (x => x)
                .WhereNotNull ()
                .ToProperty (this, x => x.YieldModel, out _YieldModel);
        }

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged (ref _Zone, value);
        }

        public YieldModel YieldModel => _YieldModel.Value;

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged (ref _DisableProbabalisticInputsUpdate, value);
        }
    }
}
