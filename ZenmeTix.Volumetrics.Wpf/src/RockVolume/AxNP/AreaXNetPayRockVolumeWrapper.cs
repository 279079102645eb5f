/*
 * Copies the results and sample arrays of an AreaXNetPayModel into a flat value struct. The
 * wrapper holds the model, and DumpOutputs reads it in one pass, passing every value by position
 * to the struct constructor. On the way it filters most sample arrays down to positive entries and
 * turns the fluid contact arrays into absolute values. The model must be assigned before
 * DumpOutputs is called.
 */
using System;
using System.Linq;
using ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    // ReSharper disable once InconsistentNaming

    class AreaXNetPayRockVolumeWrapper
    {
        /// <summary>
        /// This is the source of every value that DumpOutputs reads; if it is left null,
        /// DumpOutputs throws NullReferenceException on its first property access.
        /// </summary>
        public AreaXNetPayModel RockVolumeModel { get; set; }

        public AreaXNetPayRockVolumeOutputs DumpOutputs()
        {
            // Where(x => x > 0) drops zeros and negatives, so a filtered array can be shorter than
            // its source and its indices no longer line up with the other arrays: a productive
            // area sample of {5, 0, 3} becomes {5, 3}. PercentFillSampleArray has no filter, so it
            // keeps every entry and is passed as the same array instance rather than as a new
            // copy.
            var outputs = new AreaXNetPayRockVolumeOutputs
            (
                RockVolumeModel.GrossRockVolume,
                RockVolumeModel.GrossOilRockVolume,
                RockVolumeModel.GrossGasRockVolume,
                RockVolumeModel.NetRockVolume,
                RockVolumeModel.NetOilRockVolume,
                RockVolumeModel.NetGasRockVolume,
                RockVolumeModel.ProductiveAreaArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.ProductiveAreaAverage,
                RockVolumeModel.ClosedAreaSampleArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.PercentFillSampleArray,
                RockVolumeModel.HCColumnHeight,
                RockVolumeModel.NetPayArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.GeometricCorrectionFactorSampleArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.AverageNetThicknessSampleArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.GrossIntervalSampleArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.NetToGrossSampleArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.CrestalDepthSampleArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.MaximumSpillPointSampleArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.OilProportion,
                RockVolumeModel.OilWaterContactArray.Select(x => Math.Abs(x)).ToArray(),
                RockVolumeModel.GasWaterContactArray.Select(x => Math.Abs(x)).ToArray(),
                RockVolumeModel.GasOilContactArray.Select(x => Math.Abs(x)).ToArray(),
                RockVolumeModel.NumberOfPayZonesSample,
                RockVolumeModel.NetPayAggregate,
                RockVolumeModel.AverageNetThicknessAggregate,
                RockVolumeModel.GrossIntervalAggregate,
                RockVolumeModel.GrossPayArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.GrossPayAggregate,
                RockVolumeModel.AvgGrossPayArray.Where(x => x > 0).ToArray(),
                RockVolumeModel.AvgGrossPayAggregate
            );

            return outputs;
        }
    }

    // ReSharper disable once InconsistentNaming
    struct AreaXNetPayRockVolumeOutputs
    {
        /// <summary>
        /// Arguments are taken by position and almost all are double or double[], so swapping two
        /// of them in the call above still compiles but stores values under the wrong property.
        /// Several parameter names also differ from their model sources: closedAreaArray receives
        /// ClosedAreaSampleArray, and gFCArray receives GeometricCorrectionFactorSampleArray.
        /// </summary>
        public AreaXNetPayRockVolumeOutputs(double grossRockVolume, 
            double grossOilRockVolume, 
            double grossGasRockVolume,
            double netRockVolume,
            double netOilRockVolume,
            double netGasRockVolume,
            double[] productiveAreaArray,
            double productiveAreaAverage,
            double[] closedAreaArray,
            double[] percentTrapFillArray,
            double hCColumnHeight,
            double[] netPayArray,
            double[] gFCArray,
            double[] avgNetThicknessArray,
            double[] grossIntervalThicknessArray,
            double[] net2GrossArray,
            double[] crestalDepthArray,
            double[] maxSpillPointArray,
            double oilProportion,
            double[] oWContact,
            double[] gWContact,
            double[] gOContact,
            double numOfPayZones,
            double netPayAggregate,
            double averageNetThicknessAggregate,
            double grossIntervalAggregate,
            double[] grossPay,
            double grossPayAggregate,
            double[] avgGrossPay,
            double avgGrossPayAggregate)
        {
            // Each assignment stores its argument unchanged with no validation, so null arrays and
            // negative or NaN scalars pass straight through.
            GrossRockVolume = grossRockVolume;
            GrossOilRockVolume = grossOilRockVolume;
            GrossGasRockVolume = grossGasRockVolume;

            NetRockVolume = netRockVolume;
            NetOilRockVolume = netOilRockVolume;
            NetGasRockVolume = netGasRockVolume;

            // Array properties keep the references handed in, so copying the struct copies only
            // those references and every copy shares the same array contents.
            ProductiveAreaArray = productiveAreaArray;
            ProductiveAreaAverage = productiveAreaAverage;
            ClosedAreaArray = closedAreaArray;
            PercentTrapFillArray = percentTrapFillArray;
            HCColumnHeight = hCColumnHeight;
            NetPayArray = netPayArray;
            GFCArray = gFCArray;
            AvgNetThicknessArray = avgNetThicknessArray;
            GrossIntervalThicknessArray = grossIntervalThicknessArray;
            Net2GrossArray = net2GrossArray;
            CrestalDepthArray = crestalDepthArray;
            MaxSpillPointArray = maxSpillPointArray;
            OilProportion = oilProportion;
            // Each contact array arrives with every sample kept but its sign removed, so depths
            // stored as {-1200, 1300} arrive here as {1200, 1300}, and the array is still as long
            // as the model's contact array.
            OWContactArray = oWContact;
            GWContactArray = gWContact;
            GOContactArray = gOContact;
            NumOfPayZones = numOfPayZones;
            NetPayAggregate = netPayAggregate;
            AverageNetThicknessAggregate = averageNetThicknessAggregate;
            GrossIntervalAggregate = grossIntervalAggregate;
            GrossPay = grossPay;
            GrossPayAggregate = grossPayAggregate;
            AvgGrossPay = avgGrossPay;
            AvgGrossPayAggregate = avgGrossPayAggregate;
        }

        #region Rock Volume
        /// <summary>
        /// The rock volume totals are scalars copied straight from the model, and no positivity
        /// filter is applied to them.
        /// </summary>
        public double GrossRockVolume { get; set; }
        public double GrossOilRockVolume { get; set; }
        public double GrossGasRockVolume { get; set; }
        public double NetRockVolume { get; set; }
        public double NetOilRockVolume { get; set; }
        public double NetGasRockVolume { get; set; }
        #endregion

        /// <summary>
        /// Every property has a public setter, so a holder can overwrite any value after
        /// construction; a change made on a copy does not reach the original, except through the
        /// shared arrays.
        /// </summary>
        public double[] ProductiveAreaArray { get; set; }
        public double ProductiveAreaAverage { get; set; }
        public double[] ClosedAreaArray { get; set; }
        public double[] PercentTrapFillArray { get; set; }
        public double HCColumnHeight { get; set; }
        public double[] NetPayArray { get; set; }
        public double[] GFCArray { get; set; }
        public double[] AvgNetThicknessArray { get; set; }
        public double[] GrossIntervalThicknessArray { get; set; }
        public double[] Net2GrossArray { get; set; }
        public double[] CrestalDepthArray { get; set; }
        public double[] MaxSpillPointArray { get; set; }
        public double OilProportion { get; set; }
        public double[] OWContactArray { get; set; }
        public double[] GWContactArray { get; set; }
        public double[] GOContactArray { get; set; }
        /// <summary>
        /// NumOfPayZones is a double, taken from the model's NumberOfPayZonesSample.
        /// </summary>
        public double NumOfPayZones { get; set; }
        public double NetPayAggregate { get; set; }
        public double AverageNetThicknessAggregate { get; set; }
        public double GrossIntervalAggregate { get; set; }
        public double[] GrossPay { get; set; }
        public double GrossPayAggregate { get; set; }
        public double[] AvgGrossPay { get; set; }
        public double AvgGrossPayAggregate { get; set; }
    }
}
