/*
 * Holds the series the view shows and raises change notices so view bindings update.
 */
using System.Reactive;
using DynamicData;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	public class MiniSimSeriesOneLineViewModel : ReactiveObject
	{
		private MiniSimSeriesViewModel _ActualViewModel;
		public MiniSimSeriesViewModel ActualViewModel
		{
			get => _ActualViewModel;
			set => this.RaiseAndSetIfChanged(ref _ActualViewModel, value);
		}
	}
}
