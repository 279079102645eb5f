/*
 * Holds what one zone's host view displays. The constructor copies the zone and twelve tornado
 * chart view models out of a ZoneAndTornadoCharts, then picks black or white for the zone-name
 * text so it stays readable on the zone's color. The properties are plain auto-properties, so
 * later assignments raise no change notifications.
 */
using System.Windows.Media;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Charting;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
	public class ZoneTornadoesViewHostViewModel : ReactiveObject
    {
        public ZoneTornadoesViewHostViewModel(ZoneAndTornadoCharts charts)
        {
            Zone = charts.Zone;
            // This has to run after Zone is set, because it reads Zone.ColorHex.
            ZoneNameTextColor = GetZoneNameTextColor(Zone.ColorHex);

            EURvm = charts.EURChart;
            OilInPlacevm = charts.InPlaceOilChart;
            GasInPlacevm = charts.InPlaceGasChart;
            NRVvm = charts.NRVChart;
            OilYieldvm = charts.OilYieldChart;
            GasYieldvm = charts.GasYieldChart;
            CO2Massvm = charts.CO2MassChart;
            CO2StorageYieldvm = charts.StorageYieldChart;
            CO2StorageEfficiencyvm = charts.StorageEfficiencyChart;
            CO2TrappedInPoresvm = charts.CO2TrappedInPoresChart;
            CO2DissolvedInOilvm = charts.CO2DissolvedInOilChart;
            CO2DissolvedInBrinevm = charts.CO2DissolvedInBrineChart;
        }

        public Zone Zone { get; set; }
        public string ZoneNameTextColor { get; set; }
        public TornadoChartViewModel EURvm { get; set; }
        public TornadoChartViewModel NRVvm { get; set; }
        public TornadoChartViewModel OilInPlacevm { get; set; }
        public TornadoChartViewModel GasInPlacevm { get; set; }
        public TornadoChartViewModel OilYieldvm { get; set; }
        public TornadoChartViewModel GasYieldvm { get; set; }
        public TornadoChartViewModel CO2Massvm { get; set; }
        public TornadoChartViewModel CO2StorageYieldvm { get; set; }
        public TornadoChartViewModel CO2StorageEfficiencyvm { get; set; }
        public TornadoChartViewModel CO2TrappedInPoresvm { get; set; }
        public TornadoChartViewModel CO2DissolvedInOilvm { get; set; }
        public TornadoChartViewModel CO2DissolvedInBrinevm { get; set; }

        /// <summary>
        /// Brightness is the luma-weighted sum of R, G and B scaled to the range 0–1, and alpha is
        /// ignored. For "#FFFF00", (0.299·255 + 0.587·255)/255 = 0.886, which gives black. For
        /// "#0000FF" the value is 0.114, which gives white. A value of exactly 0.5 also gives
        /// white. The result is a color string such as "#FF000000".
        /// </summary>
        string GetZoneNameTextColor(string colorhex)
        {
            var _zonenamebackcolor = (Color)ColorConverter.ConvertFromString(colorhex);
            var _perceivedbrightness = (0.299 * _zonenamebackcolor.R + 0.587 * _zonenamebackcolor.G + 0.114 * _zonenamebackcolor.B) / 255;

            return (_perceivedbrightness > 0.5) ? Colors.Black.ToString() : Colors.White.ToString();
        }
    }
}
