/*
 * Renders one zone as a toggle in a group's zone list. On activation it sets DataContext to the
 * view model and colours the toggle from the zone's hex colour. It shows the zone name at half
 * opacity when the zone is inactive and binds selection both ways. It disables the toggle while
 * the zone belongs to a different group.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Reactive.Disposables;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public class SmallZoneListItemBase : ReactiveUserControl<SmallZoneListItemViewModel>
    {
        
    }
    /// <summary>
    /// Interaction logic for SmallZoneListItem.xaml
    /// </summary>
    public partial class SmallZoneListItem : SmallZoneListItemBase
    {
        public SmallZoneListItem()
        {
            InitializeComponent();
            this.WhenActivated(disposables => {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // The colour is read once per activation and is not rebound, so a later colour
                // change is not shown; ViewModel must already be set here.
                IsSelectedToggle.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom(ViewModel.Zone.ColorHex));
                this.OneWayBind(ViewModel, vm => vm.Zone.Name, v => v.ZoneName.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Zone.IsActive, v => v.ZoneName.Opacity, a => a ? 1.0 : 0.5).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.IsSelected, v => v.IsSelectedToggle.IsChecked).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ZoneGroupGuid, v => v.IsSelectedToggle.IsEnabled, a => {
                    // Enabled when the zone belongs to this item's group or to none (Guid.Empty);
                    // any other group Guid locks the toggle.
                    if(a == ViewModel.GroupGuid || a == Guid.Empty) {
                        return true;
                    }
                    return false;
                }).DisposeWith(disposables);
            });
        }
    }
}
