using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting {
	/// <summary>
	/// Base class for views that display a dynamic histogram.
	/// </summary>
	public class DynamicHistogramDisplayViewBase : ReactiveUserControl<DynamicHistogramViewModel> { }
}
