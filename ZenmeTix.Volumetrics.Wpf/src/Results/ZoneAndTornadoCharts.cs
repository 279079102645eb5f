/*
 * Holds one Zone together with twelve TornadoChartViewModel properties, one per result quantity
 * such as EUR, in-place oil and gas, and several CO2 measures; it carries data only and runs no
 * logic.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Charting;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results {
	public class ZoneAndTornadoCharts {
		/// <summary>
		/// There is no constructor and no checking, so callers set the zone and each chart on their
		/// own, and any of them may stay null.
		/// </summary>
		public Zone Zone { get; set; }
		public TornadoChartViewModel EURChart { get; set; }
		public TornadoChartViewModel InPlaceOilChart { get; set; }
		public TornadoChartViewModel InPlaceGasChart { get; set; }
		public TornadoChartViewModel NRVChart { get; set; }
		public TornadoChartViewModel OilYieldChart { get; set; }
		public TornadoChartViewModel GasYieldChart { get; set; }
		public TornadoChartViewModel CO2MassChart { get; set; }
		public TornadoChartViewModel StorageYieldChart { get; set; }
		public TornadoChartViewModel StorageEfficiencyChart { get; set; }
		public TornadoChartViewModel CO2TrappedInPoresChart { get; set; }
		public TornadoChartViewModel CO2DissolvedInOilChart { get; set; }
		public TornadoChartViewModel CO2DissolvedInBrineChart { get; set; }
	}
}
