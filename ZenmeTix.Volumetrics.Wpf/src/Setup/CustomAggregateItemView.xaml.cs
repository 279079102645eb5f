/*
 * The code-behind wires this view's controls to its view model while the view is active, and every
 * binding and subscription is disposed when it deactivates. Name and active flag are bound both
 * ways, while number, zone list and colour flow only from the view model. The expander follows the
 * view model's ExpandAll flag. For well-grouped items, each change of the active checkbox
 * re-checks the wells of the active prospect, toggling a menu item and switching Pwells off.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Splat;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public partial class CustomAggregateItemView : CustomAggregateItemViewBase
    {
        public CustomAggregateItemView()
        {
            this.InitializeComponent();

            // Bind the view model's properties to the view's controls.
            this.WhenActivated(disposables =>
            {
                // Each time the ViewModel is replaced, it is pushed into DataContext, so plain
                // XAML bindings resolve against the same object.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Two-way, so typing in the text box writes straight into the model's Name.
                this.Bind(this.ViewModel, vm => vm.Model.Name, v => v.NameTextBox.Text)
                    .DisposeWith(disposables);

                this.Bind(this.ViewModel, vm => vm.IsActive, v => v.IsActiveCheckBox.IsChecked)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Model.Number, v => v.Number.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, x => x.ZoneItemVMs, v => v.AvailableZones.ItemsSource)
                    .DisposeWith(disposables);

                // The ColorHex string goes through the converter to become the indicator's
                // background brush.
                this.OneWayBind(this.ViewModel, x => x.Model.ColorHex, v => v.ColorIndicator.Background,
                    ColorToBrushConverter.Instance)
                    .DisposeWith(disposables);

                // WhenAnyValue also emits the current value on subscription, so the expander is
                // synced on activation as well as on later changes.
                this.WhenAnyValue(x => x.ViewModel.ExpandAll)
                    .Subscribe(_ =>
                    {
                        if (this.ViewModel == null) return;

                        if (this.ViewModel.ExpandAll)
                        {
                            this.ZoneExpander.IsExpanded = true;
                        }
                        else
                        {
                            this.ZoneExpander.IsExpanded = false;
                        }
                    })
                    .DisposeWith(disposables);

                // This also fires once on activation with the current checkbox state, so the menu
                // item and Pwell flags are evaluated as soon as the view appears.
                this.WhenAnyValue(x => x.IsActiveCheckBox.IsChecked)
                    .Subscribe(isActive =>
                    {
                        // Nothing happens without an active prospect, a view model with a model,
                        // or a Well grouping.
                        if (ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active == null) return;
                        if (this.ViewModel == null) return;
                        if (this.ViewModel.Model == null) return;
                        if (this.ViewModel.GroupingType != ZoneGroupingType.Well) return;

                        var wells = ((IPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active).Data.Wells;

                        if (wells.Any(a => a.IsActive))
                        {
                            // The decision reads the wells' own IsActive flags, not the checkbox:
                            // one active well enables the first menu item whose title contains
                            // "Pwell".
                            Locator.Current.GetService<MainViewModel>().MenuItems.FirstOrDefault(x => x.Title.Contains("Pwell")).IsEnabled = true;
                        }
                        else
                        {
                            // With no active well, that menu item is disabled and every Pwell of
                            // every well is deactivated.
                            Locator.Current.GetService<MainViewModel>().MenuItems.FirstOrDefault(x => x.Title.Contains("Pwell")).IsEnabled = false;

                            ((IPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active).Data.Wells.ForEach(w =>
                            {
                                w.Pwells.ForEach(pw =>
                                {
                                    pw.IsActive = false;
                                });
                            });
                        }


                        // isActive is a nullable bool, so an indeterminate (null) state does not
                        // match false. Only an explicit uncheck deactivates this well's own
                        // Pwells, even when other wells stay active.
                        if (isActive == false)
                        {
                            (this.ViewModel.Model as WellModel).Pwells.ForEach(a =>
                            {
                                a.IsActive = false;
                            });
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
