/*
 * Drives the net rock volume input screen. On activation it binds the productive area cross-check
 * input, the area/net pay correlation, the method and option lists, and the method's probabilistic
 * input host to the view model. It also builds the mini simulation once, then shows a rebuild
 * button whenever units or the selected method change. Finally it marks the net pay distribution
 * as active. The click handler runs the view model's area cross-check and fills either the success
 * or the error callout with the ratios and the average net pay statistics.
 */
using System;
using System.Windows;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Wpf.Views.Controls;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using ReactiveUI;
using Splat;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
    public partial class NetRockVolumeView : NetRockVolumeViewBase
    {
        public NetRockVolumeView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Setting DataContext to the view model lets bindings declared in the XAML resolve
                // against the same object as the code bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // The cross-check panel is collapsed, not hidden, whenever UseAreaCrossCheck is
                // false, so it takes no layout space.
                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.NetRockVolume.UseAreaCrossCheck, v => v.AreaCrossCheckPanel.Visibility, v => v ? Visibility.Visible : Visibility.Collapsed);
                
                // Observable.Return captures the configured view type once, at activation, and
                // emits only that value.
                var viewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                // ViewModel is dereferenced directly here, so it must already be set when the view
                // activates; the unit text is read once and lowercased inside brackets.
                this.ProdAreaInput.UnitText = $"({ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.AreaUnitsString.ToLower()})";
                this.ProdAreaInput.LabelText = "Productive Area";
                // The last argument rejects productive areas below 0.01. The observable
                // re-resolves the sample whenever Zone changes, so the input follows a newly
                // selected zone.
                this.BindProbabilisticInput(
                    "RockVolume.NRV.ProductiveArea",
                    this.ViewModel,
                    vm => vm.Zone.Volume.NetRockVolume.CrossCheckProductiveAreaSample,
                    v => v.ProdAreaInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Volume.NetRockVolume.CrossCheckProductiveAreaSample)),
                    this.ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    viewType,
                    null,
                    null,
                    x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.01, limitFormat: "N2").Validate()).DisposeWith(disposables);
                // The control's limits match the validation: a lower bound of 0.01 and no upper
                // bound.
                this.ProdAreaInput.SetLimits(0.01, double.PositiveInfinity);

                // The slider and the text box both bind two-way to the same correlation, so
                // editing either one updates the other through the view model.
                this.Bind(this.ViewModel, fn => fn.Zone.Volume.NetRockVolume.ProductiveAreaNetPayCorrelation, fn => fn.AreaNetPay_Correlation_Slider.Value).DisposeWith(disposables);
                // Valid values are 0 to 1 inclusive. The format "0.00###" shows two to five
                // decimals: 0.5 displays as "0.50" and 0.123456 as "0.12346".
                this.BindTextInput(
                    this.ViewModel,
                    fn => fn.Zone.Volume.NetRockVolume.ProductiveAreaNetPayCorrelation,
                    view => view.Correlation_Value.Text,
                    null,
                    "0.00###",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0, limitFormat: "N0").IsLessThanOrEqualTo(1, limitFormat: "N0").Validate()).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SelectedMethod.DisplayName, v => v.MethodLabel.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MainMethods, v => v.MethodsList.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Options, v => v.OptionsList.ItemsSource).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedMethod, v => v.MethodsList.SelectedItem).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedOption, v => v.OptionsList.SelectedItem).DisposeWith(disposables);
                
                // The host displays the selected method's own view model, so changing the method
                // swaps the inputs panel.
                this.OneWayBind(ViewModel, vm => vm.SelectedMethod.ViewModel, v => v.ProbablisticInputsViewHost.ViewModel).DisposeWith(disposables);

                // Skip(1) drops the emission made on subscription, so only later changes to area,
                // depth/thickness or rock volume units reveal the rebuild button.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.NetRockVolume.GlobalOptions.AreaUnits, x => x.ViewModel.Zone.Volume.NetRockVolume.GlobalOptions.DepthAndThicknessUnits, x => x.ViewModel.Zone.Volume.NetRockVolume.GlobalOptions.RockVolumeUnits)
                    .Skip(1)
                    .Subscribe(_ => this.RebuildMiniSimButton.Visibility = Visibility.Visible)
                    .DisposeWith(disposables);

                // FirstAsync limits this to the first value from the can-build observable, so the
                // mini simulation is built automatically only once per activation.
                this.WhenAnyObservable(x => x.ViewModel.CanBuildNetRockVolumeMiniSimViewModel)
                    .FirstAsync()
                    .ToUnit()
                    .InvokeCommand(this.ViewModel, x => x.BuildNetRockVolumeMiniSim);

                // WhereNotNull keeps the last built mini simulation on screen if the property
                // becomes null.
                this.WhenAnyValue(x => x.ViewModel.NetRockVolumeMiniSimViewModel)
                    .WhereNotNull()
                    .BindTo(this, x => x.NetRockVolumeMiniSimView.ViewModel);

                // The initial selection is skipped; a later method change hides the current mini
                // simulation and offers a rebuild instead.
                this.WhenAnyValue(x => x.MethodsList.SelectedItem)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        this.RebuildMiniSimButton.Visibility = Visibility.Visible;
                        this.NetRockVolumeMiniSimView.Visibility = Visibility.Collapsed;
                    });

                this.BindCommand(this.ViewModel, vm => vm.BuildNetRockVolumeMiniSim, view => view.RebuildMiniSimButton);
                // The command runs through the binding above; this click handler only swaps
                // visibility back, hiding the button and showing the mini simulation.
                this.RebuildMiniSimButton.Events().Click.Do(_ => RebuildMiniSimButton.Visibility = Visibility.Collapsed).Do(_ => NetRockVolumeMiniSimView.Visibility = Visibility.Visible).Subscribe();

                var netPayDataPath = ViewModel.Zone.To("Volume", "NetRockVolume", "NetPay");
                // The net pay distribution is marked active only when exactly one distribution
                // matches the path; zero or several matches leave them all unchanged.
                if (Lookup.ActiveProspect().Distributions.Count(x => x.Property == netPayDataPath) == 1)
                    Lookup.ActiveProspect().Distributions.First(x => x.Property == netPayDataPath).IsActive = true;
            });
        }

        private void CheckNowButton_Click(object sender, RoutedEventArgs e)
        {
            // Both callouts are collapsed before the check runs, so only one of them is visible
            // afterwards.
            ErrorCrossCheckValidationCallOut.Visibility = Visibility.Collapsed;
            SuccessCrossCheckValidationCallOut.Visibility = Visibility.Collapsed;
            var (isSuccess, HTML, netPayStats, productiveAreaRatio, netRockVolumeRatio, netPayRatio) = ViewModel.AreaCrossCheck();

            // The success and failure branches write into separate sets of ratio text blocks, each
            // formatted as N2, and both show the net pay statistics.
            if (isSuccess)
            {
                ErrorCrossCheckValidationCallOut.Visibility = Visibility.Collapsed;
                SuccessCrossCheckValidationCallOut.Visibility = Visibility.Visible;
                SuccessMessage.HTML = HTML;
                AreaRatioText.Text = productiveAreaRatio.ToString("N2");
                NRVRatioText.Text = netRockVolumeRatio.ToString("N2");
                NetPayRatioText.Text = netPayRatio.ToString("N2");
                NetPayStats.Visibility = Visibility.Visible;
                // Average net pay is shown in the prospect's depth/thickness unit abbreviation,
                // with the mean taken as the average of all values and the P-mean hidden.
                NetPayStats.ViewModel = new DumbStatsOneLineViewModel(new ResultStatisticsModel("tk", "Avg Net Pay", ZenmeTix.Volumetrics.Wpf.Lookup.ActiveProspect().Config.ProspectUnits.DepthAndThicknessUnitsStringAbrv, "tk", "N2", netPayStats, false, false)) { DistributionMean = ZenmeTix.Volumetrics.Models.Options.DistributionMeanType.AverageOfAll, ShowPmean = false };
            }
            else
            {
                ErrorCrossCheckValidationCallOut.Visibility = Visibility.Visible;
                SuccessCrossCheckValidationCallOut.Visibility = Visibility.Collapsed;
                ErrorMessage.HTML = HTML;
                AreaRatioTextFail.Text = productiveAreaRatio.ToString("N2");
                NRVRatioTextFail.Text = netRockVolumeRatio.ToString("N2");
                NetPayRatioTextFail.Text = netPayRatio.ToString("N2");
                NetPayStats.Visibility = Visibility.Visible;
                NetPayStats.ViewModel = new DumbStatsOneLineViewModel(new ResultStatisticsModel("tk", "Avg Net Pay", ZenmeTix.Volumetrics.Wpf.Lookup.ActiveProspect().Config.ProspectUnits.DepthAndThicknessUnitsStringAbrv, "tk", "N2", netPayStats, false, false)) { DistributionMean = ZenmeTix.Volumetrics.Models.Options.DistributionMeanType.AverageOfAll, ShowPmean = false };
            }
        }
    }
}
