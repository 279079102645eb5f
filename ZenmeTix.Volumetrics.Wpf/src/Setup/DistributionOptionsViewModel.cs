/*
 * Exposes the distribution settings of the active prospect and keeps them in step with the
 * app-wide UiConfig. The constructor tracks the active prospect as a property. Each time a
 * prospect arrives, it copies the prospect's stored view type and auto-update option in through
 * the setters. Whenever the prospect's clipping flag changes, it adjusts the global
 * distribution-limit option. Both setters write to the prospect config, when there is one, and to
 * UiConfig before raising change notifications. The clipping command turns clips on directly but
 * asks the view through an interaction before turning them off.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Extensions;


namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public class DistributionOptionsViewModel : ReactiveObject
    {
        public DistributionOptionsViewModel() 
        {
            // Nulls are filtered out, so Prospect keeps the last non-null active prospect and is
            // null only until the first one arrives; both the observation and the property updates
            // run on the main thread.
            _Prospect = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged.ObserveOn(RxApp.MainThreadScheduler).WhereNotNull().ToProperty(this, x => x.Prospect, out _Prospect, scheduler: RxApp.MainThreadScheduler);

            this.WhenAnyValue(x => x.Prospect)
                .WhereNotNull()
                .Do(_ =>
                {
                    // These go through the setters rather than the fields, so loading a prospect
                    // also pushes its stored choices into UiConfig and writes them back to the
                    // prospect config.
                    CurrentInputAutoUpdateOption = Prospect.Config.DistributionSettings.CurrentInputAutoUpdateOption;
                    ParameterViewType = Prospect.Config.DistributionSettings.IsViewTypeExpanded ?
                        DistributionParameterViewType.Expanded : DistributionParameterViewType.Condensed;
                })
                .Subscribe();


            // When clips are disallowed, each read-write limit option is downgraded to its
            // read-only counterpart and other options are left alone; for example,
            // ReadWriteMinMaxAndLimitToP99andP01 becomes ReadOnlyMinMaxAndLimitToP99andP01.
            this.WhenAnyValue(x => x.Prospect.Config.ShouldAllowClips)
                .Subscribe(shouldAllowClips => {
                    if (!shouldAllowClips) {
                        if (ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00) {
                            ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption = DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00;
                        }
                        if (ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01) {
                            ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption = DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01;
                        }
                    }
                    else {
                        // Re-allowing clips restores the limit option stored in the app-level
                        // config, not one taken from the prospect.
                        ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionLimitOption;
                    }
                });

            // Turning clips on needs no confirmation, and the command yields true.
            ChangeClippingOverrideSetting = ReactiveCommand.CreateFromObservable<bool>(() => {
                if(!Prospect.Config.ShouldAllowClips) {
                    Prospect.Config.ShouldAllowClips = true;
                    return Observable.Return(true);
                }

                // The handler answers true to confirm turning clips off, so the answer is negated.
                // If confirmed, ShouldAllowClips becomes false and the command yields false; if
                // declined, it stays true.
                return ConfirmChangeClippingOverrideSetting.Handle(Unit.Default)
                    .Select(x => !x)
                    .Do(x => Prospect.Config.ShouldAllowClips = x);
            });
        }

        public DistributionParameterViewType ParameterViewType
        {
            get {
                return _ParameterViewType;
            }
            set {
                // The setter can run before any prospect has arrived, so the prospect write is
                // skipped then while UiConfig is still updated.
                if(Prospect != null) {
                    Prospect.Config.DistributionSettings.IsViewTypeExpanded = value == DistributionParameterViewType.Expanded;
                }
                ZenmeTixApp.UiConfig.DistributionParameterViewType = value;
                // The config writes above happen even when the value is unchanged; only the
                // notification depends on a change.
                this.RaiseAndSetIfChanged(ref _ParameterViewType, value);
            }
        }

        public CurrentInputAutoUpdateOptions CurrentInputAutoUpdateOption
        {
            get {
                return _CurrentInputAutoUpdateOption;
            }
            set {
                // Same null guard as ParameterViewType: with no prospect yet, only UiConfig
                // receives the value.
                if(Prospect != null) {
                    Prospect.Config.DistributionSettings.CurrentInputAutoUpdateOption = value;
                }
                ZenmeTixApp.UiConfig.CurrentInputAutoUpdateOption = value;
                this.RaiseAndSetIfChanged(ref _CurrentInputAutoUpdateOption, value);
            }
        }

        /// <summary>
        /// The view's handler should return true when the user confirms turning clipping off.
        /// </summary>
        public Interaction<Unit, bool> ConfirmChangeClippingOverrideSetting { get; } = new Interaction<Unit, bool>();

        public ReactiveCommand<Unit, bool> ChangeClippingOverrideSetting { get; }

        public IProspect Prospect
        {
            get {
                return _Prospect.Value;
            }
        }

        private DistributionParameterViewType _ParameterViewType;
        private CurrentInputAutoUpdateOptions _CurrentInputAutoUpdateOption;
        private readonly ObservableAsPropertyHelper<IProspect> _Prospect;
    }
}
