/*
 * Binds a well column's card, zone list and counters to its view model while the view is active,
 * and lets a select-all check box switch every non-empty zone row on or off. Every binding and
 * subscription is disposed when the view deactivates.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    public class WellPwellColumnViewBase : ReactiveUserControl<WellPwellColumnViewModel> { }

    public partial class WellPwellColumnView : WellPwellColumnViewBase
    {
        public WellPwellColumnView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext so plain XAML bindings in this view resolve
                // against the same view model.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Well.Name, v => v.PwellColumnCard.Title).DisposeWith(disposables);


                this.OneWayBind(ViewModel, vm => vm.Well.ColorHex, v => v.PwellColumnCard.HeaderBackgroundBrush, ColorToBrushConverter.Instance).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ZonePwellInputs, v => v.PwellList.ItemsSource).DisposeWith(disposables);

                // WhenAnyValue emits the current check state as soon as it subscribes, and Skip(1)
                // drops that value so that activating the view does not overwrite the rows' stored
                // state. A null (indeterminate) state counts as false, and rows marked empty are
                // left untouched.
                this.WhenAnyValue(x => x.SelectAll.IsChecked)
                    .Skip(1)
                    .Subscribe(value =>
                    {
                        foreach (var pwellInputZM in ViewModel.ZonePwellInputs)
                        {
                            if (pwellInputZM.IsEmpty) { continue; }
                            pwellInputZM.IsActive = value.GetValueOrDefault();
                        }
                    })
                    .DisposeWith(disposables);

                // These counts come from the view model and are shown as text. ActiveAreaCount
                // also refreshes whenever a row changes.
                this.OneWayBind(ViewModel, vm => vm.ActiveZoneCount, v => v.NumZonesActive.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TotalZoneCount, v => v.TotalZones.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActiveAreaCount, v => v.NumAreasActive.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TotalAreaCount, v => v.TotalAreas.Text).DisposeWith(disposables);
            });
        }
    }
}
