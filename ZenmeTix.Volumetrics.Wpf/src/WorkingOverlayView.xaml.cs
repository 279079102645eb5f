/*
 * Code-behind for an overlay view that takes the shared MainViewModel from the Splat locator at
 * construction and, while active, mirrors ViewModel into DataContext so the XAML bindings resolve
 * against it.
 */
using System.Windows.Controls;
using ReactiveUI;
using System.Windows;
using Splat;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Wpf.Views 
{
    /// <summary>
    /// Interaction logic for WorkingOverlayView.xaml
    /// </summary>
    public partial class WorkingOverlayView : WorkingOverlayViewBase
    {
        public WorkingOverlayView()
        {
            InitializeComponent();

            ViewModel = Locator.Current.GetService<MainViewModel>();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
            });
        }
    }
}
