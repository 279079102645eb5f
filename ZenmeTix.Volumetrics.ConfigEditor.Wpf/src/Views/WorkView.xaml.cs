/*
 * Code-behind for a zoomable work view. It takes its view model from the Splat service locator.
 * While the view is active, it binds the view model's menu items and zoom to controls, and all
 * those subscriptions end on deactivation.
 */
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views
{
    public partial class WorkView
        : WorkViewBase
    {
        public WorkView()
        {
            this.InitializeComponent();
            this.ViewModel = Locator.Current.GetService<MainViewModel>();
            this.WhenActivated(
                disposables =>
                {
                    // Setting DataContext to the view model lets plain XAML bindings resolve
                    // against it.
                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.ViewModel.MenuItems)
                        .BindTo(this, x => x.WorkflowMenu.MenuItems)
                        .DisposeWith(disposables);
                    // The text box and Zoom convert through PercentageConverter in both
                    // directions.
                    this.Bind(
                        this.ViewModel,
                        vm => vm.Zoom,
                        view => view.zoomPercentage.Text,
                        null,
                        PercentageConverter.Instance,
                        PercentageConverter.Instance
                    ).DisposeWith(disposables);
                    // The slider works in percent while Zoom is a factor, so Zoom 1.5 shows as
                    // 150, and sliding to 75 stores 0.75.
                    this.Bind(
                        this.ViewModel,
                        vm => vm.Zoom,
                        view => view.zoomSlider.Value,
                        x => x * 100,
                        x => x / 100
                    ).DisposeWith(disposables);
                    // ScaleX and ScaleY both follow Zoom one way, so scaling stays uniform.
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.Zoom,
                        view => view.zoomTransform.ScaleX
                    ).DisposeWith(disposables);
                    this.OneWayBind(
                        this.ViewModel,
                        vm => vm.Zoom,
                        view => view.zoomTransform.ScaleY
                    ).DisposeWith(disposables);
                }
            );
        }
    }
}
