/*
 * Drives a ReactiveUI input panel for one Pwell entry. On each activation it binds the view model
 * to DataContext, labels the area box with the active prospect's area units, and binds the area
 * text two-way. Any area written back is clamped to the zone's simulated area Minimum..Maximum. It
 * also shows the zone's name, colour and simulated area percentiles. Several bindings check
 * whether every area statistic is zero; if so, they hide the input and check box, show an empty
 * message and force the check box unchecked. When no prospect is active, activation stops after
 * the DataContext binding.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Wpf.Properties;
using ZenmeTix.Volumetrics.Wpf.Views.Controls;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
    public class PwellInputViewBase : ReactiveUserControl<PwellInputViewModel>
    {
        /// <summary>
        /// A non-generic base lets the XAML partial class derive from
        /// ReactiveUserControl&lt;PwellInputViewModel&gt; without generic syntax in markup.
        /// </summary>
        public PwellInputViewBase() { }
    }

    /// <summary>
    /// Interaction logic for PwellInputView.xaml
    /// </summary>
    public partial class PwellInputView : PwellInputViewBase
    {
        /* constructors ******************************************************/

        public PwellInputView()
        {
            InitializeComponent();

            // Every binding made in this block is added to disposables, so it is torn down on
            // deactivation and rebuilt on the next activation.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Everything below reads the active prospect's configuration, so with no active
                // prospect the panel keeps only the DataContext binding.
                if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active == null) return;

                // For an AreaUnitsString of X this yields "(X):", and the label reads "Area (X):".
                var areaUnitsString = $"({ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.AreaUnitsString}):";

                this.AreaInputLabel.Text = $"Area {areaUnitsString}";

                // The unit choice is read once per activation and captured by the statistics
                // formatter below, so a unit change shows only after the view is activated again.
                bool isKM2 = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.AreaUnits ==
                    ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes.AreaUnits.SquareKm;

                this.BindTextInput(ViewModel, vm => vm.Pwell.Area, v => v.PwellArea.Text)
                    .DisposeWith(disposables);

                // This keeps the area inside the simulated range: with Minimum 10 and Maximum 500,
                // entering 800 sets Area to 500. That write fires this subscription again, but the
                // value is now in range, so nothing more is written.
                this.WhenAnyValue(x => x.ViewModel.Pwell.Area)
                    .Subscribe(area =>
                    {
                        if (area > ViewModel.Zone.Volume.SimulatedMaxValues.AreaStatistics.Maximum)
                        {
                            ViewModel.Pwell.Area = ViewModel.Zone.Volume.SimulatedMaxValues.AreaStatistics.Maximum;
                        }
                        else if (area < ViewModel.Zone.Volume.SimulatedMaxValues.AreaStatistics.Minimum)
                        {
                            ViewModel.Pwell.Area = ViewModel.Zone.Volume.SimulatedMaxValues.AreaStatistics.Minimum;
                        }
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Name, v => v.ZoneName.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, x => x.Zone.ColorHex, v => v.ColorIndicator.Background,
                        ColorToBrushConverter.Instance)
                    .DisposeWith(disposables);

                // This binding is two-way, so ticking the box sets IsActive, and the view model
                // passes that on to Pwell.IsActive.
                this.Bind(this.ViewModel, vm => vm.IsActive, v => v.IsActiveCheckBox.IsChecked)
                    .DisposeWith(disposables);

                // When inactive, the area box is disabled and the overlay below is shown over it.
                this.OneWayBind(this.ViewModel, vm => vm.IsActive, v => v.PwellArea.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.IsActive,
                    v => v.Overlay.Visibility,
                    a => a ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);


                // IsEmpty is set only in the view model constructor, so these two bindings show
                // the value it had when the view model was created.
                this.OneWayBind(this.ViewModel, vm => vm.IsEmpty,
                        v => v.IsActiveCheckBox.Visibility,
                        a => a ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.IsEmpty,
                    v => v.OverlayNotAvailable.Visibility,
                    a => a ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);



                // Each statistic is pushed one-way into the AreaStats child control's own view
                // model, which does the display.
                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P01,
                        v => v.AreaStats.ViewModel.P01)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P10,
                        v => v.AreaStats.ViewModel.P10)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P50,
                        v => v.AreaStats.ViewModel.P50)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P90,
                        v => v.AreaStats.ViewModel.P90)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P99,
                        v => v.AreaStats.ViewModel.P99)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.Mean,
                        v => v.AreaStats.ViewModel.Mean)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P10P90Ratio,
                        v => v.AreaStats.ViewModel.P10P90Ratio)
                    .DisposeWith(disposables);

                // The formatter is set again whenever AreaStats gets a new view model. Square km
                // values keep one decimal (1234.56 shows "1,234.6"); other units show whole
                // numbers ("1,235").
                this.WhenAnyValue(x => x.AreaStats.ViewModel)
                    .WhereNotNull()
                    .Subscribe(a => AreaStats.ViewModel.InstanceToViewConversion = (x => x.ToString(isKM2 ? "N1" : "N0")))
                    .DisposeWith(disposables);

                // All seven statistics equal to zero counts as "no simulated area"; the checks
                // below repeat the same test. In that case the empty message is shown.
                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics,
                        v => v.EmptyAreaStatsMessage.Visibility,
                        a => a.Maximum == 0 && a.P99 == 0 && a.P90 == 0
                             && a.P50 == 0 && a.P10 == 0 && a.P01 == 0
                             && a.Minimum == 0
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // The panel is collapsed only when the statistics are all zero and the Pwell is
                // active. Pwell.IsActive is read only when the statistics change, not when
                // IsActive changes.
                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics,
                        v => v.SimulatedAreaStatsPanel.Visibility,
                        a => a.Maximum == 0 && a.P99 == 0 && a.P90 == 0
                             && a.P50 == 0 && a.P10 == 0 && a.P01 == 0
                             && a.Minimum == 0 && ViewModel.Pwell.IsActive
                            ? Visibility.Collapsed
                            : Visibility.Visible)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics,
                        v => v.AreaInputBorder.Visibility,
                        a => a.Maximum == 0 && a.P99 == 0 && a.P90 == 0
                             && a.P50 == 0 && a.P10 == 0 && a.P01 == 0
                             && a.Minimum == 0
                            ? Visibility.Collapsed
                            : Visibility.Visible)
                    .DisposeWith(disposables);

                // With all-zero statistics the box is forced unchecked. Otherwise its current
                // value is written back, which leaves it unchanged and lets the two-way IsActive
                // binding stay in control.
                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics,
                        v => v.IsActiveCheckBox.IsChecked,
                        a => a.Maximum == 0 && a.P99 == 0 && a.P90 == 0
                             && a.P50 == 0 && a.P10 == 0 && a.P01 == 0
                             && a.Minimum == 0
                            ? false
                            : this.IsActiveCheckBox.IsChecked)
                    .DisposeWith(disposables);

                // The overlay is collapsed when there are no statistics. Otherwise its current
                // visibility is kept, which leaves the IsActive-driven overlay binding in effect.
                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics,
                        v => v.Overlay.Visibility,
                        a => a.Maximum == 0 && a.P99 == 0 && a.P90 == 0
                             && a.P50 == 0 && a.P10 == 0 && a.P01 == 0
                             && a.Minimum == 0
                            ? Visibility.Collapsed
                            : Overlay.Visibility)
                    .DisposeWith(disposables);

                // Hidden rather than Collapsed keeps the check box's layout space. This binding
                // and the IsEmpty one both set the check box's visibility, so whichever updates
                // last wins.
                this.OneWayBind(this.ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics,
                        v => v.IsActiveCheckBox.Visibility,
                        a => a.Maximum == 0 && a.P99 == 0 && a.P90 == 0
                             && a.P50 == 0 && a.P10 == 0 && a.P01 == 0
                             && a.Minimum == 0
                            ? Visibility.Hidden
                            : Visibility.Visible)
                    .DisposeWith(disposables);
            });
        }
    }
}
