/*
 * Bundles a selector that maps a T to an object value with a label, a unit label (empty by
 * default), optional options (null by default) and an enabled flag (true by default).
 */
using System;

namespace ZenmeTix.Wpf.Controls
{
	public class MiniSimSeriesGeneratorInfo<T>
	{
		public MiniSimSeriesGeneratorInfo(
			Func<T, object> selector,
			string label,
			string unitLabel = "",
			bool isEnabled = true,
			MiniSimSeriesOptions options = null)
		{
			this.Selector = selector;
			this.Label = label;
			this.UnitLabel = unitLabel;
			this.Options = options;
			this.IsEnabled = isEnabled;
		}

		public Func<T, object> Selector { get; set; }

		public string Label { get; set; }

		public string UnitLabel { get; set; } 

		public MiniSimSeriesOptions Options { get; set; }

		public bool IsEnabled { get; set; }
	}
}
