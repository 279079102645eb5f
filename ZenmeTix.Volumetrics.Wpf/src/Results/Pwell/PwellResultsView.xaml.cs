/*
 * Shows a pwell's results by putting each sub view model of the page's view model into its own
 * view-model host from the XAML. When the view is activated, it binds the view model to
 * DataContext and opens one subscription per sub view model. Each subscription clears its host and
 * then assigns the new value. The CO2 host is filled only when the active prospect's zone for the
 * selected pwell has CO2 among its products. All subscriptions end when the view is deactivated.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell
{
    /// <summary>
    /// Interaction logic for PwellResultsView.xaml
    /// </summary>
    public partial class PwellResultsView : PwellResultsViewBase
    {
        public PwellResultsView()
        {
            // This must run first, because the subscriptions below use the named hosts that the
            // XAML creates.
            this.InitializeComponent();

            // Everything added to disposables is disposed on deactivation, so re-activating the
            // view subscribes again from scratch.
            this.WhenActivated(disposables =>
            {
                // Copying the view model into DataContext lets plain XAML bindings in the markup
                // resolve against it.
                this.WhenAnyValue(
                        v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Only this subscription moves onto the UI thread. The others run on whichever
                // thread raises the property change.
                this.WhenAnyValue(x => x.ViewModel.MemberZonesSummaryViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.MemberZonesVMVH.ViewModel = null; // Force reload
                        this.MemberZonesVMVH.ViewModel = this.ViewModel.MemberZonesSummaryViewModel;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ChanceStatisticsViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.ChanceVMVH.ViewModel = null; // Force reload
                        this.ChanceVMVH.ViewModel = this.ViewModel.ChanceStatisticsViewModel;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ResourcesLessDryHolesViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.ResourcesVMVH.ViewModel = null; // Force reload
                        this.ResourcesVMVH.ViewModel = this.ViewModel.ResourcesLessDryHolesViewModel;
                    })
                    .DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.CommercialResourcesViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.CommercialResourcesVMVH.ViewModel = null; // Force reload
                        this.CommercialResourcesVMVH.ViewModel = this.ViewModel.CommercialResourcesViewModel;
                    })
                    .DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.RockVolumeViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.RockVolumeResourcesVMVH.ViewModel = null; // Force reload
                        this.RockVolumeResourcesVMVH.ViewModel = this.ViewModel.RockVolumeViewModel;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.YieldViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.YieldResourcesVMVH.ViewModel = null; // Force reload
                        this.YieldResourcesVMVH.ViewModel = this.ViewModel.YieldViewModel;
                    })
                    .DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.CO2ViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.CO2ResourcesVMVH.ViewModel = null; // Force reload
						// Item2 of SelectedPwell is used as the index into the active prospect's
						// zones.
						var products = Lookup.ActiveProspect().Data.Zones[this.ViewModel.SelectedPwell.Item2].ProductIdentification.Products;
						// If the zone has no CO2, the host stays cleared from the line above and
						// shows nothing.
						if (Products.HasCO2(products))
						{
							this.CO2ResourcesVMVH.ViewModel = this.ViewModel.CO2ViewModel;
						}
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
