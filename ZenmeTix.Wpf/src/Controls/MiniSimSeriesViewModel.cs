/*
 * Holds one series' label, data, enabled flag and options, and rebuilds its statistics row
 * whenever Data changes.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	public class MiniSimSeriesViewModel : ReactiveObject
	{
		private string _Label;
		private IList<double> _Data;
		private bool _IsEnabled;
		private StatisticsOneLineViewModel _OneLine;

		private string _UnitLabel = "";
		
		private MiniSimSeriesOptions _Options = new MiniSimSeriesOptions();

		public MiniSimSeriesViewModel()
		{
			// New series start enabled.
			IsEnabled = true;

			// WhenAnyValue also fires once at construction with the current Data.
			this.WhenAnyValue(x => x.Data).Subscribe(_ =>
			{
				// Label and UnitLabel are read only when Data changes; for example "Cost" and
				// "USD" give the header "Cost USD", and renaming later leaves it unchanged.
				OneLine = StatisticsOneLineViewModel.CreateNew(Data, x => x, $"{Label} {UnitLabel}");
			});
		}

		public string Label { get => _Label; set => this.RaiseAndSetIfChanged(ref _Label,value); }
		/// <summary>
		/// Should contain just the unit label; it is appended to the label after a space.
		/// </summary>
		public string UnitLabel { get => _UnitLabel; set => this.RaiseAndSetIfChanged(ref _UnitLabel, value); }
		public IList<double> Data { get => _Data; set => this.RaiseAndSetIfChanged(ref _Data, value); }
		public bool IsEnabled { get => _IsEnabled; set => this.RaiseAndSetIfChanged(ref _IsEnabled, value); }
		public StatisticsOneLineViewModel OneLine { get => _OneLine; set => this.RaiseAndSetIfChanged(ref _OneLine, value); }
		public MiniSimSeriesOptions Options
		{
			get => _Options;
			set
			{
				// A null assignment is ignored, so Options always holds an object.
				if (value == null)
				{
					return;
				}

				this.RaiseAndSetIfChanged(ref _Options, value);
			}
		}
	}
}
