/*
 * Holds a mini simulation chart's title, chart type, chart view model and active flag. Changes to
 * the title, chart and flag raise notifications, and the title is decorated according to the chart
 * type.
 */
using ZenmeTix.Wpf.Charting;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	public class MiniSimChartViewModel : ReactiveObject
	{
		public MiniSimChartViewModel(string title, MiniSimChartType type, IChartViewModel chartVM)
		{
			this.Title = title;
			this.ChartType = type;
			this.ChartVM = chartVM;
		}

        #region Data members
        private string _Title;
        #endregion

        private IChartViewModel _ChartVM;

		private bool _IsActive;

		public string Title
		{
			get
			{
				// The stored title is decorated on read, so "Well" with Probit reads as "📈 Well
				// Probit Chart". Any other type returns the stored title unchanged.
				if ( ChartType == MiniSimChartType.Probit)
				{
					return $"📈 {_Title} Probit Chart";
				}
				else if (ChartType == MiniSimChartType.Tornado)
				{
					return $"🌪 {_Title} Tornado Chart";
				}
				else if (ChartType == MiniSimChartType.Histogram)
				{
					return $"📊 {_Title} Histogram";
				}
				else
				{
					return _Title;
				}

			}
			set { this.RaiseAndSetIfChanged(ref _Title, value); }
		}

		public IChartViewModel ChartVM
		{
			get { return _ChartVM; }
			set { this.RaiseAndSetIfChanged(ref _ChartVM, value); }
		}

		public bool IsActive
		{
			get { return _IsActive; }
			set { this.RaiseAndSetIfChanged(ref _IsActive, value); }
		}

		/// <summary>
		/// This is a plain auto-property, so changing ChartType raises no notification, not even
		/// for the Title that depends on it.
		/// </summary>
		public MiniSimChartType ChartType { get; set; }
	}
}
