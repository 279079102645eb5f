/*
 * Bundles the three rock-volume sub-models with the choice of which one is in effect, a holder of
 * simulated maxima and the estimating-method settings. GetOilProportionSample picks its source
 * from RockVolumeEvaluationMethod, and Copy calls Copy on every sub-model so the new instance gets
 * its own parts.
 */
using System.ComponentModel;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Models.Volume
{
	public class VolumeModel : INotifyPropertyChanged, ICopiesByValue<VolumeModel>
	{
		/// <summary>
		/// Sub-models are auto-properties, so replacing one raises no PropertyChanged; only
		/// RockVolumeEvaluationMethod sends notifications.
		/// </summary>
		public NetRockVolumeModel NetRockVolume { get; set; } = new NetRockVolumeModel();
		public AreaVsDepthRockVolumeModel AvDRockVolume { get; set; } = new AreaVsDepthRockVolumeModel();

		public AreaXNetPayModel AreaXNetPayRockVolume { get; set; } = new AreaXNetPayModel();

		public double GetOilProportionSample()
		{
			// The three AvD methods share AvDRockVolume, and any other value returns 0; with the
			// default AreaXNet, the sample comes from AreaXNetPayRockVolume.
			if(RockVolumeEvaluationMethod == VolumeEvaluationMethod.NetRockVolume) return NetRockVolume.OilProportionPercentSample;
			if(RockVolumeEvaluationMethod == VolumeEvaluationMethod.AreaXNet) return AreaXNetPayRockVolume.OilProportionPercentSample;
			if(RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth ||
				RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
				RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDGRV) return AvDRockVolume.OilProportionPercentSample;
			return 0;
		}
		

		/// <summary>
		/// StringEnumConverter writes the member name rather than its number, so renaming a member
		/// stops saved JSON from reading back.
		/// </summary>
		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public VolumeEvaluationMethod RockVolumeEvaluationMethod
		{
			get { return _RockVolumeEvaluationMethod; }
			set { this.MutateAndNotify(ref _RockVolumeEvaluationMethod, value, RaisePropertyChanged); }
		}
		private VolumeEvaluationMethod _RockVolumeEvaluationMethod = VolumeEvaluationMethod.AreaXNet;

		public MaxSimulatedValues SimulatedMaxValues { get; private set; } = new MaxSimulatedValues();

		public ProductIdentificationModel EstimatingMethods { get; set; } = new ProductIdentificationModel();


		public event PropertyChangedEventHandler PropertyChanged;
		protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged
		{
			get { return args => this.PropertyChanged?.Invoke(this, args); }
		}


		public VolumeModel Copy()
		{
			// The private setter of SimulatedMaxValues can be used here because the initializer
			// runs inside the class; if any sub-model is null, Copy throws.
			return new VolumeModel()
			{
				NetRockVolume = this.NetRockVolume.Copy(),
				AvDRockVolume = this.AvDRockVolume.Copy(),
				AreaXNetPayRockVolume = this.AreaXNetPayRockVolume.Copy(),
				SimulatedMaxValues = this.SimulatedMaxValues.Copy(),
				EstimatingMethods = this.EstimatingMethods.Copy(),
				RockVolumeEvaluationMethod = this.RockVolumeEvaluationMethod
			};
		}
	}
}
