/*
 * Code-behind for the work area: it takes the shared MainViewModel from the Splat locator and,
 * while active, binds it to the controls. The view collapses whenever ShouldShowHome is true, and
 * its menu items are forwarded to the workflow menu. One Zoom value drives the percentage text,
 * the slider and the scale transform together, so changing any of them updates the others.
 */
using System.Reactive.Disposables;
using System.Windows;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using Splat;
using ZenmeTixApp = ZenmeTix.Wpf.ZenmeTixApp;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class WorkView
    {
        public WorkView()
        {
            InitializeComponent();

            ViewModel = Locator.Current.GetService<MainViewModel>();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this , v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ShouldShowHome, v => v.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible);

                this.WhenAnyValue(x => x.ViewModel.MenuItems)
                    .BindTo(this, x => x.WorkflowMenu.MenuItems)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, view => view.Zoom, view => view.zoomPercentage.Text, null, PercentageConverter.Instance, PercentageConverter.Instance)
                    .DisposeWith(disposables);

                // The slider works in percent while Zoom is a factor, so a Zoom of 1.5 shows as
                // 150, and moving the slider to 80 stores 0.8.
                this.Bind(ViewModel, view => view.Zoom, view => view.zoomSlider.Value
                    , x => x * 100
                    , x => x / 100);

                this.OneWayBind(ViewModel, view => view.Zoom, view => view.zoomTransform.ScaleX);
                this.OneWayBind(ViewModel, view => view.Zoom, view => view.zoomTransform.ScaleY);
            });
        }
    }
}
