/*
 * Code-behind for the distribution options panel, which shows and edits the active prospect's
 * distribution settings: clipping, parameter view type and how current inputs auto-update. The
 * view model is created once in the constructor. On activation the view loads the prospect's
 * stored settings into the controls and view model, and maps the radio buttons to enum values.
 * Turning clips off goes through ChangeClippingOverrideSetting, whose confirmation interaction is
 * answered by a Yes/No dialog. The command's result is then written back to the checkbox. An
 * app-wide read-only limit option can lock the checkbox off entirely.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MathNet.Numerics.Distributions;
using ReactiveUI;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Extensions;
using DModel = ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    /// <summary>
    /// Non-generic base that fixes ReactiveUserControl's view model type to
    /// DistributionOptionsViewModel.
    /// </summary>
    public class DistributionOptionsViewBase : ReactiveUserControl<DistributionOptionsViewModel> { }
    public partial class DistributionOptionsView
    {
        public DistributionOptionsView()
        {
            InitializeComponent();
            // Created once, before activation, so the same view model survives repeated
            // activations, unlike views that rebuild it inside WhenActivated.
            ViewModel = new DistributionOptionsViewModel();

            this.WhenActivated(
                disposables =>
                {
                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);

                    // Seeds the view from each newly set, non-null prospect's stored settings.
                    // IsViewTypeExpanded = true selects Expanded, and false selects Condensed.
                    this.WhenAnyValue(v => v.ViewModel.Prospect)
                        .WhereNotNull()
                        .Subscribe(_ =>
                        {
                            ShouldAllowClips.IsChecked = ViewModel.Prospect.Config.ShouldAllowClips;
                            ViewModel.CurrentInputAutoUpdateOption = ViewModel.Prospect.Config.DistributionSettings.CurrentInputAutoUpdateOption;
                            ViewModel.ParameterViewType = ViewModel.Prospect.Config.DistributionSettings.IsViewTypeExpanded
                                                          ? DistributionParameterViewType.Expanded
                                                          : DistributionParameterViewType.Condensed;
                        })
                        .DisposeWith(disposables);

                    // Each helper links its radio buttons to enum values, is fed the view model's
                    // current value, and writes a picked value back through the setter. These two
                    // Bind calls are not added to disposables.
                    var radioViewTypes = new RadioButtonHelper<DistributionParameterViewType>();
                    radioViewTypes.Register(CondensedViewOption, DistributionParameterViewType.Condensed);
                    radioViewTypes.Register(ExpandedViewOption, DistributionParameterViewType.Expanded);
                    radioViewTypes.Bind(this.WhenAnyValue(x => x.ViewModel.ParameterViewType),
                                        x => { ViewModel.ParameterViewType = x; });

                    var radioAutoUpdates = new RadioButtonHelper<CurrentInputAutoUpdateOptions>();
                    radioAutoUpdates.Register(UpdateCurrentOnMeanChangeOption, CurrentInputAutoUpdateOptions.UpdateToMeanOnStatisticsChange);
                    radioAutoUpdates.Register(UpdateCurrentOnMeanChangeForNewDistributionsOption, CurrentInputAutoUpdateOptions.UpdateToMeanOnFirstStatisticsChange);
                    radioAutoUpdates.Register(DoNotUpdateCurrentInputOption, CurrentInputAutoUpdateOptions.DoNotUpdateAutomatically);
                    radioAutoUpdates.Bind(this.WhenAnyValue(x => x.ViewModel.CurrentInputAutoUpdateOption),
                                        x => { ViewModel.CurrentInputAutoUpdateOption = x; });

                    // Clicking the checkbox runs ChangeClippingOverrideSetting rather than setting
                    // the config directly.
                    this.BindCommand(ViewModel, vm => vm.ChangeClippingOverrideSetting, v => v.ShouldAllowClips)
                        .DisposeWith(disposables);

                    this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ShouldAllowClips)
                                .BindTo(this, x => x.ShouldAllowClips.IsChecked)
                                .DisposeWith(disposables);

                    // For either read-only min/max limit option, clipping is forced off and the
                    // checkbox is disabled. This runs after the bindings above are set up, so it
                    // overrides the initial value they set.
                    if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionLimitOption == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00
                        || ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionLimitOption == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    {
                        ShouldAllowClips.IsChecked = false;
                        ShouldAllowClips.IsEnabled = false;
                    }

                    // Holds only the current handler registration. Assigning a new one disposes
                    // the previous, so a replaced view model never keeps a stale handler, and
                    // Finally disposes the last one.
                    var interactionDisposable = new SerialDisposable();

                    this
                    .WhenAnyValue(x => x.ViewModel)
                    .Do(vm =>
                    {
                        interactionDisposable.Disposable =
                        vm.ConfirmChangeClippingOverrideSetting.RegisterHandler(context =>
                        {
                            return DialogHelpers.DisplayAlert(this,
                                "Confirm Irreversible Action",
                                "Do you really want to turn OFF numerical clips?" + Environment.NewLine + "Doing so will delete any changes to maximum and minimum inputs." + Environment.NewLine + "This cannot be undone.",
                                DialogHelpers.DialogIdentifierSearchStrategy.LowestLevel,
                                "Yes", "No")
                            .Do(selection =>
                            {
                                // The interaction output is true only for selection 0, the first
                                // listed button; any other selection answers false.
                                context.SetOutput(selection == 0);
                            });
                        });
                    })
                    .Finally(() => interactionDisposable.Dispose())
                    .Subscribe()
                    .DisposeWith(disposables);

                    // WhenAnyObservable follows the command of whichever view model is current,
                    // and pushes each result into the checkbox so a declined change is shown as
                    // unchanged.
                    this.WhenAnyObservable(x => x.ViewModel.ChangeClippingOverrideSetting)
                    .Do(shouldAllowClips => ShouldAllowClips.IsChecked = shouldAllowClips)
                    .Subscribe()
                    .DisposeWith(disposables);
                });
        }
    }
}
