/*
 * Exposes the application's currently active prospect and its configuration for the CO2
 * mass-to-volume conversion view to bind against. Active-prospect changes flow from the app into
 * Prospect, and each new Prospect then replaces Config. Null active prospects are filtered out, so
 * Prospect keeps the last non-null one.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using DModel = ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public class CCO2MassToVolumeConversionFactorViewModel : ReactiveObject
    {
        private DModel.ProspectConfig _Config;
        public DModel.ProspectConfig Config
        {
            get => _Config;
            set => this.RaiseAndSetIfChanged(ref _Config, value);
        }

        private readonly ObservableAsPropertyHelper<DModel.IProspect> _Prospect;
        public DModel.IProspect Prospect => _Prospect.Value;

        public CCO2MassToVolumeConversionFactorViewModel()
        {
            ZenmeTixApp.GetCurrent<Volumetrics.App>()
            .Prospects
            .ActiveChanged
            .WhereNotNull()
            .ToProperty(this, x => x.Prospect, out _Prospect);

            this.WhenAnyValue(x => x.Prospect)
            .Subscribe(_ =>
            {
                if (!(Prospect is null))
                {
                    // The `as` cast leaves Config null when the prospect's config is not a
                    // ProspectConfig, so bindings through Config see null.
                    Config = Prospect.Config as DModel.ProspectConfig;
                }
            });
        }
    }
}
