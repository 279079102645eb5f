/*
 * Holds the inputs, per-zone working arrays and results of a rock-volume estimate built from
 * productive area times net pay thickness, for up to NumberOfPayZonesLarge pay zones. Calculate
 * and CalculateAsDeteriministic run the same fixed pipeline. First they choose unit factors and
 * spread element 0 of each unsampled input across all zones. CalculateArea then fills
 * ProductiveAreaArray, CalculateNetPay accumulates thickness and volume per zone under
 * NetPayMethod, the arrays are truncated to the active zone count, and SetResults splits the
 * volumes into oil and gas and converts units. Every property setter goes through MutateAndNotify
 * with RaisePropertyChanged, so bound views see each intermediate write. Because
 * RemoveUnusedSamples shrinks the arrays, ResetArrays has to run before a calculation that needs
 * more zones than the last one left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    /// <summary>
    /// The volume model for Area-based approach to Net Pay.
    /// This is an A x Net Pay approach.
    /// </summary>
    public class AreaXNetPayModel : IRockVolumeModel, INotifyPropertyChanged, IEquatable<AreaXNetPayModel>
    {
        #region Properties
        /// <summary>
        /// Unit choices read by SetConversionFactors, and by the AvD branch of CalculateNetPay,
        /// which uses a smaller minimum crest-to-spill gap when depths are in metres.
        /// </summary>
        private ProspectUnitsModel _GlobalOptions = new ProspectUnitsModel();
        public ProspectUnitsModel GlobalOptions
        {
            get { return _GlobalOptions; }
            set { this.MutateAndNotify(ref _GlobalOptions, value, RaisePropertyChanged); }
        }
        /// <summary>
        /// No calculation step here reads this flag; Copy carries it over.
        /// </summary>
        private bool _IsComparable;
        public bool IsComparable
        {
            get { return _IsComparable; }
            set { this.MutateAndNotify(ref _IsComparable, value, RaisePropertyChanged); }
        }
        /// <summary>
        /// When false, CalculateNetPay overwrites MaximumIntervalThickness with 1,000,000 before
        /// its zone loop, which lifts the cumulative thickness cap; the earlier cap value is not
        /// kept aside.
        /// </summary>
        private bool _UseMaxIntervalThickness;
        public bool UseMaxIntervalThickness
        {
            get { return _UseMaxIntervalThickness; }
            set { this.MutateAndNotify(ref _UseMaxIntervalThickness, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Results from here on are marked JsonIgnore, so Json.NET leaves them out and they have to
        /// be recomputed after loading; the sample arrays, sampled flags and method choices are
        /// what persist.
        /// </summary>
        private double _NetRockVolume;
        [JsonIgnore]
        public double NetRockVolume
        {
            get { return _NetRockVolume; }
            set { this.MutateAndNotify(ref _NetRockVolume, value, RaisePropertyChanged); }
        }

        private double _GrossRockVolume;
        [JsonIgnore]
        public double GrossRockVolume
        {
            get { return _GrossRockVolume; }
            set { this.MutateAndNotify(ref _GrossRockVolume, value, RaisePropertyChanged); }
        }

        private double _GrossOilRockVolume;
        [JsonIgnore]
        public double GrossOilRockVolume
        {
            get { return _GrossOilRockVolume; }
            set { this.MutateAndNotify(ref _GrossOilRockVolume, value, RaisePropertyChanged); }
        }

        private double _GrossGasRockVolume;
        [JsonIgnore]
        public double GrossGasRockVolume
        {
            get { return _GrossGasRockVolume; }
            set { this.MutateAndNotify(ref _GrossGasRockVolume, value, RaisePropertyChanged); }
        }

        private double _NetToGrossRatio;
        [JsonIgnore]
        public double NetToGrossRatio
        {
            get { return _NetToGrossRatio; }
            set { this.MutateAndNotify(ref _NetToGrossRatio, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Per-zone arrays start at length 10, matching the default NumberOfPayZonesLarge;
        /// ResetArrays resizes them to that limit and RemoveUnusedSamples shrinks them to the
        /// active zone count.
        /// </summary>
        private double[] _NetToGrossRatioArray = new double[10];
        [JsonIgnore]
        public double[] NetToGrossRatioArray
        {
            get { return _NetToGrossRatioArray; }
            set { this.MutateAndNotify(ref _NetToGrossRatioArray, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Written only in the LegacyGCF and AvDBasedGCF branches as the partial sum of zone ratios
        /// divided by the full zone count, so it equals the mean only after the last zone.
        /// </summary>
        private double _NetToGrossRatioAverage;
        [JsonIgnore]
        public double NetToGrossRatioAverage
        {
            get { return _NetToGrossRatioAverage; }
            set { this.MutateAndNotify(ref _NetToGrossRatioAverage, value, RaisePropertyChanged); }
        }

        private double _PercentFill;
        [JsonIgnore]
        public double PercentFill
        {
            get { return _PercentFill; }
            set { this.MutateAndNotify(ref _PercentFill, value, RaisePropertyChanged); }
        }

        private double _OilProportion;
        [JsonIgnore]
        public double OilProportion
        {
            get { return _OilProportion; }
            set { this.MutateAndNotify(ref _OilProportion, value, RaisePropertyChanged); }
        }

        private double _NetOilRockVolume;
        [JsonIgnore]
        public double NetOilRockVolume
        {
            get { return _NetOilRockVolume; }
            set { this.MutateAndNotify(ref _NetOilRockVolume, value, RaisePropertyChanged); }
        }

        private double _NetGasRockVolume;
        [JsonIgnore]
        public double NetGasRockVolume
        {
            get { return _NetGasRockVolume; }
            set { this.MutateAndNotify(ref _NetGasRockVolume, value, RaisePropertyChanged); }
        }

        private double _ProductiveArea;
        [JsonIgnore]
        public double ProductiveArea
        {
            get { return _ProductiveArea; }
            set { this.MutateAndNotify(ref _ProductiveArea, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Mean of ProductiveAreaArray over the active zones, set at the end of CalculateArea.
        /// </summary>
        private double _ProductiveAreaAverage;
        [JsonIgnore]
        public double ProductiveAreaAverage
        {
            get { return _ProductiveAreaAverage; }
            set { this.MutateAndNotify(ref _ProductiveAreaAverage, value, RaisePropertyChanged); }
        }

        private double _ClosedArea;
        [JsonIgnore]
        public double ClosedArea
        {
            get { return _ClosedArea; }
            set { this.MutateAndNotify(ref _ClosedArea, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// After each zone CalculateNetPay sets this to NetPayArray[0], so it reports the first
        /// zone's net pay; the total over zones is NetPayAggregate.
        /// </summary>
        private double _NetPay;
        [JsonIgnore]
        public double NetPay
        {
            get { return _NetPay; }
            set { this.MutateAndNotify(ref _NetPay, value, RaisePropertyChanged); }
        }

        private double[] _NetPayArray = new double[10];
        [JsonIgnore]
        public double[] NetPayArray
        {
            get { return _NetPayArray; }
            set { this.MutateAndNotify(ref _NetPayArray, value, RaisePropertyChanged); }
        }

        private double[] _GrossPayArray = new double[10];
        [JsonIgnore]
        public double[] GrossPayArray
        {
            get { return _GrossPayArray; }
            set { this.MutateAndNotify(ref _GrossPayArray, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Sum of capped gross thickness over zones; only the LegacyGCF and AvDBasedGCF branches
        /// add to it, so it stays zero for the other methods.
        /// </summary>
        private double _GrossPayAggregate;
        [JsonIgnore]
        public double GrossPayAggregate
        {
            get { return _GrossPayAggregate; }
            set { this.MutateAndNotify(ref _GrossPayAggregate, value, RaisePropertyChanged); }
        }

        private double[] _AvgGrossPayArray = new double[10];
        [JsonIgnore]
        public double[] AvgGrossPayArray
        {
            get { return _AvgGrossPayArray; }
            set { this.MutateAndNotify(ref _AvgGrossPayArray, value, RaisePropertyChanged); }
        }

        private double _AvgGrossPayAggregate;
        [JsonIgnore]
        public double AvgGrossPayAggregate
        {
            get { return _AvgGrossPayAggregate; }
            set { this.MutateAndNotify(ref _AvgGrossPayAggregate, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Sum of NetPayArray over the active zones; every branch of CalculateNetPay adds to it.
        /// </summary>
        private double _NetPayAggregate;
        [JsonIgnore]
        public double NetPayAggregate
        {
            get { return _NetPayAggregate; }
            set { this.MutateAndNotify(ref _NetPayAggregate, value, RaisePropertyChanged); }
        }

        private double _AverageNetThicknessAggregate;
        [JsonIgnore]
        public double AverageNetThicknessAggregate
        {
            get { return _AverageNetThicknessAggregate; }
            set { this.MutateAndNotify(ref _AverageNetThicknessAggregate, value, RaisePropertyChanged); }
        }

        private double _GrossIntervalAggregate;
        [JsonIgnore]
        public double GrossIntervalAggregate
        {
            get { return _GrossIntervalAggregate; }
            set { this.MutateAndNotify(ref _GrossIntervalAggregate, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Set from GeometricCorrectionFactorSample, element 0, both in SetResults for single-zone
        /// runs and in the AvD branch, where element 0 has already been replaced by the factor
        /// computed from the trap style.
        /// </summary>
        private double _GeometricCorrectionFactor;
        [JsonIgnore]
        public double GeometricCorrectionFactor
        {
            get { return _GeometricCorrectionFactor; }
            set { this.MutateAndNotify(ref _GeometricCorrectionFactor, value, RaisePropertyChanged); }
        }

        private double[] _GeometricCorrectionFactorArray;
        [JsonIgnore]
        public double[] GeometricCorrectionFactorArray
        {
            get { return _GeometricCorrectionFactorArray; }
            set { this.MutateAndNotify(ref _GeometricCorrectionFactorArray, value, RaisePropertyChanged); }
        }

        private double _MaxSpillPoint;
        [JsonIgnore]
        public double MaxSpillPoint
        {
            get { return _MaxSpillPoint; }
            set { this.MutateAndNotify(ref _MaxSpillPoint, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Zone count published by SetResults after Calculate has capped it at the zone limit.
        /// </summary>
        private double _NumOfPayZones;
        [JsonIgnore]
        public double NumOfPayZones
        {
            get { return _NumOfPayZones; }
            set { this.MutateAndNotify(ref _NumOfPayZones, value, RaisePropertyChanged); }
        }

        private double _CrestalDepth;
        [JsonIgnore]
        public double CrestalDepth
        {
            get { return _CrestalDepth; }
            set { this.MutateAndNotify(ref _CrestalDepth, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Column height of the most recent zone processed by the AvD branch; per-zone values go to
        /// HCColumnHeightArray and their sum to HCColumnHeightAggregate.
        /// </summary>
        private double _HCColumnHeight;
        [JsonIgnore]
        public double HCColumnHeight
        {
            get { return _HCColumnHeight; }
            set { this.MutateAndNotify(ref _HCColumnHeight, value, RaisePropertyChanged); }
        }

        private double _HCColumnHeightAggregate;
        [JsonIgnore]
        public double HCColumnHeightAggregate
        {
            get { return _HCColumnHeightAggregate; }
            set { this.MutateAndNotify(ref _HCColumnHeightAggregate, value, RaisePropertyChanged); }
        }

        private double[] _HCColumnHeightArray = new double[10];
        [JsonIgnore]
        public double[] HCColumnHeightArray
        {
            get { return _HCColumnHeightArray; }
            set { this.MutateAndNotify(ref _HCColumnHeightArray, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Contacts are stored as the negated sum of crest depth and column height, so they are
        /// negative numbers for positive depths.
        /// </summary>
        private double _GasOilContact;
        [JsonIgnore]
        public double GasOilContact
        {
            get { return _GasOilContact; }
            set { this.MutateAndNotify(ref _GasOilContact, value, RaisePropertyChanged); }
        }

        private double[] _GasOilContactArray = new double[10];
        [JsonIgnore]
        public double[] GasOilContactArray
        {
            get { return _GasOilContactArray; }
            set { this.MutateAndNotify(ref _GasOilContactArray, value, RaisePropertyChanged); }
        }

        private double _GasWaterContact;
        [JsonIgnore]
        public double GasWaterContact
        {
            get { return _GasWaterContact; }
            set { this.MutateAndNotify(ref _GasWaterContact, value, RaisePropertyChanged); }
        }

        private double[] _GasWaterContactArray = new double[10];
        [JsonIgnore]
        public double[] GasWaterContactArray
        {
            get { return _GasWaterContactArray; }
            set { this.MutateAndNotify(ref _GasWaterContactArray, value, RaisePropertyChanged); }
        }

        private double _OilWaterContact;
        [JsonIgnore]
        public double OilWaterContact
        {
            get { return _OilWaterContact; }
            set { this.MutateAndNotify(ref _OilWaterContact, value, RaisePropertyChanged); }
        }

        private double[] _OilWaterContactArray = new double[10];
        [JsonIgnore]
        public double[] OilWaterContactArray
        {
            get { return _OilWaterContactArray; }
            set { this.MutateAndNotify(ref _OilWaterContactArray, value, RaisePropertyChanged); }
        }

        private double[] _GrossReservoirArray = new double[10];
        [JsonIgnore]
        public double[] GrossReservoirArray
        {
            get { return _GrossReservoirArray; }
            set { this.MutateAndNotify(ref _GrossReservoirArray, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Filled only by the AvD branch, as the sum of capped gross intervals.
        /// </summary>
        private double _GrossReservoirAggregate;
        [JsonIgnore]
        public double GrossReservoirAggregate
        {
            get { return _GrossReservoirAggregate; }
            set { this.MutateAndNotify(ref _GrossReservoirAggregate, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Each scalar Sample property reads and writes element 0 of its sample array; that single
        /// element is what SetArraysToDeterministic spreads to every zone when the matching flag is
        /// false.
        /// </summary>
        public double ProductiveAreaSample
        {
            get { return _ProductiveAreaSampleArray[0]; }
            set { this.MutateAndNotify(ref _ProductiveAreaSampleArray[0], value, RaisePropertyChanged); }
        }

        /// <summary>
        /// A public field, not a property, so writes raise no PropertyChanged and Array.Resize can
        /// take it by ref. It holds the per-zone area that CalculateArea computes and
        /// CalculateNetPay multiplies by thickness.
        /// </summary>
        [JsonIgnore]
        public double[] ProductiveAreaArray = new double[10];

        private double[] _ProductiveAreaSampleArray = new double[10];
        public double[] ProductiveAreaSampleArray
        {
            get { return _ProductiveAreaSampleArray; }
            set { this.MutateAndNotify(ref _ProductiveAreaSampleArray, value, RaisePropertyChanged); }
        }
        /// <summary>
        /// Each is...Sampled flag tells SetArraysToDeterministic whether the array holds
        /// independent per-zone values (true) or should be overwritten from element 0 (false), and
        /// tells ResetArrays whether to discard the array (true) or keep its values (false).
        /// </summary>
        private bool _isProductiveAreaSampled;
        public bool isProductiveAreaSampled
        {
            get { return _isProductiveAreaSampled; }
            set { this.MutateAndNotify(ref _isProductiveAreaSampled, value, RaisePropertyChanged); }
        }

        public double PercentFillSample
        {
            get { return _PercentFillSampleArray[0]; }
            set { this.MutateAndNotify(ref _PercentFillSampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _PercentFillSampleArray = new double[10];
        public double[] PercentFillSampleArray
        {
            get { return _PercentFillSampleArray; }
            set { this.MutateAndNotify(ref _PercentFillSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isPercentFillSampled;
        public bool isPercentFillSampled
        {
            get { return _isPercentFillSampled; }
            set { this.MutateAndNotify(ref _isPercentFillSampled, value, RaisePropertyChanged); }
        }

        public double ClosedAreaSample
        {
            get { return _ClosedAreaSampleArray[0]; }
            set { this.MutateAndNotify(ref _ClosedAreaSampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _ClosedAreaSampleArray = new double[10];
        public double[] ClosedAreaSampleArray
        {
            get { return _ClosedAreaSampleArray; }
            set { this.MutateAndNotify(ref _ClosedAreaSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isClosedAreaSampled;
        public bool isClosedAreaSampled
        {
            get { return _isClosedAreaSampled; }
            set { this.MutateAndNotify(ref _isClosedAreaSampled, value, RaisePropertyChanged); }
        }

        public double GeometricCorrectionFactorSample
        {
            get { return _GeometricCorrectionFactorSampleArray[0]; }
            set { this.MutateAndNotify(ref _GeometricCorrectionFactorSampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _GeometricCorrectionFactorSampleArray = new double[10];
        public double[] GeometricCorrectionFactorSampleArray
        {
            get { return _GeometricCorrectionFactorSampleArray; }
            set { this.MutateAndNotify(ref _GeometricCorrectionFactorSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isGeometricCorrectionFactorSampled;
        public bool isGeometricCorrectionFactorSampled
        {
            get { return _isGeometricCorrectionFactorSampled; }
            set { this.MutateAndNotify(ref _isGeometricCorrectionFactorSampled, value, RaisePropertyChanged); }
        }

        public double GrossIntervalSample
        {
            get { return _GrossIntervalSampleArray[0]; }
            set { this.MutateAndNotify(ref _GrossIntervalSampleArray[0], value, RaisePropertyChanged); }
        }
        private double[] _GrossIntervalSampleArray = new double[10];
        public double[] GrossIntervalSampleArray
        {
            get { return _GrossIntervalSampleArray; }
            set { this.MutateAndNotify(ref _GrossIntervalSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isGrossIntervalSampled;
        public bool isGrossIntervalSampled
        {
            get { return _isGrossIntervalSampled; }
            set { this.MutateAndNotify(ref _isGrossIntervalSampled, value, RaisePropertyChanged); }
        }

        public double AverageNetThicknessSample
        {
            get { return _AverageNetThicknessSampleArray[0]; }
            set { this.MutateAndNotify(ref _AverageNetThicknessSampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _AverageNetThicknessSampleArray = new double[10];
        public double[] AverageNetThicknessSampleArray
        {
            get { return _AverageNetThicknessSampleArray; }
            set { this.MutateAndNotify(ref _AverageNetThicknessSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isAverageNetThicknessSampled;
        public bool isAverageNetThicknessSampled
        {
            get { return _isAverageNetThicknessSampled; }
            set { this.MutateAndNotify(ref _isAverageNetThicknessSampled, value, RaisePropertyChanged); }
        }

        public double NetToGrossSample
        {
            get { return _NetToGrossSampleArray[0]; }
            set { this.MutateAndNotify(ref _NetToGrossSampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _NetToGrossSampleArray = new double[10];
        public double[] NetToGrossSampleArray
        {
            get { return _NetToGrossSampleArray; }
            set { this.MutateAndNotify(ref _NetToGrossSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isNetToGrossSampled;
        public bool isNetToGrossSampled
        {
            get { return _isNetToGrossSampled; }
            set { this.MutateAndNotify(ref _isNetToGrossSampled, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Treated as a fraction: SetResults multiplies the volumes by it, and the AvD branch
        /// treats exactly 1 as oil only and exactly 0 as gas only. A NaN value carries through to
        /// the oil and gas splits.
        /// </summary>
        private double _OilProportionPercentSample;
        public double OilProportionPercentSample
        {
            get { return _OilProportionPercentSample; }
            set { this.MutateAndNotify(ref _OilProportionPercentSample, value, RaisePropertyChanged); }
        }

        public double CrestalDepthSample
        {
            get { return _CrestalDepthSampleArray[0]; }
            set { this.MutateAndNotify(ref _CrestalDepthSampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _CrestalDepthSampleArray = new double[10];
        public double[] CrestalDepthSampleArray
        {
            get { return _CrestalDepthSampleArray; }
            set { this.MutateAndNotify(ref _CrestalDepthSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isCrestalDepthSampled;
        public bool isCrestalDepthSampled
        {
            get { return _isCrestalDepthSampled; }
            set { this.MutateAndNotify(ref _isCrestalDepthSampled, value, RaisePropertyChanged); }
        }

        public double MaximumSpillPointSample
        {
            get { return _MaximumSpillPointSampleArray[0]; }
            set { this.MutateAndNotify(ref _MaximumSpillPointSampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _MaximumSpillPointSampleArray = new double[10];
        public double[] MaximumSpillPointSampleArray
        {
            get { return _MaximumSpillPointSampleArray; }
            set { this.MutateAndNotify(ref _MaximumSpillPointSampleArray, value, RaisePropertyChanged); }
        }
        private bool _isMaxSpillPointSampled;
        public bool isMaxSpillPointSampled
        {
            get { return _isMaxSpillPointSampled; }
            set { this.MutateAndNotify(ref _isMaxSpillPointSampled, value, RaisePropertyChanged); }
        }

        public double NetPaySample
        {
            get { return _NetPaySampleArray[0]; }
            set { this.MutateAndNotify(ref _NetPaySampleArray[0], value, RaisePropertyChanged); }
        }

        private double[] _NetPaySampleArray = new double[10];
        public double[] NetPaySampleArray
        {
            get { return _NetPaySampleArray; }
            set { this.MutateAndNotify(ref _NetPaySampleArray, value, RaisePropertyChanged); }
        }
        private bool _isNetPaySampled;
        public bool isNetPaySampled
        {
            get { return _isNetPaySampled; }
            set { this.MutateAndNotify(ref _isNetPaySampled, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Capped gross thickness times net-to-gross summed over zones, without the geometric
        /// factor; only the LegacyGCF and AvD branches add to it.
        /// </summary>
        private double _NetReservoirThickness;
        [JsonIgnore]
        public double NetReservoirThickness
        {
            get { return _NetReservoirThickness; }
            set { this.MutateAndNotify(ref _NetReservoirThickness, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Starts at 1 so a new model runs one zone; it is stored as a double, but the setter keeps
        /// only whole values.
        /// </summary>
        private double _NumberOfPayZonesSample = 1;
        public double NumberOfPayZonesSample
        {
            get { return _NumberOfPayZonesSample; }
            set
            {
                // Rounds half away from zero, so 2.5 becomes 3 and 0.4 becomes 0, which the
                // clamp's lower bound of 1 then lifts back to 1.
                this.MutateAndNotify(ref _NumberOfPayZonesSample, MoreMath.Clamp(Math.Round(value, 0, MidpointRounding.AwayFromZero), 1, double.MaxValue), RaisePropertyChanged);
            }
        }

        /// <summary>
        /// The default is the same 1,000,000 that CalculateNetPay writes back when
        /// UseMaxIntervalThickness is off.
        /// </summary>
        private double _MaximumIntervalThickness = 1000000;
        public double MaximumIntervalThickness
        {
            get { return _MaximumIntervalThickness; }
            set { this.MutateAndNotify(ref _MaximumIntervalThickness, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// GCF_P10 and GCF_P90 default to 1 and are only carried over by Copy; the calculation
        /// reads GeometricCorrectionFactorSampleArray instead.
        /// </summary>
        private double _GCF_P10 = 1;
        public double GCF_P10
        {
            get { return _GCF_P10; }
            set { this.MutateAndNotify(ref _GCF_P10, value, RaisePropertyChanged); }
        }

        private double _GCF_P90 = 1;
        public double GCF_P90
        {
            get { return _GCF_P90; }
            set { this.MutateAndNotify(ref _GCF_P90, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Divisor in GetColumnHeight: zone area over AreaP01 gives the areal proportion, capped at
        /// 1. With the default 0, a positive area divides to infinity, which the cap turns into 1.
        /// </summary>
        private double _AreaP01;
        public double AreaP01
        {
            get { return _AreaP01; }
            set { this.MutateAndNotify(ref _AreaP01, value, RaisePropertyChanged); }
        }

        private int _DistributionUpdated;
        [JsonIgnore]
        public int DistributionUpdated
        {
            get { return _DistributionUpdated; }
            set { this.MutateAndNotify(ref _DistributionUpdated, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// These oil-proportion statistics are stored and copied, but the calculation reads
        /// OilProportionPercentSample instead.
        /// </summary>
        private double _OilPropP99;
        public double OilPropP99
        {
            get { return _OilPropP99; }
            set { this.MutateAndNotify(ref _OilPropP99, value, RaisePropertyChanged); }
        }

        private double _OilPropP90;
        public double OilPropP90
        {
            get { return _OilPropP90; }
            set { this.MutateAndNotify(ref _OilPropP90, value, RaisePropertyChanged); }
        }

        private double _OilPropP50;
        public double OilPropP50
        {
            get { return _OilPropP50; }
            set { this.MutateAndNotify(ref _OilPropP50, value, RaisePropertyChanged); }
        }

        private double _OilPropP10;
        public double OilPropP10
        {
            get { return _OilPropP10; }
            set { this.MutateAndNotify(ref _OilPropP10, value, RaisePropertyChanged); }
        }

        private double _OilPropP01;
        public double OilPropP01
        {
            get { return _OilPropP01; }
            set { this.MutateAndNotify(ref _OilPropP01, value, RaisePropertyChanged); }
        }

        private double _OilPropMean;
        public double OilPropMean
        {
            get { return _OilPropMean; }
            set { this.MutateAndNotify(ref _OilPropMean, value, RaisePropertyChanged); }
        }

        private double _OilPropP10P90Ratio;
        public double OilPropP10P90Ratio
        {
            get { return _OilPropP10P90Ratio; }
            set { this.MutateAndNotify(ref _OilPropP10P90Ratio, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Chooses the branch in CalculateArea; a value other than Direct or Calculated leaves
        /// ProductiveAreaArray with whatever it held before.
        /// </summary>
        private AreaMethods _AreaMethod;
        public AreaMethods AreaMethod
        {
            get { return _AreaMethod; }
            set { this.MutateAndNotify(ref _AreaMethod, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Chooses the CalculateNetPay branch; the default, LegacyGCF, computes gross interval
        /// times net-to-gross times the geometric factor.
        /// </summary>
        private NetPayMethods _NetPayMethod = NetPayMethods.LegacyGCF;
        public NetPayMethods NetPayMethod
        {
            get { return _NetPayMethod; }
            set { this.MutateAndNotify(ref _NetPayMethod, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Chooses the curve for column height and for the computed geometric factor in the AvD
        /// branch; for the default Anticline the column-height curve is linear.
        /// </summary>
        private TrapStyle _TrapStyle = TrapStyle.Anticline;
        public TrapStyle TrapStyle
        {
            get { return _TrapStyle; }
            set { this.MutateAndNotify(ref _TrapStyle, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// When false, CalculateArea and CalculateNetPay force the zone count to 1 and SetResults
        /// publishes zone 0's scalars; when true, NumberOfPayZonesSample drives the loops.
        /// </summary>
        private bool _UseNumOfPayZones;
        public bool UseNumOfPayZones
        {
            get { return _UseNumOfPayZones; }
            set { this.MutateAndNotify(ref _UseNumOfPayZones, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// When its Option is ComplexTrap1 or ComplexTrap2, CalculateArea passes the element-0 area
        /// sample through GetComplexTrap instead of using the sample as it is.
        /// </summary>
        private ComplexTrapModel _ComplexTrap = new ComplexTrapModel();
        public ComplexTrapModel ComplexTrap
        {
            get { return _ComplexTrap; }
            set { this.MutateAndNotify(ref _ComplexTrap, value, RaisePropertyChanged); }
        }


        #endregion

        #region Methods
        /// <summary>
        /// Builds a new model carrying the inputs, flags and latest results. Its arrays are sized
        /// first from the application's MaxPayZones setting, then from this model's productive area
        /// array length if that is larger, because Array.CopyTo throws when the destination is
        /// shorter than the source.
        /// </summary>
        public AreaXNetPayModel Copy()
        {
            var output = new AreaXNetPayModel();
            // Every sampled flag on the new model is still false here, so ResetArrays only resizes
            // its zero-filled arrays and spreads zeros, which leaves empty targets for the copies
            // below.
            output.NumberOfPayZonesLarge = App.Current.Config.MaxPayZones;
            output.ResetArrays();
            if (ProductiveAreaSampleArray.Length > output.ProductiveAreaSampleArray.Length)
            {
                output.NumberOfPayZonesLarge = ProductiveAreaSampleArray.Length;
                output.ResetArrays();
            }

            // Each CopyTo writes from index 0 and leaves any extra destination slots at zero;
            // values for zones beyond the active count are copied too.
            ProductiveAreaSampleArray.CopyTo(output.ProductiveAreaSampleArray, 0);
            ProductiveAreaArray.CopyTo(output.ProductiveAreaArray, 0);
            PercentFillSampleArray.CopyTo(output.PercentFillSampleArray, 0);
            ClosedAreaSampleArray.CopyTo(output.ClosedAreaSampleArray, 0);
            GeometricCorrectionFactorSampleArray.CopyTo(output.GeometricCorrectionFactorSampleArray, 0);
            GrossIntervalSampleArray.CopyTo(output.GrossIntervalSampleArray, 0);
            AverageNetThicknessSampleArray.CopyTo(output.AverageNetThicknessSampleArray, 0);
            NetToGrossSampleArray.CopyTo(output.NetToGrossSampleArray, 0);
            CrestalDepthSampleArray.CopyTo(output.CrestalDepthSampleArray, 0);
            MaximumSpillPointSampleArray.CopyTo(output.MaximumSpillPointSampleArray, 0);
            NetPaySampleArray.CopyTo(output.NetPaySampleArray, 0);
            GrossPayArray.CopyTo(output.GrossPayArray, 0);
            AvgGrossPayArray.CopyTo(output.AvgGrossPayArray, 0);
            GrossReservoirArray.CopyTo(output.GrossReservoirArray, 0);
            NetToGrossRatioArray.CopyTo(output.NetToGrossRatioArray, 0);
            GasOilContactArray.CopyTo(output.GasOilContactArray, 0);
            GasWaterContactArray.CopyTo(output.GasWaterContactArray, 0);
            OilWaterContactArray.CopyTo(output.OilWaterContactArray, 0);

            output.NetRockVolume = this.NetRockVolume;
            output.GrossRockVolume = this.GrossRockVolume;
            output.GrossOilRockVolume = this.GrossOilRockVolume;
            output.GrossGasRockVolume = this.GrossGasRockVolume;
            output.NetToGrossRatio = this.NetToGrossRatio;
            output.PercentFill = this.PercentFill;
            output.OilProportion = this.OilProportion;
            output.NetOilRockVolume = this.NetOilRockVolume;
            output.NetGasRockVolume = this.NetGasRockVolume;
            output.ClosedArea = this.ClosedArea;
            output.NetPay = this.NetPay;
            output.HCColumnHeight = this.HCColumnHeight;
            output.GeometricCorrectionFactor = this.GeometricCorrectionFactor;
            output.NetReservoirThickness = this.NetReservoirThickness;
            output.GrossPayAggregate = this.GrossPayAggregate;
            output.AvgGrossPayAggregate = this.AvgGrossPayAggregate;
            output.GrossReservoirAggregate = this.GrossReservoirAggregate;
            // This writes element 0 of the copy's area array, which already holds the same value
            // from the CopyTo above.
            output.ProductiveAreaSample = this.ProductiveAreaSample;
            output.ProductiveArea = this.ProductiveAreaSample;
            output.GeometricCorrectionFactorSample = this.GeometricCorrectionFactorSample;
            output.OilProportionPercentSample = this.OilProportionPercentSample;
            output.CrestalDepthSample = this.CrestalDepthSample;
            output.NumberOfPayZonesSample = this.NumberOfPayZonesSample;
            output.UseNumOfPayZones = this.UseNumOfPayZones;
            output.isNetPaySampled = this.isNetPaySampled;
            output.NetPayAggregate = this.NetPayAggregate;
            output.MaximumIntervalThickness = this.MaximumIntervalThickness;
            output.isNetToGrossSampled = this.isNetToGrossSampled;
            output.isGrossIntervalSampled = this.isGrossIntervalSampled;
            output.isGeometricCorrectionFactorSampled = this.isGeometricCorrectionFactorSampled;
            output.isAverageNetThicknessSampled = this.isAverageNetThicknessSampled;
            output.isClosedAreaSampled = this.isClosedAreaSampled;
            output.isCrestalDepthSampled = this.isCrestalDepthSampled;
            output.isMaxSpillPointSampled = this.isMaxSpillPointSampled;
            output.isProductiveAreaSampled = this.isProductiveAreaSampled;
            output.isPercentFillSampled = this.isPercentFillSampled;
            // The trap goes through ComplexTrapModel.Copy rather than a plain reference
            // assignment.
            output.ComplexTrap = this.ComplexTrap.Copy();

            output.GlobalOptions = this.GlobalOptions;
            output.AreaMethod = this.AreaMethod;
            output.NetPayMethod = this.NetPayMethod;
            output.TrapStyle = this.TrapStyle;
            output.IsComparable = this.IsComparable;
            output.GCF_P90 = this.GCF_P90;
            output.GCF_P10 = this.GCF_P10;
            output.UseMaxIntervalThickness = this.UseMaxIntervalThickness;
            output.AreaP01 = this.AreaP01;
            output.OilPropP01 = this.OilPropP01;
            output.OilPropP10 = this.OilPropP10;
            output.OilPropP50 = this.OilPropP50;
            output.OilPropP90 = this.OilPropP90;
            output.OilPropP99 = this.OilPropP99;
            output.OilPropMean = this.OilPropMean;
            output.OilPropP10P90Ratio = this.OilPropP10P90Ratio;
            // The zone limit is copied last, after the arrays were sized, so the copy's array
            // lengths come from MaxPayZones or the source length rather than from this value.
            output.NumberOfPayZonesLarge = this.NumberOfPayZonesLarge;
            return output;
        }

        /// <summary>
        /// Explicit interface implementation, so callers that hold an IRockVolumeModel get the same
        /// copy as the typed method.
        /// </summary>
        IRockVolumeModel IRockVolumeModel.Copy()
        {
            return Copy();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each read builds a new delegate that raises PropertyChanged with this model as the
        /// sender; the null-conditional call does nothing when there are no subscribers.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged { get { return args => PropertyChanged?.Invoke(this, args); } }

        /// <summary>
        /// Two models are equal when their OilProportion values are equal under double ==, whatever
        /// their other fields hold, and a null argument is unequal. Because NaN == NaN is false, a
        /// model whose proportion is NaN does not equal itself through this method.
        /// </summary>
        public bool Equals(AreaXNetPayModel other)
        {
            if (other is null)
            {
                return false;
            }

            return (other.OilProportion == this.OilProportion);
        }

        /// <summary>
        /// An object that is not a model becomes null through the as-cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as AreaXNetPayModel);
        }

        public override int GetHashCode()
        {
            // Mixes a fixed seed with the hash of OilProportion, the only field Equals compares,
            // so models that are equal get equal hashes.
            int hash = unchecked((int)2166136261);
            hash = (hash * 16777619) ^ OilProportion.GetHashCode();
            return hash;
        }

        /// <summary>
        /// If either side is null, Object.Equals returns true for two nulls and false for one;
        /// otherwise the comparison goes to Equals.
        /// </summary>
        public static bool operator ==(AreaXNetPayModel lhs, AreaXNetPayModel rhs)
        {
            if (lhs is null || rhs is null)
            {
                return Object.Equals(lhs, rhs);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(AreaXNetPayModel lhs, AreaXNetPayModel rhs)
        {
            return !(lhs == rhs);
        }
        #endregion


        /// <summary>
        /// The full calculation, honouring the sampled flags. The input arrays must already hold at
        /// least the zone count (ResetArrays sizes them); otherwise the guard below returns and
        /// every result from the previous run stays in place.
        /// </summary>
        public void Calculate()
        {
            // With several zones in use, a ProductiveAreaSampleArray shorter than the zone count
            // would be indexed past its end in the loops. For example, RemoveUnusedSamples may
            // have cut it to 2 before the count was raised to 4. In that case nothing is computed.
            if (UseNumOfPayZones && ProductiveAreaSampleArray.Length < NumberOfPayZonesSample)
            {
                return;
            }

            // Caps the zone count at the array limit; a request for 12 zones with a limit of 10
            // runs 10.
            if (NumberOfPayZonesSample > NumberOfPayZonesLarge)
            {
                NumberOfPayZonesSample = NumberOfPayZonesLarge;
            }
            // The order matters: SetResults needs the factors, CalculateArea reads the spread
            // inputs, CalculateNetPay reads ProductiveAreaArray, and truncation has to follow the
            // loops that index by zone.
            SetConversionFactors();
            SetArraysToDeterministic();
            CalculateArea();
            CalculateNetPay();
            RemoveUnusedSamples();
            SetResults();
        }

        /// <summary>
        /// Used as a base line LikelihoodOfSuccess Simulator to return proper results. 
        /// Bypasses the isSampled approach.
        /// </summary>
        public void CalculateAsDeteriministic()
        {
            // Unlike Calculate, this skips the zone-count checks and grows every array to
            // NumberOfPayZonesLarge. It then overwrites each input from element 0, so the sampled
            // flags are ignored and every zone repeats zone 0's inputs.
            SetConversionFactors();
            ResizeArraysToMaxAndForceDeterministic();
            CalculateArea();
            CalculateNetPay();
            RemoveUnusedSamples();
            SetResults();
        }

        /// <summary>
        /// Splits net and gross volume into oil and gas using OilProportionPercentSample, then
        /// converts units. For example, a net volume of 1000 with proportion 0.3 gives 300 oil and
        /// 700 gas, and a NaN proportion makes all four split volumes NaN.
        /// </summary>
        private void SetResults()
        {
            NetOilRockVolume = double.IsNaN(OilProportionPercentSample) ? double.NaN : NetRockVolume * OilProportionPercentSample;
            NetGasRockVolume = double.IsNaN(NetOilRockVolume) ? double.NaN : NetRockVolume - NetOilRockVolume;
            GrossOilRockVolume = double.IsNaN(OilProportionPercentSample) ? double.NaN : GrossRockVolume * OilProportionPercentSample;
            GrossGasRockVolume = double.IsNaN(GrossOilRockVolume) ? double.NaN : GrossRockVolume - GrossOilRockVolume;

            OilProportion = OilProportionPercentSample;
            // In single-zone mode the reported scalars come from zone 0: element 0 of the sample
            // arrays and ProductiveAreaArray[0]. In multi-zone mode they keep whatever the zone
            // loops last wrote.
            if (!UseNumOfPayZones)
            {
                GeometricCorrectionFactor = GeometricCorrectionFactorSample;
                NetToGrossRatio = NetToGrossSample;
                ProductiveArea = ProductiveAreaArray[0];
                ClosedArea = ClosedAreaSample;
            }

            NumOfPayZones = NumberOfPayZonesSample;

            // Conversion runs once, after the split, so oil and gas keep the same share of the
            // total; only the six volume results are scaled, not areas or thicknesses.
            ApplyConversionFactors();
        }

        /// <summary>
        /// Zeroes every aggregate, then walks the active zones and accumulates thickness and rock
        /// volume under NetPayMethod. Each branch scales a zone's thickness by thicknessDiff so the
        /// running total stays within MaximumIntervalThickness. The capped value is written back
        /// into the input array, so a later run on the same arrays starts from capped inputs.
        /// </summary>
        private void CalculateNetPay()
        {
            NetRockVolume = 0;
            GrossRockVolume = 0;
            NetPay = 0;
            GrossPayAggregate = 0;
            AvgGrossPayAggregate = 0;
            NetPayAggregate = 0;
            GrossIntervalAggregate = 0;
            AverageNetThicknessAggregate = 0;
            GrossReservoirAggregate = 0;
            HCColumnHeight = 0;
            OilWaterContact = 0;
            GasOilContact = 0;
            GasWaterContact = 0;
            MaxSpillPoint = 0;
            NetReservoirThickness = 0;
            NetToGrossRatioAverage = 0;
            HCColumnHeightAggregate = 0;
            // The contact arrays are recreated at the full limit on each run, so zones the AvD
            // branch does not reach read as zero.
            GasOilContactArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            GasWaterContactArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            OilWaterContactArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];

            if (!UseNumOfPayZones)
            {
                //Ignore user input if using single pay zone setup
                NumberOfPayZonesSample = 1;
            }

            double thicknessCheck = 0;
            double thicknessDiff = 0;
            double grossPayValue = 0;
            double netPayValue = 0;
            double aggregatePayCheck = 0;
            double rockVolume = 0;
            double aggregateInterval = 0;
            double avDDistance = 0;

            if (NetPayMethod == NetPayMethods.AvDBasedGCF)
            {
                avDDistance = (MaximumSpillPointSampleArray.Sum() - CrestalDepthSampleArray.Sum()) / NumberOfPayZonesSample;
            }
            if (!UseMaxIntervalThickness)
            {
                MaximumIntervalThickness = 1000000;
            }
            // The loop runs to NumberOfPayZonesSample, so each array it indexes needs at least
            // that many elements; Calculate's guard checks only ProductiveAreaSampleArray.
            for (var i = 0; i < NumberOfPayZonesSample; i++)
            {
                switch (NetPayMethod)
                {
                    case NetPayMethods.Direct:
                        // Direct caps cumulative net pay. With a cap of 100 and zone samples 60
                        // and 70, zone 0 passes whole, and zone 1 sees room of 40, so
                        // thicknessDiff is 40/70 and it contributes 40, for a total of 100. A zero
                        // sample never exceeds the non-negative room, so the division is never by
                        // zero.
                        thicknessCheck = Math.Max(MaximumIntervalThickness - aggregatePayCheck, 0);
                        if (NetPaySampleArray[i] > thicknessCheck)
                        {
                            thicknessDiff = thicknessCheck / NetPaySampleArray[i];
                        }
                        else
                        {
                            thicknessDiff = 1;
                        }
                        netPayValue = NetPaySampleArray[i] * thicknessDiff;
                        NetPayArray[i] = netPayValue;
                        NetPaySampleArray[i] = netPayValue;
                        NetPayAggregate += netPayValue;
                        aggregatePayCheck += netPayValue;
                        // Direct adds only to NetRockVolume; GrossRockVolume keeps the zero set
                        // above, so the gross, gross-oil and gross-gas results are zero for this
                        // method.
                        NetRockVolume += ProductiveAreaArray[i] * netPayValue;
                        break;

                    case NetPayMethods.GCF:

                        // GCF caps the summed average net thickness before the geometric factor is
                        // applied and stores the uncorrected capped value back; NetPayArray
                        // receives the corrected value. Like Direct, this branch leaves
                        // GrossRockVolume at zero.
                        thicknessCheck = Math.Max(MaximumIntervalThickness - AverageNetThicknessAggregate, 0);
                        if (AverageNetThicknessSampleArray[i] > thicknessCheck)
                        {
                            thicknessDiff = thicknessCheck / AverageNetThicknessSampleArray[i];
                        }
                        else
                        {
                            thicknessDiff = 1;
                        }
                        netPayValue = AverageNetThicknessSampleArray[i] * thicknessDiff;

                        AverageNetThicknessSampleArray[i] = netPayValue;
                        AverageNetThicknessAggregate += netPayValue;
                        NetPayArray[i] = netPayValue * GeometricCorrectionFactorSampleArray[i];
                        NetPayAggregate = NetPayAggregate + NetPayArray[i];
                        NetRockVolume = NetRockVolume + (ProductiveAreaArray[i] * NetPayArray[i]);

                        break;

                    case NetPayMethods.LegacyGCF:
                        // LegacyGCF caps cumulative gross interval. Net pay is gross times
                        // net-to-gross times factor times thicknessDiff; for example, gross 50,
                        // ratio 0.6, factor 0.8 and no capping give 24.
                        thicknessCheck = Math.Max(MaximumIntervalThickness - GrossIntervalAggregate, 0);
                        if (GrossIntervalSampleArray[i] > thicknessCheck)
                        {
                            thicknessDiff = thicknessCheck / GrossIntervalSampleArray[i];
                        }
                        else
                        {
                            thicknessDiff = 1;
                        }

                        // Leaves out the geometric factor, so with the same numbers it adds 30
                        // rather than 24.
                        NetReservoirThickness += GrossIntervalSampleArray[i] * NetToGrossSampleArray[i] * thicknessDiff;

                        netPayValue = GrossIntervalSampleArray[i] * NetToGrossSampleArray[i] * GeometricCorrectionFactorSampleArray[i] * thicknessDiff;
                        grossPayValue = GrossIntervalSampleArray[i] * thicknessDiff;

                        GrossIntervalSampleArray[i] = grossPayValue;
                        GrossIntervalAggregate += grossPayValue;
                        NetPayArray[i] = netPayValue;
                        NetPay = netPayValue;
                        NetPayAggregate += NetPayArray[i];
                        GrossPayArray[i] = grossPayValue;
                        AvgGrossPayArray[i] = grossPayValue * GeometricCorrectionFactorSampleArray[i];
                        GrossPayAggregate += grossPayValue;
                        AvgGrossPayAggregate += (grossPayValue * GeometricCorrectionFactorSampleArray[i]);
                        NetToGrossRatioArray[i] = NetToGrossSampleArray[i];
                        double NTG_Total = 0;
                        for (var ii = 0; ii <= i; ii++)
                        {
                            NTG_Total += NetToGrossRatioArray[ii];
                        }
                        // With ratios 0.5 and 0.7 over 2 zones this reads 0.25 after zone 0 and
                        // 0.6 after zone 1.
                        NetToGrossRatioAverage = NTG_Total / NumberOfPayZonesSample;
                        // Uses the capped gross interval stored back above. With an area of 100
                        // and the earlier numbers, the gross rock volume is 100 × 50 × 0.8 = 4000
                        // and the net rock volume is 0.6 × 4000 = 2400, before unit conversion.
                        rockVolume = ProductiveAreaArray[i] * GrossIntervalSampleArray[i] * GeometricCorrectionFactorSampleArray[i];
                        GrossRockVolume += rockVolume;
                        NetRockVolume = NetRockVolume + (NetToGrossSampleArray[i] * rockVolume);
                        // Ends as the last zone's ratio.
                        NetToGrossRatio = NetToGrossSampleArray[i];
                        break;

                    case NetPayMethods.AvDBasedGCF:
                        // AvDBasedGCF computes column height from area and the crest-to-spill gap,
                        // then the geometric factor from the pay-to-column ratio, in place of a
                        // sampled factor. The minimum gap is 1 in feet and 0.25 in metres.
                        double minHeight = 1;
                        if (GlobalOptions.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Metres) minHeight = 0.25;

                        // A gap below the minimum pushes the spill depth deeper by the minimum and
                        // writes it back. In feet, a crest of 2000 and spill of 2000.5 give a gap
                        // of 0.5, so the spill becomes 2001.5 and the gap 1.5.
                        if(MaximumSpillPointSampleArray[i] - CrestalDepthSampleArray[i] < minHeight)
                        {
                            MaximumSpillPointSampleArray[i] = MaximumSpillPointSampleArray[i] + minHeight;
                        }
                        thicknessCheck = Math.Max(MaximumIntervalThickness - GrossIntervalAggregate, 0);
                        if (GrossIntervalSampleArray[i] > thicknessCheck)
                        {
                            thicknessDiff = thicknessCheck / GrossIntervalSampleArray[i];
                        }
                        else
                        {
                            thicknessDiff = 1;
                        }
                        var grossIntervalTest = GrossIntervalSampleArray[i] * thicknessDiff;
                        GrossIntervalSampleArray[i] = grossIntervalTest;
                        GrossIntervalAggregate += grossIntervalTest;
                        GrossReservoirArray[i] = grossIntervalTest;
                        GrossReservoirAggregate += grossIntervalTest;

                        double productiveAreaTest = ProductiveAreaArray[i];
                        // Uses this zone's productive area, but the same AreaP01 for every zone.
                        double columnHeight = GetColumnHeight(productiveAreaTest,this.AreaP01, CrestalDepthSampleArray[i], MaximumSpillPointSampleArray[i], TrapStyle);
                        // Pay is limited to the column: gross 80 with a column of 100 gives 80,
                        // and gross 120 gives 100. For non-negative inputs this keeps the ratio
                        // passed to GetAvDGFCSample between 0 and 1.
                        double calculatedPayThickness = Math.Min(GrossIntervalSampleArray[i], columnHeight);
                        NetReservoirThickness += calculatedPayThickness * NetToGrossSampleArray[i];
                        // Overwrites the zone's factor sample, so any entered or sampled factor is
                        // replaced for this method, and later reads, including
                        // GeometricCorrectionFactorSample, see the computed value.
                        GeometricCorrectionFactorSampleArray[i] = GetAvDGFCSample(calculatedPayThickness, columnHeight, TrapStyle);
                        NetPayArray[i] = calculatedPayThickness * NetToGrossSampleArray[i] * GeometricCorrectionFactorSampleArray[i];
                        NetPayAggregate += NetPayArray[i];
                        NetPay = NetPayArray[i];
                        GrossPayArray[i] = calculatedPayThickness;
                        AvgGrossPayArray[i] = calculatedPayThickness * GeometricCorrectionFactorSampleArray[i];
                        GrossPayAggregate += calculatedPayThickness;
                        AvgGrossPayAggregate += (calculatedPayThickness * GeometricCorrectionFactorSampleArray[i]);
                        _HCColumnHeightArray[i] = columnHeight;
                        HCColumnHeightAggregate += columnHeight;
                        HCColumnHeight = columnHeight;
                        NetToGrossRatioArray[i] = NetToGrossSampleArray[i];
                        double NTGtotal = 0;
                        for (var ii = 0; ii <= i; ii++)
                        {
                            NTGtotal += NetToGrossRatioArray[ii];
                        }
                        NetToGrossRatioAverage = NTGtotal / NumberOfPayZonesSample;
                        rockVolume = ProductiveAreaArray[i] * calculatedPayThickness * GeometricCorrectionFactorSampleArray[i];
                        GrossRockVolume += rockVolume;
                        OilWaterContactArray[i] = 0;
                        GasWaterContactArray[i] = 0;
                        GasOilContactArray[i] = 0;
                        // Oil only (1) places the oil-water contact at crest plus column; gas only
                        // (0) places the gas-water contact there; a mix also places the gas-oil
                        // contact at crest plus column times the proportion. For example, crest
                        // 2000, column 150 and proportion 0.4 give an oil-water contact of -2150
                        // and a gas-oil contact of -2060.
                        if (OilProportionPercentSample == 1)
                        {
                            OilWaterContactArray[i] = (CrestalDepthSampleArray[i] + HCColumnHeight) * -1;
                            OilWaterContact = OilWaterContactArray[i];
                        }
                        else if (OilProportionPercentSample == 0)
                        {
                            GasWaterContactArray[i] = (CrestalDepthSampleArray[i] + HCColumnHeight) * -1;
                            GasWaterContact = GasWaterContactArray[i];
                        }
                        else
                        {
                            OilWaterContactArray[i] = (CrestalDepthSampleArray[i] + HCColumnHeight) * -1;
                            GasOilContactArray[i] = (CrestalDepthSampleArray[i] + HCColumnHeight * OilProportionPercentSample) * -1;
                            OilWaterContact = OilWaterContactArray[i];
                            GasOilContact = GasOilContactArray[i];
                        }
                        // These scalars read element 0, not zone i, so after the loop they reflect
                        // zone 0, including its possibly deepened spill depth.
                        NetToGrossRatio = NetToGrossSample;
                        OilProportion = OilProportionPercentSample;
                        GeometricCorrectionFactor = GeometricCorrectionFactorSample;
                        CrestalDepth = CrestalDepthSample;
                        MaxSpillPoint = MaximumSpillPointSample;
                        NetRockVolume += NetToGrossSampleArray[i] * rockVolume;
                        break;
                }

                // Runs after every branch, so NetPay always ends as zone 0's net pay, replacing
                // what the LegacyGCF and AvD branches assigned.
                NetPay = NetPayArray[0];
            }
        }

        /// <summary>
        /// Fills ProductiveAreaArray for each active zone using the chosen AreaMethod, then
        /// averages only those active entries.
        /// </summary>
        private void CalculateArea()
        {
            if (!UseNumOfPayZones)
            {
                NumberOfPayZonesSample = 1;
            }
            for (var i = 0; i < NumberOfPayZonesSample; i++)
            {
                if (AreaMethod == AreaMethods.Direct)
                {
                    ProductiveAreaArray[i] = ProductiveAreaSampleArray[i];
                    if(ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                    {
                        // With a complex trap the area comes from ProductiveAreaSample, element 0,
                        // so every zone gets the same transformed area rather than its own sample.
                        ProductiveAreaArray[i] = ComplexTrap.GetComplexTrap(ProductiveAreaSample);
                    }
                }
                if (AreaMethod == AreaMethods.Calculated)
                {
                    // Closed area and percent fill are both read from element 0, so every zone
                    // gets the same product; a closed area of 400 and fill of 0.25 give 100 for
                    // each zone. The ClosedArea and PercentFill scalars are set along the way.
                    ClosedArea = ClosedAreaSample;
                    if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                    {
                        ClosedArea = ComplexTrap.GetComplexTrap(ClosedAreaSample);
                    }
                    ProductiveAreaArray[i] = ClosedArea * PercentFillSample;
                    PercentFill = PercentFillSample;
                }
            }
            // The average runs over the active zones only, not over any elements past the active
            // zone count.
            ProductiveAreaAverage = ProductiveAreaArray.Take(ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue)).Average();
        }
        /// <summary>
        /// Calculates the hydrocarbon column height for the given trap style.
        /// </summary>
        private double GetColumnHeight(double area,double areaP01, double crestalDepth, double maxSpillPoint, TrapStyle trapType)
        {
            // The proportion is capped at 1, so for a non-negative area and a positive AreaP01
            // each curve is evaluated only between 0 and 1.
            var aerialProportion = area / areaP01;
            if(aerialProportion > 1) { aerialProportion = 1; }
            // Taking the absolute value makes the order of the two depths irrelevant: a crest of
            // 2000 with a spill of 2400, or the reverse, gives 400.
            var crestalSpillDistance = Math.Abs(crestalDepth - maxSpillPoint);
            double aerialPropPercOfMax = 0; //0 to 1

            // Each style maps the areal proportion to a fraction of the crest-to-spill gap through
            // its own curve; a style not listed leaves the fraction at 0, which returns a zero
            // column.
            switch (trapType)
            {
                case TrapStyle.SteepeningUpward:
                    aerialPropPercOfMax = -23.937 * Math.Pow(aerialProportion, 6) + 78.203 * Math.Pow(aerialProportion, 5) - 99.48 * Math.Pow(aerialProportion, 4) + 62.479 * Math.Pow(aerialProportion, 3) - 20.658 * Math.Pow(aerialProportion, 2) + 4.3418 * aerialProportion + 0.0436;
                    break;
                case TrapStyle.FaultBlock:
                    aerialPropPercOfMax = -1.3579 * Math.Pow(aerialProportion, 6) + 4.86 * Math.Pow(aerialProportion, 5) - 7.1251 * Math.Pow(aerialProportion, 4) + 5.7098 * Math.Pow(aerialProportion, 3) - 3.0507 * Math.Pow(aerialProportion, 2) + 1.9635 * aerialProportion;
                    break;
                case TrapStyle.Anticline:
                    // Linear: an area of 50 against an AreaP01 of 200 gives 0.25, and with a gap
                    // of 400 a column of 100.
                    aerialPropPercOfMax = aerialProportion * 1;
                    break;
                case TrapStyle.HorstBlock:
                    aerialPropPercOfMax = -0.4934 * Math.Pow(aerialProportion, 3) + 1.2146 * Math.Pow(aerialProportion, 2) + 0.2729 * aerialProportion;
                    break;
                case TrapStyle.TruncatedHorstBlock:
                    // Squares the proportion, so the same inputs give 0.0625 and a column of 25.
                    aerialPropPercOfMax = Math.Pow(aerialProportion, 2) * 1;
                    break;
            }

            var columnHeight = crestalSpillDistance * aerialPropPercOfMax;
            return columnHeight;
        }

        /// <returns>GeomtricCorrectionFactor for single sample</returns>
        private double GetAvDGFCSample(double calculatedPayThickness,double calculatedHcColumnHeight, TrapStyle trapType)
        {
            // This ratio is pay thickness over column height. A zero column height means there is
            // no pay, so the ratio is taken as zero.
            double netToGrossBasedOnThickness = calculatedHcColumnHeight == 0 ? 0 : calculatedPayThickness / calculatedHcColumnHeight;
            // Every listed style uses a cubic in the ratio with constant term 1, so a ratio of 0
            // gives a factor of 1. For Anticline at ratio 0.5: 0.000005 − 0.0000175 − 0.25 + 1 ≈
            // 0.75. A style not listed returns 0, which zeroes that zone's net pay and rock
            // volume.
            double geomtricCorrectionFactorSample = 0;
            switch (trapType)
            {
                case TrapStyle.SteepeningUpward:
                    geomtricCorrectionFactorSample = 0.0062 * Math.Pow(netToGrossBasedOnThickness,3) + 0.3533 * Math.Pow(netToGrossBasedOnThickness,2)-1.0139* netToGrossBasedOnThickness + 1;
                    break;
                case TrapStyle.FaultBlock:
                    geomtricCorrectionFactorSample =0.0986 * Math.Pow(netToGrossBasedOnThickness,3)+0.0603*Math.Pow(netToGrossBasedOnThickness,2)-0.7183* netToGrossBasedOnThickness+1;
                    break;
                case TrapStyle.Anticline:
                    geomtricCorrectionFactorSample = 0.00004 * Math.Pow(netToGrossBasedOnThickness,3)-0.00007 * Math.Pow(netToGrossBasedOnThickness,2)-0.5 * netToGrossBasedOnThickness + 1;
                    break;
                case TrapStyle.HorstBlock:
                    geomtricCorrectionFactorSample = -0.0598 * Math.Pow(netToGrossBasedOnThickness,3) + 0.0352 * Math.Pow(netToGrossBasedOnThickness,2) - 0.3892 * netToGrossBasedOnThickness + 1;
                    break;
                case TrapStyle.TruncatedHorstBlock:
                    geomtricCorrectionFactorSample = -0.1197 * Math.Pow(netToGrossBasedOnThickness, 3) + 0.0704 * Math.Pow(netToGrossBasedOnThickness,2) -0.2785 * netToGrossBasedOnThickness + 1;
                    break;
            }
            return geomtricCorrectionFactorSample;
        }

        #region Conversion Factors
        /// <summary>
        /// Chooses factors that bring area to acres, thickness to feet and volume to acre-feet. A
        /// unit that matches none of the checks leaves the factor from the previous run, or 0 on a
        /// new model.
        /// </summary>
        private void SetConversionFactors()
        {
            if (this.GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.Acres)
                areaConversionFactor = 1;
            if (this.GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.SquareKm)   //convert to acres
                areaConversionFactor = 247.1054;
            if (this.GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.Hectares)   //convert to acres
                areaConversionFactor = 2.471054;

            if (this.GlobalOptions.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Feet)
                depthConversionFactor = 1;
            if (this.GlobalOptions.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Metres)   //convert to feet
                depthConversionFactor = 3.2808399;

            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet)
                volumeConversionFactor = 1;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet)   //convert to acre-feet
                volumeConversionFactor = 1000;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres)   //convert to acre-feet
                volumeConversionFactor = 0.81071;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres)   //convert to acre-feet
                volumeConversionFactor = 810.71;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres)   //convert to acre-feet
                volumeConversionFactor = 810710;
        }
        /// <summary>
        /// Set by SetConversionFactors, which every calculation path calls before
        /// ApplyConversionFactors reads these fields.
        /// </summary>
        private double volumeConversionFactor;
        private double areaConversionFactor;
        private double depthConversionFactor;

        /// <summary>
        /// Raw volumes are area times thickness in the entered units, and the multiplier rescales
        /// them into the chosen volume unit. With square kilometres, metres and millions of cubic
        /// metres it is 3.2808399 × 247.1054 / 810.71 ≈ 1.0000, so 1 km² × 1 m is reported as about
        /// 1.
        /// </summary>
        private void ApplyConversionFactors()
        {
            // Each call multiplies again, so this must run exactly once per calculation;
            // SetResults is its only caller here.
            NetRockVolume = NetRockVolume * (depthConversionFactor * areaConversionFactor / volumeConversionFactor);
            NetOilRockVolume = NetOilRockVolume * (depthConversionFactor * areaConversionFactor / volumeConversionFactor);
            NetGasRockVolume = NetGasRockVolume * (depthConversionFactor * areaConversionFactor / volumeConversionFactor);
            GrossRockVolume = GrossRockVolume * (depthConversionFactor * areaConversionFactor / volumeConversionFactor);
            GrossOilRockVolume = GrossOilRockVolume * (depthConversionFactor * areaConversionFactor / volumeConversionFactor);
            GrossGasRockVolume = GrossGasRockVolume * (depthConversionFactor * areaConversionFactor / volumeConversionFactor);
        }
        #endregion

        #region GCF Methods
        /// <summary>
        /// For each input whose flag is false, copies element 0 into every other slot so one
        /// entered value applies to all zones; sampled arrays keep their drawn values. Calculate
        /// runs this before CalculateArea reads the arrays.
        /// </summary>
        private void SetArraysToDeterministic()
        {
            if(!isNetPaySampled)
            {
                FillWithFirstElement(_NetPaySampleArray);
            }
            if(!isGeometricCorrectionFactorSampled)
            {
                FillWithFirstElement(_GeometricCorrectionFactorSampleArray);
            }
            if (!isNetToGrossSampled)
            {
                FillWithFirstElement(_NetToGrossSampleArray);
            }
            if (!isGrossIntervalSampled)
            {
                FillWithFirstElement(_GrossIntervalSampleArray);
            }
            if (!isClosedAreaSampled)
            {
                FillWithFirstElement(_ClosedAreaSampleArray);
            }
            if (!isProductiveAreaSampled)
            {
                FillWithFirstElement(_ProductiveAreaSampleArray);
            }
            if (!isPercentFillSampled)
            {
                FillWithFirstElement(_PercentFillSampleArray);
            }
            if (!isAverageNetThicknessSampled)
            {
                FillWithFirstElement(_AverageNetThicknessSampleArray);
            }
            if (!isCrestalDepthSampled)
            {
                FillWithFirstElement(_CrestalDepthSampleArray);
            }
            if(!isMaxSpillPointSampled)
            {
                FillWithFirstElement(_MaximumSpillPointSampleArray);
            }
        }

        /// <summary>
        /// Array.Resize keeps the existing prefix and zero-fills new slots. The derived arrays grow
        /// as well, so the zone loops can index up to NumberOfPayZonesLarge.
        /// </summary>
        public void ResizeArraysToMaxAndForceDeterministic()
        {
            Array.Resize(ref _GeometricCorrectionFactorSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _NetToGrossSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _GrossIntervalSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _NetPaySampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _ClosedAreaSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _ProductiveAreaSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _PercentFillSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _AverageNetThicknessSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _CrestalDepthSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _MaximumSpillPointSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref ProductiveAreaArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _HCColumnHeightArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _NetPayArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _GrossPayArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _AvgGrossPayArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _GrossReservoirArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _NetToGrossRatioArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _GasOilContactArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _GasWaterContactArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            Array.Resize(ref _OilWaterContactArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            // Spreads element 0 regardless of the sampled flags, unlike SetArraysToDeterministic.
            FillWithFirstElement(_NetPaySampleArray);
            FillWithFirstElement(_GeometricCorrectionFactorSampleArray);
            FillWithFirstElement(_NetToGrossSampleArray);
            FillWithFirstElement(_GrossIntervalSampleArray);
            FillWithFirstElement(_ClosedAreaSampleArray);
            FillWithFirstElement(_ProductiveAreaSampleArray);
            FillWithFirstElement(_PercentFillSampleArray);
            FillWithFirstElement(_AverageNetThicknessSampleArray);
            FillWithFirstElement(_CrestalDepthSampleArray);
            FillWithFirstElement(_MaximumSpillPointSampleArray);
        }

        /// <summary>
        /// Resets the arrays for simulations integrity.
        /// </summary>
        public void ResetArrays()
        {
            // Sampled inputs get fresh zero arrays at the zone limit, ready for new draws;
            // unsampled inputs are resized in place so their entered values survive.
            if (isGeometricCorrectionFactorSampled)
            {
                _GeometricCorrectionFactorSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _GeometricCorrectionFactorSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isNetToGrossSampled)
            {
                _NetToGrossSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _NetToGrossSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isGrossIntervalSampled)
            {
                _GrossIntervalSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _GrossIntervalSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isNetPaySampled)
            {
                _NetPaySampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _NetPaySampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isClosedAreaSampled)
            {
                _ClosedAreaSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _ClosedAreaSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isProductiveAreaSampled)
            {
                _ProductiveAreaSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _ProductiveAreaSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isPercentFillSampled)
            {
                _PercentFillSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _PercentFillSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isAverageNetThicknessSampled)
            {
                _AverageNetThicknessSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _AverageNetThicknessSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isCrestalDepthSampled)
            {
                _CrestalDepthSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _CrestalDepthSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            if (isMaxSpillPointSampled)
            {
                _MaximumSpillPointSampleArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            }
            else
            {
                Array.Resize(ref _MaximumSpillPointSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue));
            }

            // Derived per-zone arrays are recreated on every reset, so no values from an earlier
            // run remain.
            ProductiveAreaArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            _HCColumnHeightArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            NetPayArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            GrossPayArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            AvgGrossPayArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            GrossReservoirArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            NetToGrossRatioArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            GasOilContactArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            GasWaterContactArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];
            OilWaterContactArray = new double[ZenmeTixConvert.ToInt(NumberOfPayZonesLarge, int.MinValue)];

            // Spreads element 0 into the unsampled arrays, which may have just grown with
            // zero-filled slots.
            SetArraysToDeterministic();
        }

        /// <summary>
        /// Shrinks every per-zone array except NetPayArray to the active zone count, for example
        /// from 10 to 3, dropping the values beyond it. A later Calculate with more zones needs
        /// ResetArrays first, or its guard may return early.
        /// </summary>
        private void RemoveUnusedSamples()
        {
            Array.Resize(ref _GeometricCorrectionFactorSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _NetToGrossSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _GrossIntervalSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _NetPaySampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _ClosedAreaSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _ProductiveAreaSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _PercentFillSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _AverageNetThicknessSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _CrestalDepthSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _MaximumSpillPointSampleArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref ProductiveAreaArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _GrossPayArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _AvgGrossPayArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _GrossReservoirArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _HCColumnHeightArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _NetToGrossRatioArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _GasOilContactArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _GasWaterContactArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
            Array.Resize(ref _OilWaterContactArray, ZenmeTixConvert.ToInt(NumberOfPayZonesSample, int.MinValue));
        }

        /// <summary>
        /// Sets a sampled array to deterministic using the first element of the array as input.
        /// </summary>
        /// <param name="array"></param>
        private void FillWithFirstElement(double[] array)
        {
            // Starts at 1 because element 0 is the source; arrays of length 0 or 1 are left
            // unchanged.
            for (var i = 1; i < array.Length; i++)
            {
                array[i] = array[0];
            }
        }
        #endregion
        /// <summary>
        /// Zone limit, stored as a double and converted with ZenmeTixConvert.ToInt wherever arrays
        /// are sized; the default of 10 matches the initial array lengths. As a public field it
        /// raises no notification and resizes nothing until ResetArrays or
        /// ResizeArraysToMaxAndForceDeterministic runs.
        /// </summary>
        public double NumberOfPayZonesLarge = 10;

    }
}
