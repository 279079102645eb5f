/*
 * Wraps a single WaterContactSample choice, defaulting to ProdArea, in a model that reports
 * changes; the setter goes through MutateAndNotify, and Copy returns a new instance with the same
 * choice and no subscribers.
 */
using System.ComponentModel;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models.Options
{
	public class AvDOptionsModel : INotifyPropertyChanged
	{
		private AvDOptionsTypes.WaterContactSample _waterContactSample = AvDOptionsTypes.WaterContactSample.ProdArea;
		public AvDOptionsTypes.WaterContactSample WaterContactSample
		{
			get { return this._waterContactSample; }
			set { this.MutateAndNotify(ref _waterContactSample, value, RaisePropertyChanged); }
		}


		public event PropertyChangedEventHandler PropertyChanged;
		protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged
		{
			get { return args => this.PropertyChanged?.Invoke(this, args); }
		}


		/// <summary>
		/// The enum is a value type, so the copy shares no state with the original.
		/// </summary>
		public AvDOptionsModel Copy()
		{
			return new AvDOptionsModel()
			{
				WaterContactSample = this.WaterContactSample,
			};
		}
	}
}
