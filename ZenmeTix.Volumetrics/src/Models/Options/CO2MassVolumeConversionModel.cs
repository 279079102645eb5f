/*
 * Stores settings for a CO2 mass-to-gas conversion: a conversion factor with a lock flag, the
 * pressure, temperature and density it is quoted at, each with a unit label, and a source note.
 * Each value is stored on its own; no setter here recomputes the factor when a condition changes
 * or converts a number when its unit label changes. Every setter goes through MutateAndNotify with
 * the shared RaisePropertyChanged delegate, and Copy duplicates every value into a new instance
 * with no subscribers.
 */
using System.ComponentModel;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models.Options
{
	public class CO2MassVolumeConversionModel : INotifyPropertyChanged, ICopiesByValue<CO2MassVolumeConversionModel>
	{
		private double _CO2Tons_to_Gas_ConversionFactor = 17.83569;
		public double CO2Tons_to_Gas_ConversionFactor
		{
			get { return this._CO2Tons_to_Gas_ConversionFactor; }
			set { this.MutateAndNotify(ref _CO2Tons_to_Gas_ConversionFactor, value, RaisePropertyChanged); }
		}

		/// <summary>
		/// The lock is only stored here; this class does not block changes to the factor while the
		/// lock is set.
		/// </summary>
		private bool _IsCO2Tons_to_Gas_ConversionFactorLocked = false;
		public bool IsCO2Tons_to_Gas_ConversionFactorLocked
		{
			get { return this._IsCO2Tons_to_Gas_ConversionFactorLocked; }
			set { this.MutateAndNotify(ref _IsCO2Tons_to_Gas_ConversionFactorLocked, value, RaisePropertyChanged); }
		}

		

		private double _Pressure = 101.325;
		public double Pressure
		{
			get { return this._Pressure; }
			set { this.MutateAndNotify(ref _Pressure, value, RaisePropertyChanged); }
		}

		/// <summary>
		/// Unit labels are free text and are not checked against Pressure, Temperature or Density,
		/// so a caller that changes a label must also change the matching number.
		/// </summary>
		private string _PressureUnits = "kPa";
		public string PressureUnits
		{
			get { return this._PressureUnits; }
			set { this.MutateAndNotify(ref _PressureUnits, value, RaisePropertyChanged); }
		}

		private double _Temperature = 15;
		public double Temperature
		{
			get { return this._Temperature; }
			set { this.MutateAndNotify(ref _Temperature, value, RaisePropertyChanged); }
		}

		private string _TemperatureUnits = "°C";
		public string TemperatureUnits
		{
			get { return this._TemperatureUnits; }
			set { this.MutateAndNotify(ref _TemperatureUnits, value, RaisePropertyChanged); }
		}

		private double _Density = 1.98;
		public double Density
		{
			get { return this._Density; }
			set { this.MutateAndNotify(ref _Density, value, RaisePropertyChanged); }
		}

		private string _DensityUnits = "kg/m³";
		public string DensityUnits
		{
			get { return this._DensityUnits; }
			set { this.MutateAndNotify(ref _DensityUnits, value, RaisePropertyChanged); }
		}

		/// <summary>
		/// Plain text that is copied along with the rest; nothing in this class reads or checks it.
		/// </summary>
		private string _Source = "https://en.wikipedia.org/wiki/Standard_temperature_and_pressure";
		public string Source
		{
			get { return this._Source; }
			set { this.MutateAndNotify(ref _Source, value, RaisePropertyChanged); }
		}



		

		public event PropertyChangedEventHandler PropertyChanged;
		protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged
		{
			get { return args => this.PropertyChanged?.Invoke(this, args); }
		}



		/// <summary>
		/// Strings are immutable, so the shared label references cannot be altered through the
		/// original.
		/// </summary>
		public CO2MassVolumeConversionModel Copy()
		{
			return new CO2MassVolumeConversionModel()
			{
				CO2Tons_to_Gas_ConversionFactor = this.CO2Tons_to_Gas_ConversionFactor,
				IsCO2Tons_to_Gas_ConversionFactorLocked = this.IsCO2Tons_to_Gas_ConversionFactorLocked,

				Pressure = this.Pressure,
				PressureUnits = this.PressureUnits,
				Temperature = this.Temperature,
				TemperatureUnits = this.TemperatureUnits,
				Density = this.Density,
				DensityUnits = this.DensityUnits,
				Source = this.Source
			};
		}
	}
}
