/*
 * Backs a zone's direct area input by holding the zone, its area-times-net-pay rock volume and a
 * productive-area distribution mapping. When the mapping changes to a non-null value, SetP01
 * builds a distribution from the mapping's parameters and writes its P01 statistic into the rock
 * volume's AreaP01. A change to the complex-trap option can replace the complex-trap view model,
 * which gets the zone and the data path of the productive-area sample array.
 */
using System;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
	public partial class OptionAreaDirectViewModel : ReactiveObject, IZoneViewModel
	{
		readonly string ProdAreaProperty;
		[Reactive]
		public partial IDistributionMapping ProdAreaMap { get; set; }
		[Reactive]
		public partial IZone Zone { get; set; }
		[Reactive]
		public partial AreaXNetPayModel RockVolume { get; set; }
		[Reactive]
		public partial ComplexTrapViewModel ComplexTrapVM { get; set; }
		[Reactive]
		public partial IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }

		public OptionAreaDirectViewModel(IZone zone)
		{
			Zone = zone;
			RockVolume = Zone.Volume.AreaXNetPayRockVolume;
			// The path is built once here, and the same string is handed to every complex-trap
			// view model created later.
			ProdAreaProperty = DataPathHelper.To(Zone, "Volume", "AreaXNetPayRockVolume", "ProductiveAreaSampleArray");

			this.WhenAnyValue(x => x.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option)
				.Subscribe(_ =>
				{
					if (Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap1
					 || Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
					{
						// The complex-trap view model is rebuilt only for the ComplexTrap1 or ComplexTrap2
						// options. For any other option, the previous instance stays in place.
						ComplexTrapVM = new ComplexTrapViewModel(Zone, ProdAreaProperty);
					}
				});
			this.WhenAnyValue(x => x.ProdAreaMap)
				.WhereNotNull()
				.Subscribe(_ => SetP01());
		}
		public void SetP01()
		{
			// The subscription already filters out null, so this guard only matters when SetP01 is
			// called directly.
			if (ProdAreaMap == null)
			{
				return;
			}

			// The fixed seed means repeated calls with the same parameters draw the same random
			// sequence.
			var rand    = new SystemRandomSource(24601);
			var dist    = DistributionFactory.Default.CreateDistribution(ProdAreaMap.Parameters, rand);
			var stats   = (dist as IContinuousDistribution).GetStatistics(null, 10000);
			RockVolume.AreaP01 = stats.P01;
		}
	}
}
