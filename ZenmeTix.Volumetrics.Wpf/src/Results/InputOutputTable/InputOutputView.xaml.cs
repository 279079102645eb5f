/*
 * Keeps a results table view in sync with its view model. While the view is active, it mirrors the
 * view model into DataContext. It also feeds each of seven child view models into a matching host
 * control on the main thread, clearing that host before each new value is assigned.
 */
using System;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable
{
    public partial class InputOutputView : InputOutputViewBase
    {
        public InputOutputView()
        {
            // This must run before the subscriptions below, because the named host controls they
            // write to are created here.
            this.InitializeComponent();
            // The subscriptions exist only while the view is active, and they are disposed
            // together through the shared disposables collection when it deactivates.
            this.WhenActivated(disposables =>
            {
                // Copying the view model into DataContext lets plain XAML bindings in the markup
                // resolve against the same object.
                this
                    .WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                // For the first three child view models, null values are filtered out, so a null
                // leaves the previous content in its host.
                this
                    .WhenAnyValue(x => x.ViewModel.MemberZonesSummaryViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        // Clearing the host first means it sees two assignments passing through
                        // null, not one, even when the same instance comes back.
                        this.MemberZonesVMVH.ViewModel = null;
                        this.MemberZonesVMVH.ViewModel = this.ViewModel.MemberZonesSummaryViewModel;
                    })
                    .DisposeWith(disposables);
                this
                    .WhenAnyValue(x => x.ViewModel.ChanceStatisticsViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.ChanceVMVH.ViewModel = null;
                        this.ChanceVMVH.ViewModel = this.ViewModel.ChanceStatisticsViewModel;
                    })
                    .DisposeWith(disposables);
                this
                    .WhenAnyValue(x => x.ViewModel.ResourcesLessDryHolesViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        this.ResourcesVMVH.ViewModel = null;
                        this.ResourcesVMVH.ViewModel = this.ViewModel.ResourcesLessDryHolesViewModel;
                    })
                    .DisposeWith(disposables);
                // From here on there is no null filter, so a null child view model is passed on
                // and leaves its host empty.
                this
                    .WhenAnyValue(x => x.ViewModel.CommercialResourcesViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        this.CommercialResourcesVMVH.ViewModel = null;
                        this.CommercialResourcesVMVH.ViewModel = this.ViewModel.CommercialResourcesViewModel;
                    })
                    .DisposeWith(disposables);
                this
                    .WhenAnyValue(x => x.ViewModel.RockVolumeViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        this.RockVolumeResourcesVMVH.ViewModel = null;
                        this.RockVolumeResourcesVMVH.ViewModel = this.ViewModel.RockVolumeViewModel;
                    })
                    .DisposeWith(disposables);
                this
                    .WhenAnyValue(x => x.ViewModel.YieldViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        this.YieldResourcesVMVH.ViewModel = null;
                        this.YieldResourcesVMVH.ViewModel = this.ViewModel.YieldViewModel;
                    })
                    .DisposeWith(disposables);
                this
                    .WhenAnyValue(x => x.ViewModel.CO2ViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        this.CO2ResourcesVMVH.ViewModel = null;
                        this.CO2ResourcesVMVH.ViewModel = this.ViewModel.CO2ViewModel;
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
