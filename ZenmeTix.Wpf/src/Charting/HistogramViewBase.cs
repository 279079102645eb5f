/*
 * Non-generic base that types the histogram XAML view to HistogramViewModel.
 */
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
    public class HistogramViewBase : ReactiveUserControl<HistogramViewModel>
    {
    }
}
