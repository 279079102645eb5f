/*
 * Computes rock volumes, contacts, column height, productive area and derived ratios for one set
 * of samples. The input is an area-versus-depth table, a paired top-and-base table, or a
 * GRV-versus-depth table. Calculate checks the samples through CanCalculate, which zeroes the
 * results on failure, runs the method that MainMethod selects, and then rescales the volumes with
 * ApplyConversionFactors. Each method copies its observable input rows into working lists, sorts
 * them, extrapolates a crest and negates the depths, then hands off to the result writer that
 * Options.WaterContactSample picks. The writers and integration helpers share the working lists
 * and the private fields minDepth, maxDepth and stepThickness, which only a method call sets.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Legacy;
using MathNet.Numerics.LinearAlgebra.Double;

using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    /// <summary>
    /// A rock volume calculation using the area vs. depth method.
    /// </summary>
    public class AreaVsDepthRockVolumeModel : 
        IRockVolumeModel, INotifyPropertyChanged, 
        IEquatable<AreaVsDepthRockVolumeModel>
    {        //------------*  PROPERTIES  *------------

        #region Results

        /// <summary>
        /// Results are not serialized. Calculate recomputes them from the serialized samples and
        /// tables, and ClearResults sets them back to zero. For the area-depth methods, a result
        /// writer first fills each volume in raw table units, and ApplyConversionFactors then
        /// rescales it in place.
        /// </summary>
        [JsonIgnore]
        public double NetRockVolume
        {
            get { return _NetRockVolume; }
            set 
            { 
                // Every property setter in this class goes through MutateAndNotify with
                // RaisePropertyChanged. Code that assigns a backing field directly, as several
                // result writers do, does not take that path and raises no notification for the
                // change.
                this.MutateAndNotify(ref _NetRockVolume, value, RaisePropertyChanged); 
            }
        }
        private double _NetRockVolume = 0d;

        /// <summary>
        /// Net oil and net gas add up to NetRockVolume in every result writer. Each writer either
        /// forms gas as the remainder or builds the total as the sum of the two parts, and the unit
        /// conversion scales all three by the same factor.
        /// </summary>
        [JsonIgnore]
        public double NetOilRockVolume
        {
            get { return _NetOilRockVolume; }
            set 
            { 
                this.MutateAndNotify(ref _NetOilRockVolume, value, RaisePropertyChanged); 
            }
        }
        private double _NetOilRockVolume = 0d;

        [JsonIgnore]
        public double NetGasRockVolume
        {
            get { return _NetGasRockVolume; }
            set 
            { 
                this.MutateAndNotify(ref _NetGasRockVolume, value, RaisePropertyChanged); 
            }
        }
        private double _NetGasRockVolume = 0d;

        /// <summary>
        /// Gross volumes are the rock volume between the crest and the lowest contact, before the
        /// net-to-gross sample is applied. In each result writer, GrossOilRockVolume plus
        /// GrossGasRockVolume equals GrossRockVolume.
        /// </summary>
        [JsonIgnore]
        public double GrossRockVolume
        {
            get { return _GrossRockVolume; }
            set
            {
                this.MutateAndNotify(ref _GrossRockVolume, value, RaisePropertyChanged);
            }
        }
        private double _GrossRockVolume = 0d;

        [JsonIgnore]
        public double GrossOilRockVolume
        {
            get { return _GrossOilRockVolume; }
            set
            {
                this.MutateAndNotify(ref _GrossOilRockVolume, value, RaisePropertyChanged);
            }
        }
        private double _GrossOilRockVolume = 0d;

        [JsonIgnore]
        public double GrossGasRockVolume
        {
            get { return _GrossGasRockVolume; }
            set
            {
                this.MutateAndNotify(ref _GrossGasRockVolume, value, RaisePropertyChanged);
            }
        }
        private double _GrossGasRockVolume = 0d;

        /// <summary>
        /// HCColumnHeight is a positive height in depth units, from the crest down to the lowest
        /// contact. The area-depth writers mostly compute it as minDepth minus the negative contact
        /// depth.
        /// </summary>
        [JsonIgnore]
        public double HCColumnHeight
        {
            get { return _HCColumnHeight; }
            set 
            { 
                this.MutateAndNotify(ref _HCColumnHeight, value, RaisePropertyChanged);
            }
        }
        private double _HCColumnHeight = 0d;

        /// <summary>
        /// ProductiveArea is the top-surface area interpolated at the lowest contact depth. The GRV
        /// writers that set it write 0, because a GRV table carries no areas.
        /// </summary>
        [JsonIgnore]
        public double ProductiveArea
        {
            get { return _ProductiveArea; }
            set 
            { 
                this.MutateAndNotify(ref _ProductiveArea, value, RaisePropertyChanged); 
            }
        }
        private double _ProductiveArea = 0d;

        /// <summary>
        /// Most writers write contact depths in the negative working notation, for example -1050.
        /// SetResultsContactsColumnHeightPercent and its GRV counterpart write positive depths
        /// built from ExtrapolatedTopDepth instead. Each writer first resets the contacts to 0 and
        /// then fills in only the ones that apply.
        /// </summary>
        [JsonIgnore]
        public double GasOilContact
        {
            get { return _GasOilContact; }
            set 
            { 
                this.MutateAndNotify(ref _GasOilContact, value, RaisePropertyChanged); 
            }
        }
        private double _GasOilContact = 0d;

        [JsonIgnore]
        public double GasWaterContact
        {
            get { return _GasWaterContact; }
            set 
            { 
                this.MutateAndNotify(ref _GasWaterContact, value, RaisePropertyChanged); 
            }
        }
        private double _GasWaterContact = 0d;

        [JsonIgnore]
        public double OilWaterContact
        {
            get { return _OilWaterContact; }
            set 
            { 
                this.MutateAndNotify(ref _OilWaterContact, value, RaisePropertyChanged); 
            }
        }
        private double _OilWaterContact = 0d;

        /// <summary>
        /// GeometricCorrectionFactor is GrossRockVolume divided by ProductiveArea times the smaller
        /// of HCColumnHeight and GrossIntervalSample, capped at 0.999. Most GRV writers set it to
        /// 0.
        /// </summary>
        [JsonIgnore]
        public double GeometricCorrectionFactor
        {
            get { return _GeometricCorrectionFactor; }
            set { this.MutateAndNotify(ref _GeometricCorrectionFactor, value, RaisePropertyChanged); }
        }
        private double _GeometricCorrectionFactor = 0d;

        /// <summary>
        /// NetReservoir is GrossIntervalSample times the net-to-gross sample. NetPay is
        /// NetRockVolume divided by ProductiveArea, taken before the volume conversion runs.
        /// </summary>
        [JsonIgnore]
        public double NetReservoir
        {
            get { return _NetReservoir; }
            set { this.MutateAndNotify(ref _NetReservoir, value, RaisePropertyChanged); }
        }
        private double _NetReservoir = 0d;

        [JsonIgnore]
        public double NetPay
        {
            get { return _NetPay; }
            set { this.MutateAndNotify(ref _NetPay, value, RaisePropertyChanged); }
        }
        private double _NetPay = 0d;

        /// <summary>
        /// GrossPay is the smaller of GrossIntervalSample and HCColumnHeight. AvgGrossPay is
        /// GrossPay multiplied by GeometricCorrectionFactor.
        /// </summary>
        [JsonIgnore]
        public double GrossPay
        {
            get { return _GrossPay; }
            set { this.MutateAndNotify(ref _GrossPay, value, RaisePropertyChanged); }
        }
        private double _GrossPay = 0d;

        [JsonIgnore]
        public double AvgGrossPay
        {
            get { return _AvgGrossPay; }
            set { this.MutateAndNotify(ref _AvgGrossPay, value, RaisePropertyChanged); }
        }
        private double _AvgGrossPay = 0d;

        /// <summary>
        /// PercentFill is the column height as a fraction of the full crest-to-spill height,
        /// minDepth - maxDepth. For example, a 150-unit column in a 250-unit trap gives 150 / 250 =
        /// 0.6.
        /// </summary>
        [JsonIgnore]
        public double PercentFill
        {
            get { return _PercentFill; }
            set { this.MutateAndNotify(ref _PercentFill, value, RaisePropertyChanged); }
        }
        private double _PercentFill = 0d;

        /// <summary>
        /// OilProportion is the oil share of the gross volume. Most writers copy
        /// OilProportionPercentSample into it, while the contact-driven writers derive it from
        /// GrossOilRockVolume / GrossRockVolume.
        /// </summary>
        [JsonIgnore]
        public double OilProportion
        {
            get { return _OilProportion; }
            set { this.MutateAndNotify(ref _OilProportion, value, RaisePropertyChanged); }
        }
        private double _OilProportion = 0d;

        [JsonIgnore]
        public double NetToGrossRatio
        {
            get { return _NetToGrossRatio; }
            set { this.MutateAndNotify(ref _NetToGrossRatio, value, RaisePropertyChanged); }
        }
        private double _NetToGrossRatio = 0d;

        #endregion
        #region INPUT : Outputs

        /// <summary>
        /// Sample inputs hold one draw each and are serialized. Result writers read them and in
        /// places clamp or replace them, so after Calculate a sample can differ from the value that
        /// was assigned.
        /// </summary>
        public double NetToGrossSample
        {
            set { this.MutateAndNotify(ref _NetToGrossSample, value, RaisePropertyChanged); }
            get { return _NetToGrossSample; }
        }
        private double _NetToGrossSample = 0;

        /// <summary>
        /// OilProportionPercentSample is used as a fraction, not as a percentage. The writers
        /// multiply volumes by it directly and compare it against 0 and 1.
        /// </summary>
        public double OilProportionPercentSample
        {
            set { this.MutateAndNotify(ref _OilProportionPercentSample, value, RaisePropertyChanged); }
            get { return _OilProportionPercentSample; }
        }
        private double _OilProportionPercentSample = 0;

        /// <summary>
        /// GrossIntervalSample is the reservoir thickness used to shift the top surface down into a
        /// base in the top method. In the top-and-base method, the area-depth writers overwrite it
        /// with the average top-to-base gap from GetGrossInterval.
        /// </summary>
        public double GrossIntervalSample
        {
            set { this.MutateAndNotify(ref _GrossIntervalSample, value, RaisePropertyChanged); }
            get { return _GrossIntervalSample; }
        }
        private double _GrossIntervalSample = 0;

        /// <summary>
        /// ProductiveAreaSample drives the ProdArea option. SetResultsSampleProdArea keeps it below
        /// the spill-point area, and may enlarge it so that the matching depth lies more than one
        /// integration step below the crest.
        /// </summary>
        public double ProductiveAreaSample
        {
            set { this.MutateAndNotify(ref _ProductiveAreaSample, value, RaisePropertyChanged); }
            get { return _ProductiveAreaSample; }
        }
        private double _ProductiveAreaSample = 0;

        /// <summary>
        /// ColumnHeightSample is a positive height below the crest. In the area-depth method it is
        /// bounded by the spill-point column height, and in the GRV method by the trap height
        /// minDepth - maxDepth.
        /// </summary>
        public double ColumnHeightSample
        {
            set { this.MutateAndNotify(ref _ColumnHeightSample, value, RaisePropertyChanged); }
            get { return _ColumnHeightSample; }
        }
        private double _ColumnHeightSample = 0;

        /// <summary>
        /// ColumnHeightPercentSample is a fraction of the column height. The
        /// contacts-with-column-height option uses it to split the column between the gross volume
        /// and the gross gas volume, and to place the reported gas-oil contact.
        /// </summary>
        public double ColumnHeightPercentSample
        {
            set { this.MutateAndNotify(ref _ColumnHeightPercentSample, value, RaisePropertyChanged); }
            get { return _ColumnHeightPercentSample; }
        }
        private double _ColumnHeightPercentSample = 0;

        /// <summary>
        /// Contact samples may arrive negative. The two Contacts writers take their absolute values
        /// and then clamp each one between ExtrapolatedTopDepth and MaxSpillPointDepth.
        /// </summary>
        public double GasWaterContactSample
        {
            set { this.MutateAndNotify(ref _GasWaterContactSample, value, RaisePropertyChanged); }
            get { return _GasWaterContactSample; }
        }
        private double _GasWaterContactSample = 0;

        public double GasOilContactSample
        {
            set { this.MutateAndNotify(ref _GasOilContactSample, value, RaisePropertyChanged); }
            get { return _GasOilContactSample; }
        }
        private double _GasOilContactSample = 0;

        public double OilWaterContactSample
        {
            set { this.MutateAndNotify(ref _OilWaterContactSample, value, RaisePropertyChanged); }
            get { return _OilWaterContactSample; }
        }
        private double _OilWaterContactSample = 0;

        /// <summary>
        /// PercentFillSample is a fraction of the crest-to-spill height. For example, 0.4 over a
        /// 250-unit trap places the lowest contact 100 units below the crest.
        /// </summary>
        public double PercentFillSample
        {
            set { this.MutateAndNotify(ref _PercentFillSample, value, RaisePropertyChanged); }
            get { return _PercentFillSample; }
        }
        private double _PercentFillSample = 0;

        /// <summary>
        /// GrossRockVolumeSample is read by the GRV option. It is written by the column-height and
        /// percent-fill GRV writers, which interpolate it from the GRV table.
        /// </summary>
        public double GrossRockVolumeSample
        {
            set { this.MutateAndNotify(ref _GrossRockVolumeSample, value, RaisePropertyChanged); }
            get { return _GrossRockVolumeSample; }
        }
        private double _GrossRockVolumeSample = 0;

        /// <summary>
        /// The OilProp percentile, mean and ratio fields are only stored and copied here; nothing
        /// in this class computes them.
        /// </summary>
        public double OilPropP99
        {
            set { this.MutateAndNotify(ref _OilPropP99, value, RaisePropertyChanged); }
            get { return _OilPropP99; }
        }
        private double _OilPropP99 = 0;

        public double OilPropP90
        {
            set { this.MutateAndNotify(ref _OilPropP90, value, RaisePropertyChanged); }
            get { return _OilPropP90; }
        }
        private double _OilPropP90 = 0;

        public double OilPropP50
        {
            set { this.MutateAndNotify(ref _OilPropP50, value, RaisePropertyChanged); }
            get { return _OilPropP50; }
        }
        private double _OilPropP50 = 0;

        public double OilPropP10
        {
            set { this.MutateAndNotify(ref _OilPropP10, value, RaisePropertyChanged); }
            get { return _OilPropP10; }
        }
        private double _OilPropP10 = 0;

        public double OilPropP01
        {
            set { this.MutateAndNotify(ref _OilPropP01, value, RaisePropertyChanged); }
            get { return _OilPropP01; }
        }
        private double _OilPropP01 = 0;

        public double OilPropMean
        {
            set { this.MutateAndNotify(ref _OilPropMean, value, RaisePropertyChanged); }
            get { return _OilPropMean; }
        }
        private double _OilPropMean = 0;

        public double OilPropP10P90Ratio
        {
            set { this.MutateAndNotify(ref _OilPropP10P90Ratio, value, RaisePropertyChanged); }
            get { return _OilPropP10P90Ratio; }
        }
        private double _OilPropP10P90Ratio = 0;

        /// <summary>
        /// When ComplexTrap.Option is ComplexTrap1 or ComplexTrap2, the raw sample is mapped
        /// through GetComplexTrap before use. In the area and column-height writers, its two
        /// elements are first held within the spill-point limit.
        /// </summary>
        public ComplexTrapModel ComplexTrap
        {
            set { this.MutateAndNotify(ref _ComplexTrap, value, RaisePropertyChanged); }
            get { return _ComplexTrap; }
        }
        private ComplexTrapModel _ComplexTrap = new ComplexTrapModel();
        #endregion

        /// <summary>
        /// GasOilContactParameters is the distribution that SetNewOilGasSample redraws the gas-oil
        /// contact from, and null means no redraw happens. It is excluded from serialization, and
        /// Copy shares it by reference rather than copying it.
        /// </summary>
        [JsonIgnore]
        public IDistributionParameters GasOilContactParameters { get; set; }

        /// <summary>
        /// Getter/setter for oil/gas contact overlapping.
        /// </summary>
        [JsonIgnore]
        public double OverlappingContactsRoll
        {
            // OverlappingContactsRoll seeds the random generator in SetNewOilGasSample as
            // (int)(roll * 10000). The same roll therefore always produces the same redrawn
            // contact; for example, a roll of 0.5 gives seed 5000.
            set { this.MutateAndNotify(ref _OverlappingContactsRoll, value, RaisePropertyChanged); }
            get { return _OverlappingContactsRoll; }
        }
        private double _OverlappingContactsRoll = 0;

        #region INPUT : Parameters

        /// <summary>
        /// Flag to check when distributions are updated.
        /// </summary>
        public bool DistributionUpdated
        {
            // DistributionUpdated and IsComparable are flags for outside consumers. Nothing in the
            // calculation reads them, and only IsComparable is carried over by Copy.
            set { this.MutateAndNotify(ref _DistributionUpdated, value, RaisePropertyChanged); }
            get { return _DistributionUpdated; }
        }
        private bool _DistributionUpdated = false;

        /// <summary>
        /// Flag to check if is used a as range comparable element in plots.
        /// </summary>
        public bool IsComparable
        {
            set { this.MutateAndNotify(ref _IsComparable, value, RaisePropertyChanged); }
            get { return _IsComparable; }
        }
        private bool _IsComparable = false;
        #endregion

        /// <summary>
        /// Products decides the contact branches through IsPrimaryOilOnly, IsPrimaryGasOnly and
        /// IsPrimaryOilAndGas, and Copy deep-copies it.
        /// </summary>
        public ProductList Products { get; set; } = new ProductList();

        /// <summary>
        /// These observable lists hold the user-entered rows with change tracking on. The
        /// calculation methods never integrate over them directly: they copy the rows into
        /// TopReservoir, BaseReservoir or GRVList. Before copying, they overwrite the input depths
        /// in these lists with their absolute values.
        /// </summary>
        public ReactiveUI.Legacy.ReactiveList<AvDAreaDepthPair> TopReservoirInputs = new ReactiveUI.Legacy.ReactiveList<AvDAreaDepthPair>() { ChangeTrackingEnabled = true };
        /// <summary>
        /// In the top method, BaseReservoirInputs is output rather than input. AvDTopMethod clears
        /// it and refills it with copies of the computed base surface, whose depths are already in
        /// the negative working notation.
        /// </summary>
        public ReactiveUI.Legacy.ReactiveList<AvDAreaDepthPair> BaseReservoirInputs = new ReactiveUI.Legacy.ReactiveList<AvDAreaDepthPair>() { ChangeTrackingEnabled = true };
        /// <summary>
        /// Each row carries a top pair (Area1, Depth1) and a base pair (Area2, Depth2).
        /// SetTopFromTopAndBase and SetBaseFromTopAndBase split these pairs into the two working
        /// lists.
        /// </summary>
        public ReactiveUI.Legacy.ReactiveList<AvDAreaDepthPairSet> TopAndBaseReservoirInputs = new ReactiveUI.Legacy.ReactiveList<AvDAreaDepthPairSet>() { ChangeTrackingEnabled = true };
        public ReactiveUI.Legacy.ReactiveList<AvDGRVDepthPair> GrvListInputs = new ReactiveUI.Legacy.ReactiveList<AvDGRVDepthPair>() { ChangeTrackingEnabled = true };

        /// <summary>
        /// The working lists are rebuilt on each calculation. After a method runs they are ordered
        /// shallow to deep and start at the crest. Their depths have been multiplied by the sign
        /// factor, so positive inputs read -950, -1000, -1100 going down.
        /// </summary>
        [JsonIgnore]
        public List<AvDAreaDepthPair> TopReservoir = new List<AvDAreaDepthPair>();
        [JsonIgnore]
        public List<AvDAreaDepthPair> BaseReservoir = new List<AvDAreaDepthPair>();
        [JsonIgnore]
        public List<AvDGRVDepthPair> GRVList = new List<AvDGRVDepthPair>();
        /// <summary>
        /// Flag to check when input's list is updated.
        /// </summary>
        public int InputListUpdated
        {
            // Nothing in this class reads or changes InputListUpdated beyond its own property.
            set { this.MutateAndNotify(ref _InputListUpdated, value, RaisePropertyChanged); }
            get { return _InputListUpdated; }
        }        
        private int _InputListUpdated = 0;

        /// <summary>
        /// Main method type selected.
        /// </summary>
        public VolumeEvaluationMethod MainMethod
        {
            // MainMethod selects which of AvDTopMethod, AvDTopAndBaseMethod or AvDGRVMethod
            // Calculate runs. It also decides which input table CanCalculate requires, and whether
            // the volumes are rescaled afterwards.
            set { this.MutateAndNotify(ref _MainMethod, value, RaisePropertyChanged); }
            get { return _MainMethod; }
        }
        private VolumeEvaluationMethod _MainMethod = VolumeEvaluationMethod.AvDTopDepth;
                
        /// <summary>
        /// Options.WaterContactSample selects which result writer each method dispatches to, and
        /// which samples CanCalculate checks.
        /// </summary>
        public AvDOptionsModel Options
        {
            set { this.MutateAndNotify(ref _options, value, RaisePropertyChanged); }
            get { return _options; }
        }
        private AvDOptionsModel _options = new AvDOptionsModel();

        /// <summary>
        /// GlobalOptions supplies the area, depth and volume units. SetUnits turns them into
        /// conversion factors and the integration step.
        /// </summary>
        public ProspectUnitsModel GlobalOptions
        {
            set { this.MutateAndNotify(ref _GlobalOptions, value, RaisePropertyChanged); }
            get { return _GlobalOptions; }
        }
        public ProspectUnitsModel _GlobalOptions = new ProspectUnitsModel();

        /// <summary>
        /// Maximum spill point depth.
        /// </summary>
        public double MaxSpillPointDepth
        {
            // MaxSpillPointDepth is the absolute depth of the deepest top-surface row. Only
            // AvDTopMethod and Copy write it, and the contact writers clamp their contact samples
            // to it.
            set { this.MutateAndNotify(ref _MaxSpillPointDepth, value, RaisePropertyChanged); }
            get { return _MaxSpillPointDepth; }
        }
        private double _MaxSpillPointDepth = 0;

        /// <summary>
        /// Maximum spill point column height.
        /// </summary>
        public double MaxSpillPointColumnHeight
        {
            // The result is floor(ExtrapolatedTopDepth) minus the depth of the last row in the
            // active table as entered, not the deepest row after sorting. With a crest at 950.7
            // and a last row at 1200, this gives 950 - 1200 = -250, which is why callers take the
            // absolute value.
            get
            {
                double extrapolatedDepth;
                double? maxTopDepth; 
                switch (MainMethod)
                {
                    case VolumeEvaluationMethod.AvDTopDepth:
                        extrapolatedDepth = Math.Floor(ExtrapolatedTopDepth);
                        // An empty table makes maxTopDepth null. The nullable subtraction then
                        // yields null, and GetValueOrDefault turns that into 0.
                        maxTopDepth = TopReservoirInputs.LastOrDefault()?.Depth;
                        return (extrapolatedDepth - maxTopDepth).GetValueOrDefault();
                    case VolumeEvaluationMethod.AvDTopAndBaseDepth:
                        extrapolatedDepth = Math.Floor(ExtrapolatedTopDepth);
                        // Rows whose top depth is 0 are skipped, so a trailing row holding only
                        // base values does not count as the last top depth.
                        maxTopDepth = TopAndBaseReservoirInputs.LastOrDefault(x => x.Depth1 != 0)?.Depth1;
                        return (extrapolatedDepth - maxTopDepth).GetValueOrDefault();
                    case VolumeEvaluationMethod.AvDGRV:
                        extrapolatedDepth = Math.Floor(ExtrapolatedTopDepth);
                        maxTopDepth = GrvListInputs.LastOrDefault()?.Depth;
                        return (extrapolatedDepth - maxTopDepth).GetValueOrDefault();
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// The product area at the maximum spill point depth.
        /// </summary>
        public double MaxSpillPointArea
        {
            // MaxSpillPointArea is the area of the deepest top-surface row.
            // SetResultsSampleProdArea recomputes it and keeps the productive-area sample and the
            // complex-trap elements just below it.
            set { this.MutateAndNotify(ref _MaxSpillPointArea, value, RaisePropertyChanged); }
            get { return _MaxSpillPointArea; }
        }
        private double _MaxSpillPointArea = 0;

        /// <summary>
        /// Maximum GRV for the GRV method.
        /// </summary>
        public double MaxGRV
        {
            // MaxGRV and MaxGRVDepth read the last row of GrvListInputs as entered and return 0
            // for an empty list. SetResultsSampleGRV leaves the results untouched when the GRV
            // sample exceeds MaxGRV.
            get { return GrvListInputs.LastOrDefault()?.GRV ?? 0; }
        }
        
        /// <summary>
        /// Maximum depth for the GRV method.
        /// </summary>
        public double MaxGRVDepth
        {
            get { return GrvListInputs.LastOrDefault()?.Depth ?? 0; }
        }

        /// <summary>
        /// The calculated Extrapolated Top Depth.
        /// </summary>
        public double ExtrapolatedTopDepth
        {
            // ExtrapolatedTopDepth is the positive crest depth where the top surface reaches zero
            // area. Each method sets it before negating the working depths, and minDepth is this
            // value times the sign factor.
            set { this.MutateAndNotify(ref _ExtrapolatedTopDepth, value, RaisePropertyChanged); }
            get { return _ExtrapolatedTopDepth; }
        }
        private double _ExtrapolatedTopDepth = 0;

        /// <summary>
        /// The calculated Extrapolated Base Depth.
        /// </summary>
        public double ExtrapolatedBaseDepth
        {
            // ExtrapolatedBaseDepth is the same extrapolation applied to the base surface, and
            // only the top-and-base method sets it.
            set { this.MutateAndNotify(ref _ExtrapolatedBaseDepth, value, RaisePropertyChanged); }
            get { return _ExtrapolatedBaseDepth; }
        }
        private double _ExtrapolatedBaseDepth = 0;

        //--------------------------------------------------

        /// <summary>
        /// Will perform the currently selected calculations if valid.
        /// </summary>
        /// <seealso cref="CanCalculate"/>
        public void Calculate()
        {
            // When the check fails, CanCalculate has already zeroed the results, so returning here
            // leaves a cleared model rather than stale values.
            if (!CanCalculate()) return;

            // At most one of these checks on the backing field matches. A method value outside the
            // three runs no method but still reaches the unit conversion.
            if (this._MainMethod == VolumeEvaluationMethod.AvDTopDepth) this.AvDTopMethod();
            if (this._MainMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth) this.AvDTopAndBaseMethod();
            if (this._MainMethod == VolumeEvaluationMethod.AvDGRV) this.AvDGRVMethod();

            // The conversion must come after the method, because the result writers fill the
            // volumes in raw table units of area times depth, and this step rescales them in
            // place.
            ApplyConversionFactors();
        }

        private void ApplyConversionFactors()
        {
            // GRV tables already hold volumes, so only the area-depth methods are rescaled. The
            // factor is the depth factor times the area factor over the volume factor. Feet, acres
            // and acre-feet give 1; metres, square kilometres and millions of cubic metres give
            // 3.2808399 * 247.1054 / 810.71, which is about 1.0000.
            if(MainMethod != VolumeEvaluationMethod.AvDGRV)
            {
                NetRockVolume *= depthConversionFactor * areaConversionFactor / volumeConversionFactor;
                NetOilRockVolume *= depthConversionFactor * areaConversionFactor / volumeConversionFactor;
                NetGasRockVolume *= depthConversionFactor * areaConversionFactor / volumeConversionFactor;
                GrossRockVolume *= depthConversionFactor * areaConversionFactor / volumeConversionFactor;
                GrossOilRockVolume *= depthConversionFactor * areaConversionFactor / volumeConversionFactor;
                GrossGasRockVolume *= depthConversionFactor * areaConversionFactor / volumeConversionFactor;
            }            
        }
        
        private void SetConversionFactors()
        {                       
            if (this.GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.Acres) areaConversionFactor = 1;
            if (this.GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.SquareKm) areaConversionFactor = 247.1054;
            if (this.GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.Hectares) areaConversionFactor = 2.471054;
            
            if (this.GlobalOptions.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Feet) depthConversionFactor = 1;            
            if (this.GlobalOptions.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Metres) depthConversionFactor = 3.2808399;
            
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet) volumeConversionFactor = 1;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet) volumeConversionFactor = 1000;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres) volumeConversionFactor = 0.81071;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres) volumeConversionFactor = 810.71;
            if (this.GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres) volumeConversionFactor = 810710;
        }        

        /// <summary>
        /// True to indicate the model is ready to compute.
        ///
        /// Checks which inputs should be required, and whether those inputs are valid.
        /// </summary>
        /// <returns>True, if the model is ready to compute</returns>
        public bool CanCalculate()
        {
            // pass starts false and becomes true only when the selected option's samples are
            // acceptable. After that, only the table checks can turn it back to false, and an
            // option with no case leaves it false.
            bool pass = false;

            // Check sample options
            switch (_options.WaterContactSample)
            {
                // Negative samples fail the check, while zero passes, so a zero sample still leads
                // to a calculation.
                case AvDOptionsTypes.WaterContactSample.ProdArea:
                    if (NetToGrossSample >= 0 && ProductiveAreaSample >= 0 && OilProportionPercentSample >= 0)
                        pass = true;
                    break;
                case AvDOptionsTypes.WaterContactSample.ColumnHeight:
                    if (NetToGrossSample >= 0 && ColumnHeightSample >= 0 && OilProportionPercentSample >= 0)
                        pass = true;
                    break;
                // The contacts option needs at least one non-zero contact. It ignores the oil
                // proportion, because the writer derives the proportion from the contact volumes.
                case AvDOptionsTypes.WaterContactSample.Contacts:
                    if (NetToGrossSample >= 0 && (GasWaterContactSample != 0 || GasOilContactSample != 0 || OilWaterContactSample != 0))
                        pass = true;
                    break;
                case AvDOptionsTypes.WaterContactSample.PercentFill:
                    if (NetToGrossSample >= 0 && PercentFillSample >= 0 && OilProportionPercentSample >= 0)
                        pass = true;
                    break;
                case AvDOptionsTypes.WaterContactSample.GRV:
                    if (NetToGrossSample >= 0 && GrossRockVolumeSample >= 0 && OilProportionPercentSample >= 0)
                        pass = true;
                    break;
                // For the contacts-with-column-height option only the net-to-gross sample is
                // checked here; the writer clamps its contact sample later.
                case AvDOptionsTypes.WaterContactSample.ContactsColumnHeight:
                    if (NetToGrossSample >= 0)
                        pass = true;
                    break;
            }

            // Check Method Inputs
            switch (_MainMethod)
            {
                // Each method needs its own table to be non-empty, and the other tables may be
                // empty. A method value with no case keeps whatever verdict the sample check gave.
                case VolumeEvaluationMethod.AvDTopDepth:
                    if (TopReservoirInputs.Count == 0)
                        pass = false;
                    break;
                case VolumeEvaluationMethod.AvDTopAndBaseDepth:
                    if (TopAndBaseReservoirInputs.Count == 0)
                        pass = false;
                    break;
                case VolumeEvaluationMethod.AvDGRV:
                    if (GrvListInputs.Count == 0)
                        pass = false;
                    break;
            }

            // If the input is invalid, clear the results and return invalid.
            if (!pass)
            {
                // Clearing on failure keeps stale results from an earlier calculation out of the
                // outputs.
                ClearResults();
                return pass;
            }

            return pass;
        }

        /// <summary>
        /// Will clear the rock volume results if the input is incomplete.
        /// </summary>
        /// <seealso cref="CanCalculate"/>
        public void ClearResults()
        {
            // Each reset goes through the property setter, and so through its notification path.
            NetRockVolume = 0;
            NetOilRockVolume = 0;
            NetGasRockVolume = 0;
            GrossRockVolume = 0;
            GrossOilRockVolume = 0;
            GrossGasRockVolume = 0;
            HCColumnHeight = 0;
            ProductiveArea = 0;
            GasOilContact = 0;
            GasWaterContact = 0;
            OilWaterContact = 0;
            GeometricCorrectionFactor = 0;
            NetReservoir = 0;
            NetPay = 0;
            PercentFill = 0;
            OilProportion = 0;
            NetToGrossRatio = 0;
        }

        /// <summary>
        /// Will perform area vs. depth top method calculations.
        ///
        /// This calculation requires the following inputs:
        /// - Area/Depth Table
        /// </summary>
        /// <seealso cref="AvDTopDepth_Method"/>
        public void AvDTopMethod()
        {
            // SetUnits must run first, because it sets stepThickness. The crest extrapolation, the
            // integration loops and the one-step clamps in the writers all depend on it, and a
            // step of zero would stop the depth slices from advancing.
            SetUnits();
            
            // Input depths are made positive in the observable list itself, so the user's rows are
            // rewritten. This lets GetSignOfDepths rely on positive depths that increase downward.
            TopReservoirInputs.ForEach(x => x.Depth = Math.Abs(x.Depth));

            {
                // Copy Top Reservoir from UI and remove zero area at top in case user entered
                TopReservoir.Clear();

                // Rows are copied from the end backwards, and copying stops at the first zero-area
                // row met. For inputs (0,900), (0,950), (100,1000), (300,1100) the copy holds
                // (300,1100), (100,1000), (0,950); (0,900) is never copied.
                for (int i = TopReservoirInputs.Count - 1; i >= 0; --i)
                {
                    // Copy item from the observable list (entered by user) to the list used in the calculations
                    TopReservoir.Add(TopReservoirInputs[i].Copy());

                    // If "last" area is zero, then stop to avoid recording the min depth twice
                    // This may occur if user enters zero area for extrapolated crestal depth
                    if (TopReservoir.Last().Area == 0)
                        break;
                }

                // Sort Top Reservoir from crest to lowest part of trap (usually a flat area)
                SortAvDInputsByDepth(TopReservoir);

                // Calculate actual extrapolated crestal depth by interpolation using first and second input entries.
                ExtrapolatedTopDepth = GetExtrapolatedCrestalDepth(TopReservoir);
                
                // Create base level with area of zero at the extrapolated depth
                if (TopReservoir.First().Area > 0)
                    TopReservoir.Insert(0, new AvDAreaDepthPair(0, ExtrapolatedTopDepth));

                // Initialize base reservoir
                BaseReservoir = new List<AvDAreaDepthPair>();

                // Turn depths to positive notation for the calculations
                invertDepthsCorrectionFactorTop = GetSignOfDepths(TopReservoir);
                // Every working depth, including any inserted crest row, is multiplied by the sign
                // factor. With positive inputs the factor is -1, so 950, 1000 and 1100 become
                // -950, -1000 and -1100, and deeper means smaller.
                foreach (AvDAreaDepthPair item in TopReservoir)
                {
                    item.Depth = item.Depth * invertDepthsCorrectionFactorTop;
                }

                // Min and Max depth for the top reservoir
                minDepth = ExtrapolatedTopDepth * invertDepthsCorrectionFactorTop;
                // minDepth is the crest in signed form and maxDepth the deepest row. The
                // integration loops run from minDepth down while the slice stays at or above their
                // target, and minDepth - maxDepth is the full trap height used for percent fill.
                maxDepth = TopReservoir.Last().Depth;
                MaxArea = TopReservoir.Max(x => x.Area);

                // Create Base reservoir
                BaseReservoir.Clear();
                // The base starts with a zero-area row at the crest, then repeats every top row
                // shifted GrossIntervalSample deeper, so at any area the base lies one gross
                // interval below the top. With a gross interval of 30, the top row (100,-1000)
                // gives the base row (100,-1030).
                BaseReservoir.Insert(0, new AvDAreaDepthPair(0, minDepth));

                foreach (AvDAreaDepthPair item in TopReservoir)
                {
                    BaseReservoir.Add(new AvDAreaDepthPair(item.Area, item.Depth - GrossIntervalSample));
                }

                // Copy Base reservoir to the observable list
                BaseReservoirInputs.Clear();
                BaseReservoir.ForEach(i => BaseReservoirInputs.Add(i.Copy()));

                // Max Spill Point parameters
                if (TopReservoir.Count > 0)
                {
                    // The spill point is the deepest row of the sorted top surface. Its depth is
                    // stored as a positive value so it compares directly with the positive contact
                    // samples.
                    MaxSpillPointArea = TopReservoir.Last().Area;
                    MaxSpillPointDepth = Math.Abs(TopReservoir.Last().Depth);
                }
            }

            // Calculate based on the sample selection
            switch (_options.WaterContactSample)
            {
                // Each WaterContactSample option maps to one result writer. The GRV option has no
                // case here, so no writer runs for it.
                case AvDOptionsTypes.WaterContactSample.ProdArea:
                    SetResultsSampleProdArea();
                    break;
                case AvDOptionsTypes.WaterContactSample.ColumnHeight:
                    SetResultsSampleColumnHeight();
                    break;
                case AvDOptionsTypes.WaterContactSample.Contacts:
                    SetResultsSampleContacts();
                    break;
                case AvDOptionsTypes.WaterContactSample.PercentFill:
                    SetResultsSamplePercentFill();
                    break;
                case AvDOptionsTypes.WaterContactSample.ContactsColumnHeight:
                    SetResultsContactsColumnHeightPercent();
                    break;
            }
        }

        #region METHODS USED BY TOP AND BASE METHOD

        /// <summary>
        /// Will perform area vs. depth top between level 1 and 2 method.
        ///
        /// This calculation requires the following inputs:
        /// - Top Area Depth Pair 1 set
        /// - Top Area Depth Pair 2 set
        /// </summary>
        /// <seealso cref="AvDTopAndBaseDepth_Method"/>
        public void AvDTopAndBaseMethod()
        {
            // Units are set before the lists are built, because the crest extrapolation uses
            // stepThickness when two leading areas are equal.
            SetUnits();
            
            // Setup Top and Bottom Depth of Reservoir        
            foreach (AvDAreaDepthPairSet item in TopAndBaseReservoirInputs)
            {
                // Both the top and base depths are made positive in the user's rows, so the two
                // split lists sort and take their sign the same way.
                item.Depth1 = Math.Abs(item.Depth1);
                item.Depth2 = Math.Abs(item.Depth2);
            }

            // Top reservoir
            SetTopFromTopAndBase();

            //Base Reservoir
            SetBaseFromTopAndBase();
                                                            
            // Without any base row there is nothing to subtract from the top surface. The method
            // therefore stops before sorting and extrapolating, and the results keep their earlier
            // values.
            if (BaseReservoir.Count == 0)
                return;
            
            // Both surfaces are sorted shallow to deep before extrapolation, which reads the first
            // two rows of each.
            SortAvDInputsByDepth(TopReservoir);
            SortAvDInputsByDepth(BaseReservoir);
                        
            // Extrapolate top reservoir  
            ExtrapolatedTopDepth = GetExtrapolatedCrestalDepth(TopReservoir);

            // Each surface gets its own sign factor from its own first and last depths, and both
            // factors are taken before any crest row is inserted.
            invertDepthsCorrectionFactorTop = GetSignOfDepths(TopReservoir);

            // Extrapolate base reservoir   
            ExtrapolatedBaseDepth = GetExtrapolatedCrestalDepth(BaseReservoir);
            
            invertDepthsCorrectionFactorBase = GetSignOfDepths(BaseReservoir);            
            
            // A zero-area crest row is added only when the first row has area; a surface that
            // already starts at zero area keeps that row as its crest.
            if (TopReservoir.First().Area > 0)
                TopReservoir.Insert(0, new AvDAreaDepthPair(0, ExtrapolatedTopDepth));
            if (BaseReservoir.First().Area > 0)
                BaseReservoir.Insert(0, new AvDAreaDepthPair(0, ExtrapolatedBaseDepth));            
            
            // Negating after the insertion turns the crest rows negative as well, so minDepth,
            // built from the positive ExtrapolatedTopDepth, matches the first top row.
            foreach (AvDAreaDepthPair item in TopReservoir){
                item.Depth = item.Depth * invertDepthsCorrectionFactorTop;
            }
                        
            foreach (AvDAreaDepthPair item in BaseReservoir){                        
                item.Depth = item.Depth * invertDepthsCorrectionFactorBase;
            }
            
            // min depth for the top reservoir
            minDepth = ExtrapolatedTopDepth * invertDepthsCorrectionFactorTop;

            // Max depth for the top reservoir
            maxDepth = TopReservoir.Last().Depth;
            MaxArea = TopReservoir.Max(x => x.Area);

            // The dispatch matches the top method, except that the writers see a base surface
            // built from the user's base rows rather than a shifted copy of the top.
            switch (_options.WaterContactSample)
            {
                case AvDOptionsTypes.WaterContactSample.ProdArea:
                    SetResultsSampleProdArea();
                    break;
                case AvDOptionsTypes.WaterContactSample.ColumnHeight:
                    SetResultsSampleColumnHeight();
                    break;
                case AvDOptionsTypes.WaterContactSample.Contacts:
                    SetResultsSampleContacts();
                    break;
                case AvDOptionsTypes.WaterContactSample.PercentFill:
                    SetResultsSamplePercentFill();
                    break;
                case AvDOptionsTypes.WaterContactSample.ContactsColumnHeight:
                    SetResultsContactsColumnHeightPercent();
                    break;
            }
        }

        /// <summary>
        /// Sums the rock volume between the top and base surfaces from min down to max, in slices
        /// of stepThickness. For each slice it interpolates the top area and the base area at the
        /// slice depth, raises a negative base area to 0, and adds (top - base) * step. Both bounds
        /// use the negative working notation, so min is the shallower one; if max lies above min,
        /// no slice runs and 0 is returned. The result is in raw area-times-depth units.
        /// </summary>
        private double GetIntegratedReservoirVolume(double min, double max)
        {
            // Section 5.2.1.1 in "Prospect and Property Evaluation Specification".
            double topTemp0, topTemp1, tempDepth0, tempDepth1, tempBaseArea, topArea = 0, botArea = 0, riv = 0;
            
            // Integrate RVI between top and base using stepThickness
            for (double depthSlice = min; depthSlice >= max; depthSlice -= stepThickness)
            {
                // The first row at or below the slice bounds the segment, and the area is
                // interpolated linearly between that row and the one above it. With top rows
                // (0,-950) and (100,-1000), the slice -960 gives 0 + 10 * 100 / 50 = 20.
                for (int TopIndex = 1; TopIndex <= TopReservoir.Count - 1; TopIndex++)
                {
                    if (TopReservoir[TopIndex].Depth <= depthSlice)
                    {
                        topTemp0 = TopReservoir[TopIndex - 1].Area;
                        topTemp1 = TopReservoir[TopIndex].Area;
                        tempDepth0 = TopReservoir[TopIndex - 1].Depth;
                        tempDepth1 = TopReservoir[TopIndex].Depth;
                        topArea = topTemp0 + (tempDepth0 - depthSlice) * (topTemp1 - topTemp0) / (tempDepth0 - tempDepth1);
                        break;
                    }
                }

                //- Base reservoir
                for (int BaseIndex = 1; BaseIndex <= BaseReservoir.Count - 1; BaseIndex++)
                {
                    // If no base row lies at or below the slice, botArea keeps its value from the
                    // previous slice, starting at 0. topArea behaves the same way.
                    if (BaseReservoir[BaseIndex].Depth <= depthSlice)
                    {
                        tempBaseArea = BaseReservoir[BaseIndex - 1].Area;
                        topTemp1 = BaseReservoir[BaseIndex].Area;
                        tempDepth0 = BaseReservoir[BaseIndex - 1].Depth;
                        tempDepth1 = BaseReservoir[BaseIndex].Depth;
                        botArea = tempBaseArea + (tempDepth0 - depthSlice) * (topTemp1 - tempBaseArea) / (tempDepth0 - tempDepth1);
                        break;
                    }
                }

                // Handle negative area situations
                if (botArea < 0)
                    botArea = 0;

                // Section 5.2.2.1 of "Prospect and Property Evaluation Specification". "riv": rock volume interval, needs to times 1 for each integration step.
                riv += (topArea - botArea) * stepThickness;
            }

            return riv;
        }

        /// <summary>
        /// Returns the cumulative gross volume from the crest down to each top-surface row,
        /// converted to the chosen units, with a leading 0 for the crest row. It reads minDepth and
        /// the working lists, so it only has meaning after a method has run. It returns an empty
        /// list when the top surface is empty.
        /// </summary>
        public List<double> GetIntegratedReservoirVolumes()
        {
            if (TopReservoir.Count == 0)
                return new List<double>();

            // Section 5.2.1.1 in "Prospect and Property Evaluation Specification".
            double topTemp0, topTemp1, curTop, curBottom, targetBottom, tempBaseArea, topArea = 0, botArea = 0;

            // Integrate RVI between top and base using stepThickness
            stepThickness = GetIntegrationSliceThickness(GlobalOptions.DepthAndThicknessUnits);

            // The crest pair is prepended to BaseReservoir so the base search has a row at the
            // crest; the list keeps that extra row after the call returns.
            BaseReservoir.Insert(0, TopReservoir[0]);
            var results = new List<double>();
            results.Add(0);

            // Each target row is integrated again from the crest, so entry k is the whole volume
            // above row k rather than the increment from row k-1.
            for (int depthIndex = 1; depthIndex <= TopReservoir.Count - 1; depthIndex++)
            {
                double tempVolume = 0;
                targetBottom = TopReservoir[depthIndex].Depth;
                for (double depthSlice = minDepth; depthSlice >= targetBottom; depthSlice -= stepThickness)
                {
                    for (int TopIndex = 1; TopIndex <= TopReservoir.Count - 1; TopIndex++)
                    {
                        // A row must lie strictly below the slice here. A slice exactly on a row
                        // is therefore bracketed by that row and the next one down, and the
                        // interpolation still returns that row's own area.
                        if (TopReservoir[TopIndex].Depth < depthSlice)
                        {
                            topTemp0 = TopReservoir[TopIndex - 1].Area;
                            topTemp1 = TopReservoir[TopIndex].Area;
                            curTop = TopReservoir[TopIndex - 1].Depth;
                            curBottom = TopReservoir[TopIndex].Depth;
                            topArea = topTemp0 + (curTop - depthSlice) * (topTemp1 - topTemp0) / (curTop - curBottom);
                            break;
                        }
                    }

                    //- Base reservoir
                    for (int BaseIndex = 1; BaseIndex <= BaseReservoir.Count - 1; BaseIndex++)
                    {
                        if (BaseReservoir[BaseIndex].Depth < depthSlice)
                        {
                            tempBaseArea = BaseReservoir[BaseIndex - 1].Area;
                            topTemp1 = BaseReservoir[BaseIndex].Area;
                            curTop = BaseReservoir[BaseIndex - 1].Depth;
                            curBottom = BaseReservoir[BaseIndex].Depth;
                            botArea = tempBaseArea + (curTop - depthSlice) * (topTemp1 - tempBaseArea) / (curTop - curBottom);
                            break;
                        }
                    }

                    // Handle negative area situations
                    if (botArea < 0)
                        botArea = 0;

                    // Section 5.2.2.1 of "Prospect and Property Evaluation Specification".
                    tempVolume += (topArea - botArea) * stepThickness;
                }

                // Each entry is converted here with the same factor that ApplyConversionFactors
                // uses, because these values never pass through that method.
                results.Add(tempVolume *= depthConversionFactor * areaConversionFactor / volumeConversionFactor);
            }

            return results;
        }

        /// <summary>
        /// Returns the average vertical gap between the top and base surfaces over the slices from
        /// min down to max. For each slice it takes the top area at the slice, finds the depth
        /// where the base surface has that same area, and adds the slice depth minus that base
        /// depth. When the base is the top shifted down by G, every slice adds G and the average is
        /// G. If max lies above min, no slice runs and the result is 0 / 0, which is NaN.
        /// </summary>
        private double GetGrossInterval(double min, double max)
        {
            // Section 5.2.3.1 of "Prospect and Property Evaluation Specification".
            double topTemp0, topTemp1, curTop, curBottom, tempBaseArea, topArea = 0, grossInterval = 0, grossErr = 0, sum = 0;
            int nElems = 0;

            stepThickness = GetIntegrationSliceThickness(GlobalOptions.DepthAndThicknessUnits);

            for (double depthSlice = min; depthSlice >= max; depthSlice -= stepThickness)
            {
                for (int TopIndex = 1; TopIndex < TopReservoir.Count - 1; TopIndex++)
                {
                    if (TopReservoir[TopIndex].Depth < depthSlice)
                    {
                        topTemp0 = TopReservoir[TopIndex - 1].Area;
                        topTemp1 = TopReservoir[TopIndex].Area;
                        curTop = TopReservoir[TopIndex - 1].Depth;
                        curBottom = TopReservoir[TopIndex].Depth;
                        topArea = topTemp0 + (curTop - depthSlice) * (topTemp1 - topTemp0) / (curTop - curBottom);
                        break;
                    }
                }

                // GBA error calc
                grossInterval = depthSlice;

                //- Base reservoir
                for (int BaseIndex = 1; BaseIndex < BaseReservoir.Count - 1; BaseIndex++)
                {
                    // The base row is chosen by area, not by depth. The first base row with a
                    // larger area brackets the top area, and grossErr is the depth interpolated
                    // for that area. With base rows (0,-980) and (100,-1030) and a top area of 20,
                    // grossErr = -980 + 20 * (-50) / 100 = -990, a gap of 30 from the slice at
                    // -960.
                    if (BaseReservoir[BaseIndex].Area > topArea)
                    {
                        tempBaseArea = BaseReservoir[BaseIndex - 1].Area;
                        topTemp1 = BaseReservoir[BaseIndex].Area;
                        curTop = BaseReservoir[BaseIndex - 1].Depth;
                        curBottom = BaseReservoir[BaseIndex].Depth;
                        grossErr = curTop + (tempBaseArea - topArea) * (curBottom - curTop) / (tempBaseArea - topTemp1);
                        break;
                    }
                }

                sum += grossInterval - grossErr;
                ++nElems;
            }

            return sum / nElems;
        }

        /// <summary>
        /// Walks down from the crest, adding up rock volume slice by slice, and returns the first
        /// slice depth where the running total exceeds rockVolumeTarget. If the total never exceeds
        /// the target before depth, it returns 0. The target must be in the same raw units as the
        /// integration, which holds because the writers call this before ApplyConversionFactors.
        /// </summary>
        private double GetContact(double depth, double rockVolumeTarget)
        {
            // Section 5.2.4.1 of "Prospect and Property Evaluation Specification".
            double topTemp0, topTemp1, curTop, curBottom, tempBaseArea, topArea = 0, botArea = 0, riv = 0;
            
            // Integrate RVI between top and base using stepThickness
            for (double depthSlice = minDepth; depthSlice >= depth; depthSlice -= stepThickness)
            {
                for (int TopIndex = 1; TopIndex < TopReservoir.Count - 1; TopIndex++)
                {
                    if (TopReservoir[TopIndex].Depth < depthSlice)
                    {
                        topTemp0 = TopReservoir[TopIndex - 1].Area;
                        topTemp1 = TopReservoir[TopIndex].Area;
                        curTop = TopReservoir[TopIndex - 1].Depth;
                        curBottom = TopReservoir[TopIndex].Depth;
                        topArea = topTemp0 + (curTop - depthSlice) * (topTemp1 - topTemp0) / (curTop - curBottom);
                        break;
                    }
                }

                //- Base reservoir
                for (int BaseIndex = 1; BaseIndex < BaseReservoir.Count - 1; BaseIndex++)
                {
                    if (BaseReservoir[BaseIndex].Depth < depthSlice)
                    {
                        tempBaseArea = BaseReservoir[BaseIndex - 1].Area;
                        topTemp1 = BaseReservoir[BaseIndex].Area;
                        curTop = BaseReservoir[BaseIndex - 1].Depth;
                        curBottom = BaseReservoir[BaseIndex].Depth;
                        botArea = tempBaseArea + (curTop - depthSlice) * (topTemp1 - tempBaseArea) / (curTop - curBottom);
                        break;
                    }
                }

                // Section 5.2.5.2 of "Prospect and Property Evaluation Specification".
                riv += (topArea - botArea) * stepThickness;

                if (riv > rockVolumeTarget) return depthSlice;
            }
            return 0;
        }

        /// <summary>
        /// Inverse lookup on a list ordered shallow to deep: it finds the first row whose area
        /// exceeds the sample and interpolates the depth where the area equals the sample. For rows
        /// (0,-950) and (100,-1000), a sample of 20 gives -950 + 20 * (-50) / 100 = -960. A sample
        /// at or above every area returns 0.
        /// </summary>
        private double GetProdAreaDepth(List<AvDAreaDepthPair> list, double sample)
        {
            
            // Section 5.2.6.1 of "Prospect and Property Evaluation Specification".
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i].Area > sample)
                    return list[i - 1].Depth + (sample - list[i - 1].Area) * (list[i].Depth - list[i - 1].Depth) / (list[i].Area - list[i - 1].Area);
            }

            return 0;
        }

        /// <summary>
        /// Interpolates the area at the depth given by sample, using the first row at or below it
        /// to bound the segment. With rows (0,-950) and (100,-1000), a depth of -960 gives 20. A
        /// depth below every row returns 0.
        /// </summary>
        private double GetProdAreaColumnHeight(List<AvDAreaDepthPair> list, double sample)
        {
            // Section 5.2.7.1 of "Prospect and Property Evaluation Specification".            
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i].Depth <= sample)              
                    return list[i - 1].Area + (list[i - 1].Depth - sample) * (list[i].Area - list[i - 1].Area) / (list[i - 1].Depth - list[i].Depth);
            }

            return 0;
        }

        /// <summary>
        /// Uses the same interpolation as GetProdAreaColumnHeight. SetResultsSampleContacts raises
        /// a negative result to 0.
        /// </summary>
        private double GetProdAreaContacts(List<AvDAreaDepthPair> list, double sample)
        {
            
            // Section 5.2.8.1 of "Prospect and Property Evaluation Specification".
            for (int i = 1; i < list.Count; i++)
            {                
                if (list[i].Depth <= sample)
                {
                    return list[i - 1].Area + (list[i - 1].Depth - sample) * (list[i].Area - list[i - 1].Area) / (list[i - 1].Depth - list[i].Depth);
                }
            }

            return 0;
        }
        
        /// <summary>
        /// Uses the same interpolation again, applied at the depth that the percent-fill sample
        /// reaches.
        /// </summary>
        private double GetProdAreaPercentFill(List<AvDAreaDepthPair> list, double sample)
        {
            
            // Section 5.2.9.1 of "Prospect and Property Evaluation Specification".            
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i].Depth <= sample)
                    return list[i - 1].Area + (list[i - 1].Depth - sample) * (list[i].Area - list[i - 1].Area) / (list[i - 1].Depth - list[i].Depth);
            }

            return 0;
        }
        #endregion

        /// <summary>
        /// Will perform area vs. and GRV vs depth verification method.
        ///
        /// This calculation requires the following inputs:
        /// - Area/Depth Table
        /// </summary>
        /// <seealso cref="AvDGRV_Method"/>
        public void AvDGRVMethod()
        {
            //Turn depths to positive notation for the calculations
            GrvListInputs.ForEach(x => x.Depth = Math.Abs(x.Depth));
                        
            // Copy List to calculate!
            GRVList = GrvListInputs.Select(i => i.Copy()).ToList();

            // The GRV path works on fresh copies of the input rows, taken after their depths were
            // made positive. SetUnits runs before the crest extrapolation, which uses
            // stepThickness when the two leading GRVs are equal.
            SetUnits();

            SortAvDGRVInputsByDepth(GRVList);
            
            // No zero-GRV crest row is inserted, so GRVList[0] stays the shallowest entered row,
            // and the GRV writers measure from it. The extrapolated crest comes back unfloored and
            // is floored here as a positive value.
            invertDepthsCorrectionFactorGRV = GetSignOfDepths(GRVList);
            ExtrapolatedTopDepth = Math.Floor(Math.Abs(GetExtrapolatedCrestalDepth(GRVList)));

            foreach (AvDGRVDepthPair item in GRVList)
            {
                item.Depth = item.Depth * invertDepthsCorrectionFactorGRV;
            }

            // For rows 1000 with GRV 0, 1100 with GRV 50 and 1200 with GRV 200, the crest is 1000
            // and the factor -1, so minDepth is -1000, maxDepth -1200, and the trap height 200.
            minDepth = ExtrapolatedTopDepth * invertDepthsCorrectionFactorGRV;
            maxDepth = GRVList.Last().Depth;
            MaxArea = GRVList.Max(x => x.GRV);
                        
            // The ProdArea option has no case in this dispatch, so no writer runs for it on a GRV
            // table.
            switch (_options.WaterContactSample)
            {
                case AvDOptionsTypes.WaterContactSample.GRV:
                    SetResultsSampleGRV();
                    break;
                case AvDOptionsTypes.WaterContactSample.ColumnHeight:
                    SetResultsSampleColumnHeightGRV();
                    break;
                case AvDOptionsTypes.WaterContactSample.Contacts:
                    SetResultsSampleContactsGRV();
                    break;
                case AvDOptionsTypes.WaterContactSample.PercentFill:
                    SetResultsSamplePercentFillGRV();
                    break;
                case AvDOptionsTypes.WaterContactSample.ContactsColumnHeight:
                    SetResultsContactColumnHeightPercentGRV();
                    break;
            }
        }        
                
        #region HANDLE GRV SAMPLE INPUT METHODS        
        /// <summary>
        /// Turns a column-height sample into a GRV by interpolating the GRV table at the depth that
        /// far below the first row, then splits the volumes by the oil proportion. The height is
        /// first capped at the trap height. With the rows from AvDGRVMethod and a height of 150,
        /// the target is -1150 and the GRV is 200 + 50 * (-150) / 100 = 125.
        /// </summary>
        private void SetResultsSampleColumnHeightGRV()
        {
            if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
            {
                ColumnHeightSample = ComplexTrap.GetComplexTrap(ColumnHeightSample);
            }

            if (ColumnHeightSample > minDepth - maxDepth)
            {
                ColumnHeightSample = minDepth - maxDepth;
            }

            // The column is measured from GRVList[0] rather than from the extrapolated crest; the
            // two are the same when that row has zero GRV.
            double targetTop = GRVList[0].Depth - ColumnHeightSample;
                        
            for (int i = 1; i < GRVList.Count; i++)
            {
                // The first row strictly below the target bounds the segment. If there is none,
                // GrossRockVolumeSample keeps its earlier value.
                if (GRVList[i].Depth < targetTop)
                {
                    double temp0 = GRVList[i - 1].GRV;
                    double temp1 = GRVList[i].GRV;
                    double tempD0 = GRVList[i - 1].Depth;
                    double tempD1 = GRVList[i].Depth;
                    GrossRockVolumeSample = temp1 + (targetTop - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                    break;
                }
            }

            // Net volumes are gross times net-to-gross, split by the oil proportion with gas
            // taking the remainder. For 125 gross, 0.8 net-to-gross and 0.6 oil, this gives net
            // 100, net oil 60 and net gas 40.
            NetRockVolume = GrossRockVolumeSample * NetToGrossSample;
            NetOilRockVolume = NetRockVolume * OilProportionPercentSample;
            NetGasRockVolume = NetRockVolume - NetOilRockVolume;

            GrossRockVolume = GrossRockVolumeSample;
            GrossOilRockVolume = GrossRockVolume * OilProportionPercentSample;
            GrossGasRockVolume = GrossRockVolume - GrossOilRockVolume;

            HCColumnHeight = ColumnHeightSample;
            ProductiveArea = 0;
            OilProportion = OilProportionPercentSample;
            NetToGrossRatio = NetToGrossSample;

            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;

            // With a mixed proportion, the gas-oil contact is the depth where cumulative GRV
            // equals the gross gas volume. For 125 gross at 0.6 oil, gas is 50; the row at 50 is
            // not larger, so the 200 row brackets it and the contact is -1100.
            if (OilProportionPercentSample == 1)
            {
                OilWaterContact = targetTop;
            }
            else if (OilProportionPercentSample == 0)
            {
                GasWaterContact = targetTop;
            }
            else if (OilProportionPercentSample > 0 && OilProportionPercentSample < 1)
            {
                OilWaterContact = targetTop;
                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].GRV > GrossGasRockVolume)
                    {
                        double temp0 = GRVList[i - 1].GRV;
                        double temp1 = GRVList[i].GRV;
                        double tempD0 = GRVList[i - 1].Depth;
                        double tempD1 = GRVList[i].Depth;
                        GasOilContact = tempD0 + (tempD1 - tempD0) * (GrossGasRockVolume - temp0) / (temp1 - temp0);
                        break;
                    }
                }
            }           

            GeometricCorrectionFactor = 0;
            NetReservoir = 0;
            NetPay = 0;
            // For a 150-unit column in a 200-unit trap, this gives 0.75.
            PercentFill = ColumnHeightSample / (minDepth - maxDepth);
        }

        /// <summary>
        /// Handles contacts with a column-height fraction on a GRV table. HCColumnHeight is the
        /// positive gap from the crest to the clamped oil-water contact. Two lookups measured down
        /// from GRVList[0] give the GRV at the full column, used as the gross volume, and at (1 -
        /// ColumnHeightPercentSample) of it, used as the gross gas volume. Oil is the difference
        /// between the two.
        /// </summary>
        private void SetResultsContactColumnHeightPercentGRV()
        {
            // The oil-water contact is clamped through its backing field, so no notification is
            // raised, and the first clamp keeps it one step short of MaxSpillPointDepth.
            if (OilWaterContactSample >= MaxSpillPointDepth)
            {
                _OilWaterContactSample = MaxSpillPointDepth - stepThickness;
            }

            if (Math.Abs(GRVList[0].Depth - (OilWaterContactSample - ExtrapolatedTopDepth)) >= MaxSpillPointDepth)
            {
                _OilWaterContactSample = GRVList[0].Depth - MaxSpillPointDepth * -1 + ExtrapolatedTopDepth - stepThickness;
            }

            HCColumnHeight = OilWaterContactSample - ExtrapolatedTopDepth;

            double targetColHeightTop = ColumnHeightPercentSample * HCColumnHeight;
            // With a crest at 1000, a contact at 1150 and a fraction of 0.4, HCColumnHeight is 150
            // and this base height is 150 - 60 = 90, so the gas GRV is read 90 units below
            // GRVList[0].
            double targetColHeightBase = HCColumnHeight - targetColHeightTop;

            // Top, Gross Rock Volume
            targetColHeightTop = GRVList[0].Depth - HCColumnHeight;
            double tempGRVTop = 0;
            for (int i = 1; i < GRVList.Count; i++)
            {
                if (GRVList[i].Depth < targetColHeightTop)
                {
                    double temp0 = GRVList[i - 1].GRV;
                    double temp1 = GRVList[i].GRV;
                    double tempD0 = GRVList[i - 1].Depth;
                    double tempD1 = GRVList[i].Depth;
                    tempGRVTop = temp1 + (targetColHeightTop - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                    break;
                }
            }

            // Base, Gross Rock Volume
            targetColHeightTop = GRVList[0].Depth - targetColHeightBase;
            double tempGRVBase = 0;
            for (int i = 1; i < GRVList.Count; i++)
            {
                if (GRVList[i].Depth < targetColHeightTop)
                {
                    double temp0 = GRVList[i - 1].GRV;
                    double temp1 = GRVList[i].GRV;
                    double tempD0 = GRVList[i - 1].Depth;
                    double tempD1 = GRVList[i].Depth;
                    tempGRVBase = temp1 + (targetColHeightTop - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                    break;
                }
            }
                        
            GrossRockVolume = tempGRVTop;
            GrossGasRockVolume = tempGRVBase;
            GrossOilRockVolume = GrossRockVolume - GrossGasRockVolume;
            OilProportion = GrossOilRockVolume / GrossRockVolume;
            NetRockVolume = GrossRockVolume * NetToGrossSample;
            NetOilRockVolume = GrossOilRockVolume * NetToGrossSample;
            NetGasRockVolume = GrossGasRockVolume * NetToGrossSample;

            NetReservoir = GrossIntervalSample * NetToGrossSample;
            PercentFill = HCColumnHeight / (minDepth - maxDepth);
            NetToGrossRatio = NetRockVolume / GrossRockVolume;
            GrossPay = Math.Min(GrossIntervalSample, HCColumnHeight);
            AvgGrossPay = GrossPay * GeometricCorrectionFactor;
            NetToGrossRatio = NetToGrossSample;
            OilWaterContact = OilWaterContactSample;
            // The reported gas-oil contact is positive: the crest plus the fraction times the
            // column, which is 1000 + 0.4 * 150 = 1060 for the example above.
            GasOilContact = (OilWaterContactSample - Math.Abs(ExtrapolatedTopDepth)) * ColumnHeightPercentSample + Math.Abs(ExtrapolatedTopDepth);
            GasWaterContact = 0;
        }

        /// <summary>
        /// Percent-fill sample on a GRV table. The contact lies at minDepth - fill * (minDepth -
        /// maxDepth), the GRV is interpolated there, and the volumes split by the oil proportion.
        /// With the example rows and a fill of 0.5, the contact is -1100 and the GRV is 200 + 100 *
        /// (-150) / 100 = 50.
        /// </summary>
        private void SetResultsSamplePercentFillGRV()
        {
            double targetTop = 0;

            if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
            {
                PercentFillSample = ComplexTrap.GetComplexTrap(PercentFillSample);
            }

            //Loop through and calc
            // get the correct volume for the top and bottom of the GRV wedge
            targetTop = minDepth - PercentFillSample * (minDepth - maxDepth);

            for (int i = 1; i < GRVList.Count; i++)
            {
                if (GRVList[i].Depth < targetTop)
                {
                    double temp0 = GRVList[i - 1].GRV;
                    double temp1 = GRVList[i].GRV;
                    double tempD0 = GRVList[i - 1].Depth;
                    double tempD1 = GRVList[i].Depth;
                    GrossRockVolumeSample = temp1 + (targetTop - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                    break;
                }
            }

            NetRockVolume = GrossRockVolumeSample * NetToGrossSample;
            NetOilRockVolume = NetRockVolume * OilProportionPercentSample;
            NetGasRockVolume = NetRockVolume - NetOilRockVolume;

            GrossRockVolume = GrossRockVolumeSample;
            GrossOilRockVolume = GrossRockVolume * OilProportionPercentSample;
            GrossGasRockVolume = GrossRockVolume - GrossOilRockVolume;

            HCColumnHeight = minDepth - targetTop;
            ProductiveArea = 0;

            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;

            // Here the contacts are chosen by Products, whereas the column-height GRV writer
            // chooses them from the oil proportion value.
            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                OilWaterContact = targetTop;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                GasWaterContact = targetTop;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                OilWaterContact = targetTop;
                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].GRV > GrossGasRockVolume)
                    {
                        double temp0 = GRVList[i - 1].GRV;
                        double temp1 = GRVList[i].GRV;
                        double tempD0 = GRVList[i - 1].Depth;
                        double tempD1 = GRVList[i].Depth;
                        GasOilContact = tempD0 + (tempD1 - tempD0) * (GrossGasRockVolume - temp0) / (temp1 - temp0);
                        break;
                    }
                }
            }

            PercentFill = PercentFillSample;
            NetToGrossRatio = NetToGrossSample;
            GeometricCorrectionFactor = 0;
            NetReservoir = 0;
            NetPay = 0;

            PercentFill = PercentFillSample;
            OilProportion = OilProportionPercentSample;
        }
        
        /// <summary>
        /// Contacts sample on a GRV table. The samples are made positive, an inverted gas-oil
        /// contact is redrawn, all three are clamped into the crest-to-spill range and negated, and
        /// the GRV is interpolated at each contact that applies. gasOilContactGRV ends up holding
        /// the oil volume and gasWaterContactGRV the gas volume. For oil and gas, the GRV at the
        /// gas-oil contact is the gas volume, and the GRV at the oil-water contact minus that is
        /// the oil volume.
        /// </summary>
        private void SetResultsSampleContactsGRV()
        {            
            double targetTop = 0;
            double targetBase = 0;
            double temp0 = 0;
            double temp1 = 0;
            double tempD0 = 0;
            double tempD1 = 0;

            double gasOilContactGRV = 0, gasWaterContactGRV = 0, oilWaterContactGRV = 0;

            OilWaterContactSample = Math.Abs(OilWaterContactSample);
            GasOilContactSample = Math.Abs(GasOilContactSample);
            GasWaterContactSample = Math.Abs(GasWaterContactSample);


            // A gas-oil contact deeper than the oil-water contact is redrawn only for an
            // oil-and-gas mix. SetNewOilGasSample draws the new value with its maximum set at
            // OilWaterContactSample - 1.
            if (GasOilContactSample > OilWaterContactSample && ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                if (GasOilContactSample == 0 && OilWaterContactSample == 0) return;

                SetNewOilGasSample();
            }

            // The clamps to the spill depth run before the clamps to the crest, so the crest bound
            // wins if the two conflict.
            if (OilWaterContactSample > MaxSpillPointDepth) OilWaterContactSample = MaxSpillPointDepth;
            if (GasWaterContactSample > MaxSpillPointDepth) GasWaterContactSample = MaxSpillPointDepth;
            if (GasOilContactSample > MaxSpillPointDepth) GasOilContactSample = MaxSpillPointDepth;

            if (OilWaterContactSample < ExtrapolatedTopDepth) OilWaterContactSample = ExtrapolatedTopDepth;
            if (GasWaterContactSample < ExtrapolatedTopDepth) GasWaterContactSample = ExtrapolatedTopDepth;
            if (GasOilContactSample < ExtrapolatedTopDepth) GasOilContactSample = ExtrapolatedTopDepth;

            targetTop = -Math.Abs(OilWaterContactSample);
            targetBase = -Math.Abs(GasWaterContactSample);
            double targetOilGas = -Math.Abs(GasOilContactSample);
            
            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                // A contact within one step of the crest is moved one step down, so the lookup
                // spans at least one slice.
                if (stepThickness > Math.Abs(minDepth - targetTop)) targetTop = minDepth - stepThickness;
            }

            if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                if (stepThickness > Math.Abs(minDepth - targetBase)) targetBase = minDepth - stepThickness;
            }

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                if (stepThickness > Math.Abs(minDepth - targetOilGas)) targetOilGas = minDepth - stepThickness;
                if (stepThickness > Math.Abs(minDepth - targetTop)) targetTop = minDepth - stepThickness;
            }
            
            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                for (int i = 1; i < GRVList.Count; i++)
                {
                    // In this writer, a row at or below the target bounds the segment, whereas the
                    // other GRV writers require a row strictly below it.
                    if (GRVList[i].Depth <= targetTop)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        gasOilContactGRV = temp1 + (targetTop - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                        break;
                    }
                }
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].Depth <= targetBase)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        gasWaterContactGRV = temp1 + (targetBase - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                        break;
                    }
                }                
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].Depth <= targetTop)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        oilWaterContactGRV = temp1 + (targetTop - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                        break;
                    }
                }

                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].Depth <= targetOilGas)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        gasWaterContactGRV = temp1 + (targetOilGas - tempD1) * (temp0 - temp1) / (tempD0 - tempD1);
                        break;
                    }
                }

                gasOilContactGRV = oilWaterContactGRV - gasWaterContactGRV;
            }            

            NetOilRockVolume = gasOilContactGRV * NetToGrossSample;
            NetGasRockVolume = gasWaterContactGRV * NetToGrossSample;
            NetRockVolume = NetGasRockVolume + NetOilRockVolume;
            GrossRockVolume = gasOilContactGRV + gasWaterContactGRV;
            GrossOilRockVolume = gasOilContactGRV;
            GrossGasRockVolume = gasWaterContactGRV;

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                HCColumnHeight = minDepth - targetTop;
                OilWaterContact = targetTop;
                PercentFill = (minDepth - targetTop) / (minDepth - maxDepth);
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                HCColumnHeight = minDepth - targetBase;
                GasWaterContact = targetBase;
                PercentFill = (minDepth - targetBase) / (minDepth - maxDepth);
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                HCColumnHeight = minDepth - targetTop;
                OilWaterContact = targetTop;
                GasOilContact = targetOilGas;
                PercentFill = (minDepth - targetTop) / (minDepth - maxDepth);
            }

            ProductiveArea = 0;
            NetToGrossRatio = NetToGrossSample;
            // OilProportion is the oil share of the gross volume, and a zero gross volume makes it
            // NaN.
            OilProportion = GrossOilRockVolume / GrossRockVolume;
            GeometricCorrectionFactor = 0;
            NetReservoir = 0;
            NetPay = 0;
            OilProportion = GrossOilRockVolume / GrossRockVolume;
        }

        /// <summary>
        /// GRV sample on a GRV table. A sample above MaxGRV leaves every result as it was, and a
        /// zero sample becomes 0.1. The contacts are the depths where cumulative GRV equals the
        /// gross volume and, for oil and gas, the gross gas volume. With the example rows, a sample
        /// of 125 gives -1100 + (-100) * 75 / 150 = -1150.
        /// </summary>
        private void SetResultsSampleGRV()
        {
            if (GrossRockVolumeSample > MaxGRV) return;
            if (GrossRockVolumeSample == 0) GrossRockVolumeSample = 0.1;
            NetRockVolume = GrossRockVolumeSample * NetToGrossSample;
            NetOilRockVolume = NetRockVolume * OilProportionPercentSample;
            NetGasRockVolume = NetRockVolume - NetOilRockVolume;

            GrossRockVolume = GrossRockVolumeSample;
            GrossOilRockVolume = GrossRockVolume * OilProportionPercentSample;
            GrossGasRockVolume = GrossRockVolume - GrossOilRockVolume;

            ProductiveArea = 0;

            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;

            double temp0, temp1, tempD0, tempD1;

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].GRV > GrossRockVolumeSample)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        OilWaterContact = tempD0 + (tempD1 - tempD0) * (GrossRockVolumeSample - temp0) / (temp1 - temp0);
                        break;
                    }
                }
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].GRV > GrossRockVolumeSample)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        GasWaterContact = tempD0 + (tempD1 - tempD0) * (GrossRockVolumeSample - temp0) / (temp1 - temp0);
                        break;
                    }
                }
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].GRV > GrossRockVolumeSample)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        OilWaterContact = tempD0 + (tempD1 - tempD0) * (GrossRockVolumeSample - temp0) / (temp1 - temp0);
                        break;
                    }
                }

                for (int i = 1; i < GRVList.Count; i++)
                {
                    if (GRVList[i].GRV > GrossGasRockVolume)
                    {
                        temp0 = GRVList[i - 1].GRV;
                        temp1 = GRVList[i].GRV;
                        tempD0 = GRVList[i - 1].Depth;
                        tempD1 = GRVList[i].Depth;
                        GasOilContact = tempD0 + (tempD1 - tempD0) * (GrossGasRockVolume - temp0) / (temp1 - temp0);
                        break;
                    }
                }
            }
                        
            // Column height and fill are measured from minDepth to the lowest contact. For
            // example, -1000 - (-1150) = 150, and 150 / 200 = 0.75.
            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                HCColumnHeight = minDepth - OilWaterContact;
                PercentFill = (minDepth - OilWaterContact) / (minDepth - maxDepth);
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                HCColumnHeight = minDepth - GasWaterContact;
                PercentFill = (minDepth - GasWaterContact) / (minDepth - maxDepth);
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                HCColumnHeight = minDepth - OilWaterContact;
                PercentFill = (minDepth - OilWaterContact) / (minDepth - maxDepth);
            }

            NetToGrossRatio = NetToGrossSample;
            OilProportion = OilProportionPercentSample;
            GeometricCorrectionFactor = 0;
            NetReservoir = 0;
            NetPay = 0;
        }
        #endregion

        #region HANDLE TOP AND BASE SAMPLE OPTIONS
        /// <summary>
        /// Productive-area sample. After any complex-trap mapping, the sample is converted to a
        /// contact depth by the inverse area lookup. The volume from the crest to that depth is
        /// integrated, and the volumes, contacts, gross interval and derived ratios are filled from
        /// it.
        /// </summary>
        private void SetResultsSampleProdArea()
        {
            MaxSpillPointArea = TopReservoir.Count > 0 ? TopReservoir.Last().Area : 0;

            if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 ||
                ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
            {
                // Both complex-trap elements are held just under the spill-point area before the
                // sample is mapped through the trap.
                if (ComplexTrap.ComplexTrapElement1 >= MaxSpillPointArea)
                {
                    ComplexTrap.ComplexTrapElement1 = MaxSpillPointArea - 0.00000001;
                }
                if (ComplexTrap.ComplexTrapElement2 >= MaxSpillPointArea)
                {
                    ComplexTrap.ComplexTrapElement2 = MaxSpillPointArea - 0.00000001;
                }

                _ProductiveAreaSample = ComplexTrap.GetComplexTrap(ProductiveAreaSample);
            }

            // The sample is kept strictly below the deepest row's area because GetProdAreaDepth
            // needs a row with a larger area and returns 0 otherwise.
            if (ProductiveAreaSample >= MaxSpillPointArea)
            {
                _ProductiveAreaSample = MaxSpillPointArea - 0.00000001;
            }

            double depthSample = GetProdAreaDepth(TopReservoir, ProductiveAreaSample);

            int tries = 0;
            // If the contact lands within one step of the crest, the sample grows by 1% per pass
            // until it is deeper, giving up after 1000 passes. The backing field is written, so
            // these adjustments raise no notification.
            while (stepThickness > Math.Abs(depthSample - minDepth))
            {
                if (tries == 1000)
                    break;

                _ProductiveAreaSample *= 1.01;
                depthSample = GetProdAreaDepth(TopReservoir, ProductiveAreaSample);

                tries++;
            }

            // The volumes here are raw, and ApplyConversionFactors rescales them after this writer
            // returns.
            double tempGRV = GetIntegratedReservoirVolume(minDepth, depthSample);

            NetRockVolume = tempGRV * NetToGrossSample;
            NetOilRockVolume = NetRockVolume * OilProportionPercentSample;
            NetGasRockVolume = NetRockVolume - NetOilRockVolume;

            GrossRockVolume = tempGRV;
            GrossOilRockVolume = GrossRockVolume * OilProportionPercentSample;
            GrossGasRockVolume = GrossRockVolume - GrossOilRockVolume;

            HCColumnHeight = minDepth - depthSample;
            ProductiveArea = ProductiveAreaSample;

            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;

            // Multi Hydrocarbon options
            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                OilWaterContact = depthSample;
                GasWaterContact = 0;
                GasOilContact = 0;                
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                GasWaterContact = depthSample;
                OilWaterContact = 0;
                GasOilContact = 0;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                // This branch reports the contact in the same units as the oil-only and
                // gas-only branches.
                OilWaterContact = depthSample;
                // The gas-oil contact is the depth where the running volume from the crest first
                // exceeds the gross gas volume.
                GasOilContact = GetContact(depthSample, GrossGasRockVolume);
                GasWaterContact = 0;                
            }

            if (MainMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth)
            {
                // In the top-and-base method the gross interval is measured from the two surfaces;
                // in the top method the sample stands as given.
                GrossIntervalSample = GetGrossInterval(minDepth, depthSample);
            }

            double temp0;

            if (HCColumnHeight < GrossIntervalSample)
                temp0 = HCColumnHeight;
            else
                temp0 = GrossIntervalSample;

            // The integrated volume is compared with a slab of the productive area times the
            // smaller of column height and gross interval. A volume of 900 with a column of 50, a
            // gross interval of 30 and an area of 40 gives 900 / (30 * 40) = 0.75. A one-step
            // column forces 0.5, and any value above 1 becomes 0.999.
            GeometricCorrectionFactor = GrossRockVolume / (temp0 * ProductiveArea);

            if (stepThickness == Math.Abs(minDepth - depthSample))
                GeometricCorrectionFactor = 0.5;

            if (GeometricCorrectionFactor > 1)
                GeometricCorrectionFactor = 0.999;

            NetReservoir = GrossIntervalSample * NetToGrossSample;
            NetPay = NetRockVolume / ProductiveArea;
            PercentFill = HCColumnHeight / (minDepth - maxDepth);
            NetToGrossRatio = NetToGrossSample;

            OilProportion = OilProportionPercentSample;

            GrossPay = Math.Min(GrossIntervalSample, HCColumnHeight);
            AvgGrossPay = GrossPay * GeometricCorrectionFactor;
        }

        /// <summary>
        /// Column-height sample. The sample is held between one step and one step short of the
        /// spill-point column height, mapped through the complex trap if one is set, and turned
        /// into a contact below the crest. With a crest at 950, a last row at 1200 and a sample of
        /// 300 in feet, the bound gives 250, the margin gives 249, and the contact is -950 - 249 =
        /// -1199.
        /// </summary>
        private void SetResultsSampleColumnHeight()
        {
            if (ColumnHeightSample > Math.Abs(MaxSpillPointColumnHeight))
            {
                _ColumnHeightSample = Math.Abs(MaxSpillPointColumnHeight);
            }

            if(Math.Abs(MaxSpillPointColumnHeight) - ColumnHeightSample < stepThickness)
            {
                _ColumnHeightSample = Math.Abs(MaxSpillPointColumnHeight) - stepThickness;
            }

            if (ColumnHeightSample < stepThickness)
            {
                _ColumnHeightSample = stepThickness;
            }

            // The complex-trap mapping runs after the bounds above, so its output is not bounded
            // again.
            if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 ||
                ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
            {
                if(ComplexTrap.ComplexTrapElement1 > Math.Abs(MaxSpillPointColumnHeight))
                {
                    ComplexTrap.ComplexTrapElement1 = Math.Abs(MaxSpillPointColumnHeight);
                }
                if (ComplexTrap.ComplexTrapElement2 > Math.Abs(MaxSpillPointColumnHeight))
                {
                    ComplexTrap.ComplexTrapElement2 = Math.Abs(MaxSpillPointColumnHeight);
                }

                _ColumnHeightSample = ComplexTrap.GetComplexTrap(ColumnHeightSample);
            }

            // The contact is placed from -ExtrapolatedTopDepth, which equals minDepth when the
            // sign factor is -1.
            double colHeightTop = -1 * ExtrapolatedTopDepth - ColumnHeightSample;
            double tempGRV = GetIntegratedReservoirVolume(minDepth, colHeightTop);

            NetRockVolume = tempGRV * NetToGrossSample;
            NetOilRockVolume = NetRockVolume * OilProportionPercentSample;
            NetGasRockVolume = NetRockVolume - NetOilRockVolume;

            GrossRockVolume = tempGRV;
            GrossOilRockVolume = GrossRockVolume * OilProportionPercentSample;
            GrossGasRockVolume = GrossRockVolume - GrossOilRockVolume;

            HCColumnHeight = ColumnHeightSample;
            ProductiveArea = GetProdAreaColumnHeight(TopReservoir, colHeightTop);

            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;

            // The contacts follow the oil proportion value: 1 means oil only, 0 means gas only,
            // and any value between adds a gas-oil contact from GetContact.
            if (OilProportionPercentSample == 1)
            {
                OilWaterContact = colHeightTop;
            }
            else if (OilProportionPercentSample == 0)
            {
                GasWaterContact = colHeightTop;
            }
            else if (OilProportionPercentSample > 0 && OilProportionPercentSample < 1)
            {
                GasOilContact = GetContact(colHeightTop, GrossGasRockVolume);
                OilWaterContact = colHeightTop;
            }

            if (MainMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth)
            {
                _GrossIntervalSample = GetGrossInterval(minDepth, colHeightTop);
            }

            double temp0;

            if (HCColumnHeight < GrossIntervalSample)
                temp0 = HCColumnHeight;
            else
                temp0 = GrossIntervalSample;

            // Here the 0.999 cap runs before the one-step check, so a one-step column ends at 0.5
            // whatever the ratio.
            GeometricCorrectionFactor = GrossRockVolume / (temp0 * ProductiveArea);

            if (GeometricCorrectionFactor > 1)
                GeometricCorrectionFactor = 0.999;

            if (stepThickness == Math.Abs(minDepth - colHeightTop))
                GeometricCorrectionFactor = 0.5;

            NetReservoir = GrossIntervalSample * NetToGrossSample;
            NetPay = NetRockVolume / ProductiveArea;
            PercentFill = HCColumnHeight / (minDepth - maxDepth);
            // Net over gross equals NetToGrossSample unless the gross volume is 0, in which case
            // the result is NaN.
            NetToGrossRatio = NetRockVolume / GrossRockVolume;
            OilProportion = OilProportionPercentSample;
            GrossPay = Math.Min(GrossIntervalSample, HCColumnHeight);
            AvgGrossPay = GrossPay * GeometricCorrectionFactor;
        }

        /// <summary>
        /// Contacts with a column-height fraction. The oil-water contact sample is clamped between
        /// the crest and the spill depth and kept at least one step below the crest, and
        /// HCColumnHeight is its positive gap to the crest. Two integrations from the crest give
        /// the gross volume over the whole column and the gross gas volume over (1 -
        /// ColumnHeightPercentSample) of it; oil is the difference.
        /// </summary>
        private void SetResultsContactsColumnHeightPercent()
        {
            double targetBase = 0;

            if (OilWaterContactSample > MaxSpillPointDepth)
            {
                _OilWaterContactSample = MaxSpillPointDepth;
            }
            if (OilWaterContactSample < ExtrapolatedTopDepth)
            {
                _OilWaterContactSample = ExtrapolatedTopDepth;
            }

            // Limit volume integration to column heights greater than a numerical integration step
            if((OilWaterContactSample - ExtrapolatedTopDepth) < stepThickness)
            {
                OilWaterContactSample = ExtrapolatedTopDepth + stepThickness;
            }

            HCColumnHeight = OilWaterContactSample - ExtrapolatedTopDepth;

            double targetColHeightTop = ColumnHeightPercentSample * HCColumnHeight;
            double targetColHeightBase = HCColumnHeight - targetColHeightTop;

            // GRV Top
            targetBase = -1 * ExtrapolatedTopDepth - HCColumnHeight;
            // With a crest at 950, a contact at 1100 and a fraction of 0.25, the column is 150.
            // The gross volume is integrated down to -1100, and the gas volume down to -950 -
            // 112.5 = -1062.5.
            GrossRockVolume = GetIntegratedReservoirVolume(minDepth, targetBase);
            // GRV Base
            targetBase = -1 * ExtrapolatedTopDepth - targetColHeightBase;
            GrossGasRockVolume = GetIntegratedReservoirVolume(minDepth, targetBase);

            GrossOilRockVolume = GrossRockVolume - GrossGasRockVolume;
            OilProportion = GrossOilRockVolume / GrossRockVolume;
            NetRockVolume = GrossRockVolume * NetToGrossSample;
            NetOilRockVolume = GrossOilRockVolume * NetToGrossSample;
            NetGasRockVolume = GrossGasRockVolume * NetToGrossSample;

            targetBase = -1 * ExtrapolatedTopDepth - HCColumnHeight;
            ProductiveArea = GetProdAreaColumnHeight(TopReservoir, targetBase);

            if (MainMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth)
            {
                // ProductiveArea is truncated to an int before the inverse lookup. For areas that
                // grow with depth, the depth used for the gross interval therefore sits at or just
                // above the contact.
                double topDepth = GetProdAreaDepth(TopReservoir, (int)ProductiveArea);
                GrossIntervalSample = GetGrossInterval(minDepth, topDepth);
            }

            double effectiveHeight;

            if (HCColumnHeight < GrossIntervalSample)
                effectiveHeight = HCColumnHeight;
            else
                effectiveHeight = GrossIntervalSample;

            GeometricCorrectionFactor = GrossRockVolume / (effectiveHeight * ProductiveArea);

            if (GeometricCorrectionFactor > 1)
                GeometricCorrectionFactor = 0.999;

            NetReservoir = GrossIntervalSample * NetToGrossSample;
            NetPay = NetRockVolume / ProductiveArea;
            PercentFill = HCColumnHeight / (minDepth - maxDepth);
            NetToGrossRatio = NetRockVolume / GrossRockVolume;
            GrossPay = Math.Min(GrossIntervalSample, HCColumnHeight);
            AvgGrossPay = GrossPay * GeometricCorrectionFactor;
            NetToGrossRatio = NetToGrossSample;
            OilWaterContact = OilWaterContactSample;
            // The reported gas-oil contact is positive: 950 + 0.25 * 150 = 987.5 in the example
            // above.
            GasOilContact = (OilWaterContactSample - Math.Abs(ExtrapolatedTopDepth)) * ColumnHeightPercentSample + Math.Abs(ExtrapolatedTopDepth);
            GasWaterContact = 0;
        }

        /// <summary>
        /// Contacts sample on an area-depth table. The samples are made positive, an inverted
        /// gas-oil contact is redrawn, and each sample is clamped into the crest-to-spill range.
        /// Volumes are then integrated from the crest: to the oil-water contact for oil only, to
        /// the gas-water contact for gas only, and for oil and gas, gas down to the gas-oil contact
        /// and oil from there to the oil-water contact.
        /// </summary>
        private void SetResultsSampleContacts()
        {            
            double gasRockVolume = 0;
            double oilRockVolume = 0;
                        
            OilWaterContactSample = Math.Abs(OilWaterContactSample);
            GasOilContactSample = Math.Abs(GasOilContactSample);
            GasWaterContactSample = Math.Abs(GasWaterContactSample);

            if (GasOilContactSample > OilWaterContactSample && ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                if (GasOilContactSample == 0 && OilWaterContactSample == 0) return;
                SetNewOilGasSample();
            }

            // These clamps write backing fields and raise no notification, while the absolute
            // values above went through the setters.
            if (OilWaterContactSample > MaxSpillPointDepth) _OilWaterContactSample = MaxSpillPointDepth;
            if (GasWaterContactSample > MaxSpillPointDepth) _GasWaterContactSample = MaxSpillPointDepth;
            if (GasOilContactSample > MaxSpillPointDepth) _GasOilContactSample = MaxSpillPointDepth;

            if (OilWaterContactSample < ExtrapolatedTopDepth) _OilWaterContactSample = ExtrapolatedTopDepth;
            if (GasWaterContactSample < ExtrapolatedTopDepth) _GasWaterContactSample = ExtrapolatedTopDepth;
            if (GasOilContactSample < ExtrapolatedTopDepth) _GasOilContactSample = ExtrapolatedTopDepth;

            // The positive contact depths become negative working depths, so 1100 becomes -1100
            // against a minDepth of -950.
            double targetTop = -Math.Abs(OilWaterContactSample);
            double targetBase = -Math.Abs(GasWaterContactSample);
            double targetOilGas = -Math.Abs(GasOilContactSample);

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                if (stepThickness > Math.Abs(minDepth - targetTop)) targetTop = minDepth - stepThickness;
                oilRockVolume = GetIntegratedReservoirVolume(minDepth, targetTop);
            }
            
            if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                if (stepThickness > Math.Abs(minDepth - targetBase)) targetBase = minDepth - stepThickness;
                gasRockVolume = GetIntegratedReservoirVolume(minDepth, targetBase);
            }
            
            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                if (stepThickness > Math.Abs(minDepth - targetOilGas)) targetOilGas = minDepth - stepThickness;
                if (stepThickness > Math.Abs(minDepth - targetTop)) targetTop = minDepth - stepThickness;
                gasRockVolume = GetIntegratedReservoirVolume(minDepth, targetOilGas);
                // The oil integration starts at the gas-oil contact, so the gas and oil volumes
                // cover adjacent depth ranges.
                oilRockVolume = GetIntegratedReservoirVolume(targetOilGas, targetTop);                
            }

            // Rock Volumes
            NetOilRockVolume = oilRockVolume * NetToGrossSample;
            NetGasRockVolume = gasRockVolume * NetToGrossSample;
            NetRockVolume = NetGasRockVolume + NetOilRockVolume;

            GrossRockVolume = gasRockVolume + oilRockVolume;
            GrossOilRockVolume = oilRockVolume;
            GrossGasRockVolume = gasRockVolume;

            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;
            HCColumnHeight = 0;

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                HCColumnHeight = minDepth - targetTop;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                HCColumnHeight = minDepth - targetBase;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                HCColumnHeight = minDepth - targetTop;
            }

            double tempTarget = 0;

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                tempTarget = targetTop;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                tempTarget = targetBase;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                tempTarget = targetTop;
            }

            // tempTarget is the lowest contact for the product mix, and the productive area is
            // read there. A depth below every row yields 0, and a negative interpolation is raised
            // to 0.
            ProductiveArea = GetProdAreaContacts(TopReservoir, tempTarget);

            if (ProductiveArea < 0)
                ProductiveArea = 0;

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                OilWaterContact = targetTop;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                GasWaterContact = targetBase;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                OilWaterContact = targetTop;
                GasOilContact = targetOilGas;
            }
            
            if (MainMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth)
            {
                GrossIntervalSample = GetGrossInterval(minDepth, tempTarget);
            }

            double temp0;

            if (HCColumnHeight < GrossIntervalSample)
                temp0 = HCColumnHeight;
            else
                temp0 = GrossIntervalSample;

            GeometricCorrectionFactor = GrossRockVolume / (temp0 * ProductiveArea);

            // A zero productive area with a zero volume gives 0 / 0, and that NaN becomes 0. A
            // positive volume over a zero area gives infinity instead, which the cap turns into
            // 0.999.
            if (double.IsNaN(GeometricCorrectionFactor))
                GeometricCorrectionFactor = 0;

            if (GeometricCorrectionFactor > 1)
                GeometricCorrectionFactor = 0.999;

            if (stepThickness == Math.Abs(minDepth - targetTop))
                GeometricCorrectionFactor = 0.5;

            NetReservoir = GrossIntervalSample * NetToGrossSample;

            NetPay = NetRockVolume / ProductiveArea;

            if(double.IsNaN(NetPay))
            {
                NetPay = 0;
            }

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                PercentFill = (minDepth - targetTop) / (minDepth - maxDepth);
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                PercentFill = (minDepth - targetBase) / (minDepth - maxDepth);
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                PercentFill = (minDepth - targetTop) / (minDepth - maxDepth);
            }

            // A zero oil volume sets OilProportion to 1 instead of dividing; otherwise it is the
            // oil share of the gross volume.
            if(GrossOilRockVolume == 0)
            {
                OilProportion = 1;
            }
            else
            {
                OilProportion = GrossOilRockVolume / GrossRockVolume;
            }

            NetToGrossRatio = NetToGrossSample;
            GrossPay = Math.Min(GrossIntervalSample, HCColumnHeight);
            AvgGrossPay = GrossPay * GeometricCorrectionFactor;
        }

        /// <summary>
        /// Percent-fill sample on an area-depth table. After any complex-trap mapping, the fill is
        /// raised to at least the fraction that one depth unit makes of the trap height. The
        /// contact is then placed that fraction of the trap height below the crest, and the
        /// volumes, contacts and ratios follow as in the other writers.
        /// </summary>
        private void SetResultsSamplePercentFill()
        {
            if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
            {
                _PercentFillSample = ComplexTrap.GetComplexTrap(PercentFillSample);
            }

            // The expression simplifies to 1 / (minDepth - maxDepth). With minDepth -950 and
            // maxDepth -1200, that is 1 / 250 = 0.004, a column of one depth unit.
            double minPercentFillValue = -1 * (1 / (-1 * minDepth + maxDepth));
            if(PercentFillSample < minPercentFillValue)
            {
                PercentFillSample = minPercentFillValue;
            }

            // A fill of 0.4 gives a target depth of -950 - 0.4 * 250 = -1050.
            double rockVolumeTargetDepth = minDepth - PercentFillSample * (minDepth - maxDepth);
            double tempGRV = GetIntegratedReservoirVolume(minDepth, rockVolumeTargetDepth);

            NetRockVolume = tempGRV * NetToGrossSample;
            NetOilRockVolume = NetRockVolume * OilProportionPercentSample;
            NetGasRockVolume = NetRockVolume - NetOilRockVolume;

            GrossRockVolume = tempGRV;
            GrossOilRockVolume = GrossRockVolume * OilProportionPercentSample;
            GrossGasRockVolume = GrossRockVolume - GrossOilRockVolume;

            HCColumnHeight = minDepth - rockVolumeTargetDepth;
            ProductiveArea = GetProdAreaPercentFill(TopReservoir, rockVolumeTargetDepth);

            OilWaterContact = 0;
            GasWaterContact = 0;
            GasOilContact = 0;

            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(Products))
            {
                OilWaterContact = rockVolumeTargetDepth;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(Products))
            {
                GasWaterContact = rockVolumeTargetDepth;
            }
            else if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(Products))
            {
                OilWaterContact = rockVolumeTargetDepth;
                // The gas-oil contact again comes from GetContact: the first depth where the
                // running volume from the crest exceeds the gross gas volume.
                GasOilContact = GetContact(rockVolumeTargetDepth, GrossGasRockVolume);
            }

            if (MainMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth)
            {
                _GrossIntervalSample = GetGrossInterval(minDepth, rockVolumeTargetDepth);
            }

            double temp0;

            if (HCColumnHeight < GrossIntervalSample)
                temp0 = HCColumnHeight;
            else
                temp0 = GrossIntervalSample;

            GeometricCorrectionFactor = GrossRockVolume / (temp0 * ProductiveArea);

            if (GeometricCorrectionFactor > 1)
                GeometricCorrectionFactor = 0.999;

            if (stepThickness == Math.Abs(minDepth - rockVolumeTargetDepth))
                GeometricCorrectionFactor = 0.5;

            NetReservoir = GrossIntervalSample * NetToGrossSample;
            NetPay = NetRockVolume / ProductiveArea;
            NetToGrossRatio = NetRockVolume / GrossRockVolume;

            PercentFill = PercentFillSample;
            OilProportion = OilProportionPercentSample;

            GrossPay = Math.Min(GrossIntervalSample, HCColumnHeight);
            AvgGrossPay = GrossPay * GeometricCorrectionFactor;
        }
        #endregion
        
        #region UTILITIES

        // Helper functions for the extrapolated crestal depth
        private double GetExtrapolatedCrestalDepth(List<AvDAreaDepthPair> list)
        {
            // Runs on positive depths ordered shallow to deep, before the sign is applied. If any
            // row has zero area, it returns the depth at index (zero-area count - 1), which is the
            // deepest zero-area row when those rows lead the list. Otherwise it extends the line
            // through the first two rows down to zero area: rows (100,1000) and (300,1100) give
            // floor(1000 - 100 * 100 / 200) = 950.
            int zeros = -1;
            foreach (AvDAreaDepthPair item in list)
                if (item.Area == 0) zeros++;

            if (zeros >= 0) return list[zeros].Depth;

            double topArea0 = list[0].Area, topArea1 = list[1].Area, topDepth0 = list[0].Depth, topDepth1 = list[1].Depth;

            if (topArea0 == topArea1) topArea0 -= stepThickness; // Set to avoid division by zero                                     

            // Extrapolate
            double result = Math.Floor(topDepth0 - topArea0 * (topDepth1 - topDepth0) / (topArea1 - topArea0));    // Used floor to get consist top results with XLS

            // If flooring lands on the first row's depth, the crest moves one step shallower, so
            // the crest row and the first row never share a depth.
            if (result == topDepth0)
                result -= stepThickness;

            return result;
        }

        /// <summary>
        /// Applies the same zero-row rule and the same straight-line extrapolation to GRV values,
        /// without flooring. AvDGRVMethod floors the absolute value of the result.
        /// </summary>
        private double GetExtrapolatedCrestalDepth(List<AvDGRVDepthPair> list)
        {
            // Handle depths with GRV = zero
            int zeros = -1;
            foreach (AvDGRVDepthPair item in list)
                if (item.GRV == 0) ++zeros;

            if (zeros >= 0)
            {
                return list[zeros].Depth;
            }

            double topArea0 = list[0].GRV, topArea1 = list[1].GRV, topDepth0 = list[0].Depth, topDepth1 = list[1].Depth;

            if (topArea0 == topArea1) topArea0 -= stepThickness; // Set to avoid division by zero             

            // Extrapolate
            return topDepth0 - topArea0 * (topDepth1 - topDepth0) / (topArea1 - topArea0);
        }

        /// <summary>
        /// Returns the factor that makes depths negative and decreasing downward. It gives 1 when
        /// the list already is so: the first depth is non-negative and the last negative, or both
        /// are negative and the last is deeper. It gives -1 when the last depth is positive and
        /// greater than a non-negative first depth, and 0 otherwise, for example when the first and
        /// last depths are equal. It also stores the first and last depths in topDepth and
        /// bottomDepth.
        /// </summary>
        private int GetSignOfDepths(List<AvDAreaDepthPair> list)
        {
            topDepth = list.First().Depth;
            bottomDepth = list.Last().Depth;

            if (topDepth > 0 && bottomDepth < 0)
            {
                return 1;   // Invert numbers by 1
            }
            else if (topDepth < 0 && bottomDepth < 0 && bottomDepth < topDepth)
            {
                return 1;
            }
            else if (topDepth > 0 && bottomDepth > 0 && bottomDepth > topDepth)
            {
                return -1;  // Invert numbers by -1
            }
            else if (topDepth == 0 && bottomDepth > 0 )
            {
                return -1;
            }
            else if (topDepth == 0 && bottomDepth < 0)
            {
                return 1; 
            }            

            return 0;
        }

        /// <summary>
        /// Applies the same sign rules to GRV rows, and likewise stores the first and last depths.
        /// </summary>
        private int GetSignOfDepths(List<AvDGRVDepthPair> list)
        {
            topDepth = list.First().Depth;
            bottomDepth = list.Last().Depth;

            if (topDepth > 0 && bottomDepth < 0)
            {
                return 1;   // Invert numbers by 1
            }
            else if (topDepth < 0 && bottomDepth < 0 && bottomDepth < topDepth)
            {
                return 1;
            }
            else if (topDepth > 0 && bottomDepth > 0 && bottomDepth > topDepth)
            {
                return -1;  // Invert numbers by -1
            }
            else if (topDepth == 0 && bottomDepth > 0)
            {
                return -1;
            }
            else if (topDepth == 0 && bottomDepth < 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Redraws the gas-oil contact sample from GasOilContactParameters. A copy of the
        /// parameters is transferred into a new base distribution, chosen by the VirtualType of
        /// GetDeepestBase(). Both that base and a spiking wrapper have their maximum set to
        /// OilWaterContactSample - 1, for example 1099 for a contact at 1100. One value is drawn
        /// with the generator seeded from OverlappingContactsRoll and written to the backing field
        /// without notification.
        /// </summary>
        private void SetNewOilGasSample()
        {
            if (GasOilContactParameters == null)
                return;

            var rand = new System.Random((int)(OverlappingContactsRoll * 10000));
            var mapping = new DistributionMapping();

            // Lognormal inputs are rebuilt as a P99P01 lognormal whose Value2 is set to the cap.
            if (GasOilContactParameters.GetDeepestBase().VirtualType == LognormalParameters.WithMeanPercentileRatio.Key ||
                GasOilContactParameters.GetDeepestBase().VirtualType == LognormalParameters.WithMuSigma.Key ||
                GasOilContactParameters.GetDeepestBase().VirtualType == LognormalParameters.WithPercentileMean.Key ||
                GasOilContactParameters.GetDeepestBase().VirtualType == LognormalParameters.WithPercentiles.Key ||
                GasOilContactParameters.GetDeepestBase().VirtualType == LognormalParameters.WithPercentiles.P99P01.Key)
            {
                var newOilGasSpikedRVP = new SpikingDistributionParameters<LognormalParameters.WithPercentiles.P99P01>();
                newOilGasSpikedRVP.BaseDistribution = new LognormalParameters.WithPercentiles.P99P01();
                GasOilContactParameters.Copy().TransferTo(newOilGasSpikedRVP.BaseDistribution);
                newOilGasSpikedRVP.BaseDistribution.Value2 = OilWaterContactSample - 1;
                newOilGasSpikedRVP.Maximum = OilWaterContactSample - 1;
                mapping.Parameters = newOilGasSpikedRVP;                

                _GasOilContactSample = DistributionMapExtensions.GetDistribution(mapping, null, rand).Sample();
            }
            else if (GasOilContactParameters.GetDeepestBase().VirtualType == NormalParameters.WithMeanStdDev.Key ||
                    GasOilContactParameters.GetDeepestBase().VirtualType == NormalParameters.WithMeanVar.Key ||
                    GasOilContactParameters.GetDeepestBase().VirtualType == NormalParameters.WithPercentileMean.Key ||
                    GasOilContactParameters.GetDeepestBase().VirtualType == NormalParameters.WithPercentiles.Key)
            {
                // Normal inputs, triangular inputs and any type not listed go through the same
                // P99P01 lognormal construction as the lognormal case.
                var newOilGasSpikedRVP = new SpikingDistributionParameters<LognormalParameters.WithPercentiles.P99P01>();
                newOilGasSpikedRVP.BaseDistribution = new LognormalParameters.WithPercentiles.P99P01();
                GasOilContactParameters.Copy().TransferTo(newOilGasSpikedRVP.BaseDistribution);
                newOilGasSpikedRVP.BaseDistribution.Value2 = OilWaterContactSample - 1;
                newOilGasSpikedRVP.Maximum = OilWaterContactSample - 1;
                mapping.Parameters = newOilGasSpikedRVP;
                _GasOilContactSample = DistributionMapExtensions.GetDistribution(mapping, null, rand).Sample();
            }
            else if (GasOilContactParameters.GetDeepestBase().VirtualType == BetaPertParameters.Key)
            {
                // Beta-PERT keeps its own type and has its Maximum capped, while beta inputs use
                // the percentile form with Value2 capped.
                var newOilGasSpikedRVP = new SpikingDistributionParameters<BetaPertParameters>();
                newOilGasSpikedRVP.BaseDistribution = new BetaPertParameters();
                GasOilContactParameters.Copy().TransferTo(newOilGasSpikedRVP.BaseDistribution);
                newOilGasSpikedRVP.BaseDistribution.Maximum = OilWaterContactSample - 1;
                newOilGasSpikedRVP.Maximum = OilWaterContactSample - 1;
                mapping.Parameters = newOilGasSpikedRVP;
                _GasOilContactSample = DistributionMapExtensions.GetDistribution(mapping, null, rand).Sample();
            }
            else if (GasOilContactParameters.GetDeepestBase().VirtualType == BetaParameters.WithAlphaBeta.Key ||
                     GasOilContactParameters.GetDeepestBase().VirtualType == BetaParameters.WithPercentiles.Key)
            {
                var newOilGasSpikedRVP = new SpikingDistributionParameters<BetaParameters.WithPercentiles>();
                newOilGasSpikedRVP.BaseDistribution = new BetaParameters.WithPercentiles();
                GasOilContactParameters.Copy().TransferTo(newOilGasSpikedRVP.BaseDistribution);
                newOilGasSpikedRVP.BaseDistribution.Value2 = OilWaterContactSample - 1;
                newOilGasSpikedRVP.Maximum = OilWaterContactSample - 1;
                mapping.Parameters = newOilGasSpikedRVP;
                _GasOilContactSample = DistributionMapExtensions.GetDistribution(mapping, null, rand).Sample();
            }
            else if (GasOilContactParameters.GetDeepestBase().VirtualType == TriangularParameters.Key)
            {
                var newOilGasSpikedRVP = new SpikingDistributionParameters<LognormalParameters.WithPercentiles.P99P01>();
                newOilGasSpikedRVP.BaseDistribution = new LognormalParameters.WithPercentiles.P99P01();
                GasOilContactParameters.Copy().TransferTo(newOilGasSpikedRVP.BaseDistribution);
                newOilGasSpikedRVP.BaseDistribution.Value2 = OilWaterContactSample - 1;
                newOilGasSpikedRVP.Maximum = OilWaterContactSample - 1;
                mapping.Parameters = newOilGasSpikedRVP;
                _GasOilContactSample = DistributionMapExtensions.GetDistribution(mapping, null, rand).Sample();
            }
            else if (GasOilContactParameters.GetDeepestBase().VirtualType == UniformParameters.WithMinMax.Key ||
                     GasOilContactParameters is UniformParameters.WithPercentiles)
            {
                // Uniform inputs are matched either by their deepest base type or by the
                // parameters being UniformParameters.WithPercentiles themselves, and they are
                // capped the same way. If the cap falls below the wrapper's Minimum, the contact
                // is set to 0 instead of being drawn.
                var newOilGasSpikedRVP = new SpikingDistributionParameters<UniformParameters.WithMinMax>();
                newOilGasSpikedRVP.BaseDistribution = new UniformParameters.WithMinMax();
                GasOilContactParameters.Copy().TransferTo(newOilGasSpikedRVP.BaseDistribution);
                newOilGasSpikedRVP.BaseDistribution.Maximum = OilWaterContactSample - 1;
                newOilGasSpikedRVP.Maximum = OilWaterContactSample - 1;

                mapping.Parameters = newOilGasSpikedRVP;
                if (newOilGasSpikedRVP.Maximum < newOilGasSpikedRVP.Minimum)
                {
                    _GasOilContactSample = 0;
                }
                else
                {
                    _GasOilContactSample = DistributionMapExtensions.GetDistribution(mapping, null, rand).Sample();
                }                
            }
            else
            {
                var newOilGasSpikedRVP = new SpikingDistributionParameters<LognormalParameters.WithPercentiles.P99P01>();
                newOilGasSpikedRVP.BaseDistribution = new LognormalParameters.WithPercentiles.P99P01();
                GasOilContactParameters.Copy().TransferTo(newOilGasSpikedRVP.BaseDistribution);
                newOilGasSpikedRVP.BaseDistribution.Value2 = OilWaterContactSample - 1;
                newOilGasSpikedRVP.Maximum = OilWaterContactSample - 1;
                mapping.Parameters = newOilGasSpikedRVP;
                _GasOilContactSample = DistributionMapExtensions.GetDistribution(mapping, null, rand).Sample();
            }
        }
        #endregion  

        #region OBSERVABLE LISTS MANIPULATION METHODS

        /// <summary>
        /// Copies the top reservoir inputs into the top and base inputs when those are empty.
        /// </summary>
        /// <seealso cref="CopyTopFromTopAndBase"/>
        /// <seealso cref="SetBaseFromTopAndBase"/>        
        public void CopyTop()
        {
            // Seeds the top-and-base table from the top table only when it is empty. Each top pair
            // becomes the first pair of a row, and the base pair is left at 0, 0, which
            // SetBaseFromTopAndBase then skips.
            if (this.TopAndBaseReservoirInputs.Count == 0)
            {
                for (int i = 0; i < this.TopReservoirInputs.Count; i++)
                {
                    this.TopAndBaseReservoirInputs.Add(new AvDAreaDepthPairSet(this.TopReservoirInputs[i].Area, this.TopReservoirInputs[i].Depth, 0, 0));
                }
            }
        }

        /// <summary>
        /// Works in the reverse direction: it fills an empty top table from the first pairs of the
        /// top-and-base rows and leaves a non-empty top table alone.
        /// </summary>
        public void CopyTopFromTopAndBase()
        {
            if (this.TopReservoirInputs.Count == 0)
            {
                for (int i = 0; i < this.TopAndBaseReservoirInputs.Count; i++)
                {
                    this.TopReservoirInputs.Add(new AvDAreaDepthPair(this.TopAndBaseReservoirInputs[i].Area1, this.TopAndBaseReservoirInputs[i].Depth1));
                }
            }
        }

        /// <summary>
        /// Rebuilds the base working list from rows whose base area and base depth are both
        /// non-zero. A zero-area base crest row is therefore dropped, and the crest is extrapolated
        /// later.
        /// </summary>
        public void SetBaseFromTopAndBase()
        {
            BaseReservoir.Clear();

            if (this.TopAndBaseReservoirInputs.Count == 0)
                return;

            foreach (AvDAreaDepthPairSet pair in this.TopAndBaseReservoirInputs)
            {
                if (pair.Area2 != 0 && pair.Depth2 != 0)
                    BaseReservoir.Add(new AvDAreaDepthPair(pair.Area2, pair.Depth2));
            }
        }

        /// <summary>
        /// Rebuilds the top working list from rows whose top area or top depth is non-zero, then
        /// collapses all zero-area rows into one. They are removed, and the last of them in input
        /// order goes back at the front as the crest, so rows (0,900), (0,950), (100,1000) give
        /// (0,950), (100,1000).
        /// </summary>
        public void SetTopFromTopAndBase()
        {
            TopReservoir.Clear();

            if (this.TopAndBaseReservoirInputs.Count == 0)
                return;

            foreach (AvDAreaDepthPairSet pair in this.TopAndBaseReservoirInputs)
            {
                if (pair.Area1 != 0 || pair.Depth1 != 0)
                    TopReservoir.Add(new AvDAreaDepthPair(pair.Area1, pair.Depth1));
            }
            
            if (TopReservoir.Any(x => x.Area == 0))
            {
                var tempZeroAreaDepthList = TopReservoir.Where(x => x.Area == 0).Select(x => x).ToList();
                TopReservoir.RemoveAll(x => x.Area == 0);
                TopReservoir.Insert(0, tempZeroAreaDepthList.Last());
            }
            
        }        
        #endregion

        /// <summary>
        /// Sorts ascending by depth in place. With positive input depths this orders the rows from
        /// shallow to deep, which the extrapolation and the later lookups rely on.
        /// </summary>
        private void SortAvDInputsByDepth(List<AvDAreaDepthPair> list)
        {
            // Lambda expression to sort by depth in AvDInputs
            list.Sort((x, y) => x.Depth.CompareTo(y.Depth));
        }

        private void SortAvDGRVInputsByDepth(List<AvDGRVDepthPair> list)
        {
            // Lambda expression to sort by depth in AvDInputs
            list.Sort((x, y) => x.Depth.CompareTo(y.Depth));
        }

        #region UNIT CONVERTION FACTORS

        /// <summary>
        /// Sets all four unit-dependent values from GlobalOptions. A unit outside the listed cases
        /// gives 0; for stepThickness that would keep the integration loops from advancing, and for
        /// volumeConversionFactor it would divide by zero during conversion.
        /// </summary>
        private void SetUnits()
        {
            volumeConversionFactor = GetVolumeConversionFactor(GlobalOptions.RockVolumeUnits);
            areaConversionFactor = GetAreaConversionFactor(GlobalOptions.AreaUnits);
            depthConversionFactor = GetDepthConversionFactor(GlobalOptions.DepthAndThicknessUnits);
            // The slice is 1 for feet and 0.25 for metres. It is the step used by every
            // integration and by the one-step clamps in the writers.
            stepThickness = GetIntegrationSliceThickness(GlobalOptions.DepthAndThicknessUnits);
        }

        /// <summary>
        /// Acres, feet and acre-feet each map to 1, so the other factors scale relative to those
        /// units.
        /// </summary>
        private double GetAreaConversionFactor(ProspectUnitsTypes.AreaUnits areaOption)
        {
            switch (areaOption)
            {
                case ProspectUnitsTypes.AreaUnits.SquareKm:
                    return 247.1054;
                case ProspectUnitsTypes.AreaUnits.Acres:
                    return 1.0;
                case ProspectUnitsTypes.AreaUnits.Hectares:
                    return 2.471054;
            }

            return 0;
        }

        private double GetDepthConversionFactor(ProspectUnitsTypes.DepthAndThicknessUnits depthOption)
        {
            switch (depthOption)
            {
                case ProspectUnitsTypes.DepthAndThicknessUnits.Feet:
                    return 1.0;
                case ProspectUnitsTypes.DepthAndThicknessUnits.Metres:
                    return 3.2808399;
            }

            return 0;
        }

        private double GetVolumeConversionFactor(ProspectUnitsTypes.RockVolumeUnits volumeOption)
        {
            switch (volumeOption)
            {
                case ProspectUnitsTypes.RockVolumeUnits.AcreFeet:
                    return 1;
                case ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet:
                    return 1000;
                case ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres:
                    return 0.81071;
                case ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres:
                    return 810.71;
                case ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres:
                    return 810710;
            }

            return 0;
        }

        private double GetIntegrationSliceThickness(ProspectUnitsTypes.DepthAndThicknessUnits depthOption)
        {
            switch (depthOption)
            {
                case ProspectUnitsTypes.DepthAndThicknessUnits.Feet:
                    return 1.0;
                case ProspectUnitsTypes.DepthAndThicknessUnits.Metres:
                    return 0.25;
            }

            return 0;
        }
        #endregion

        #region MODEL PROPERTIES

        /// <summary>
        /// This scratch state is written by the method calls and read by the writers. topDepth and
        /// bottomDepth come from GetSignOfDepths, minDepth is the signed crest, maxDepth the signed
        /// deepest row, and MaxArea the largest area or GRV. None of it is serialized or copied.
        /// </summary>
        private double topDepth;
        private double bottomDepth;
        private double minDepth = 0;
        private double maxDepth = 0;
        private double MaxArea = 0;

        /// <summary>
        /// The conversion factors and the slice thickness start at 0 and have meaning only after
        /// SetUnits has run.
        /// </summary>
        private double volumeConversionFactor = 0;
        private double areaConversionFactor = 0;
        private double depthConversionFactor = 0;
        private double stepThickness = 0;

        /// <summary>
        /// These are the sign factors from GetSignOfDepths for the top, base and GRV surfaces, each
        /// -1, 1 or 0.
        /// </summary>
        private int invertDepthsCorrectionFactorTop;
        private int invertDepthsCorrectionFactorBase;
        private int invertDepthsCorrectionFactorGRV;
        #endregion

        #region INotifyPropertyChanged methods

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each read returns a new delegate that raises PropertyChanged with this model as the
        /// sender; the null-conditional call makes it do nothing when there are no subscribers.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get { return args => PropertyChanged?.Invoke(this, args); }
        }
        #endregion

        #region IRockVolumeModel
        /// <summary>
        /// Two models are equal when their OilProportion values are equal, and no other field takes
        /// part. GetHashCode hashes only that value, so equal models hash alike.
        /// </summary>
        public bool Equals(AreaVsDepthRockVolumeModel other)
        {
            if (other is null)
                return false;

            return other.OilProportion == this.OilProportion;
        }

        public override bool Equals(object obj) => Equals(obj as AreaVsDepthRockVolumeModel);

        public override int GetHashCode()
        {
            int hashCode = -2128831035;
            hashCode = hashCode * 16777619 ^ this.OilProportion.GetHashCode();

            return hashCode;
        }

        public static bool operator ==(AreaVsDepthRockVolumeModel lhs, AreaVsDepthRockVolumeModel rhs)
        {
            // Two nulls compare equal and a single null compares unequal, through Object.Equals;
            // otherwise the typed Equals decides.
            if (lhs is null || rhs is null) return Object.Equals(lhs, rhs);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(AreaVsDepthRockVolumeModel lhs, AreaVsDepthRockVolumeModel rhs) => !(lhs == rhs);

        /// <summary>
        /// The interface Copy forwards to the typed Copy below.
        /// </summary>
        IRockVolumeModel IRockVolumeModel.Copy() { return Copy(); }

        /// <summary>
        /// Will return an equivalent copy of this model.
        /// </summary>
        /// <returns><see cref="AreaVsDepthRockVolumeModel"/></returns>
        /// <seealso cref="IRockVolumeModel.Copy"/>
        public AreaVsDepthRockVolumeModel Copy()
        {
            // Builds a new model through the property setters. It copies the result and sample
            // values, deep-copies Options, GlobalOptions, Products and ComplexTrap, and shares
            // GasOilContactParameters by reference. BaseReservoirInputs, the working lists and the
            // private scratch fields are not carried over, so the copy must run Calculate before
            // its derived state is used.
            AreaVsDepthRockVolumeModel rvm = new AreaVsDepthRockVolumeModel
            {
                // Model results
                NetRockVolume = NetRockVolume,
                NetOilRockVolume = NetOilRockVolume,
                NetGasRockVolume = NetGasRockVolume,
                GrossRockVolume = GrossRockVolume,
                GrossOilRockVolume = GrossOilRockVolume,
                GrossGasRockVolume = GrossGasRockVolume,
                HCColumnHeight = HCColumnHeight,
                ProductiveArea = ProductiveArea,
                GasOilContact = GasOilContact,
                GasWaterContact = GasWaterContact,
                OilWaterContact = OilWaterContact,
                GeometricCorrectionFactor = GeometricCorrectionFactor,
                NetReservoir = NetReservoir,
                NetPay = NetPay,
                PercentFill = PercentFill,
                OilProportion = OilProportion,
                NetToGrossRatio = NetToGrossRatio,

                // Sample inputs
                NetToGrossSample = NetToGrossSample,
                OilProportionPercentSample = OilProportionPercentSample,
                GrossIntervalSample = GrossIntervalSample,
                ProductiveAreaSample = ProductiveAreaSample,
                ColumnHeightSample = ColumnHeightSample,
                ColumnHeightPercentSample = ColumnHeightPercentSample,
                GasWaterContactSample = GasWaterContactSample,
                GasOilContactSample = GasOilContactSample,
                OilWaterContactSample = OilWaterContactSample,
                PercentFillSample = PercentFillSample,
                GrossRockVolumeSample = GrossRockVolumeSample,

                // Options
                Options = Options.Copy(),
                GlobalOptions = GlobalOptions.Copy(),
                
                // Flags
                MainMethod = MainMethod,

                // Hydrocarbon products
                Products = Products.Copy(),

                //Complex Trap
                ComplexTrap = ComplexTrap.Copy(),

                //Used for Plot Clicks
                IsComparable = IsComparable,
                OilPropP01 = OilPropP01,
                OilPropP10 = OilPropP10,
                OilPropP50 = OilPropP50,
                OilPropP90 = OilPropP90,
                OilPropP99 = OilPropP99,
                OilPropMean = OilPropMean,
                OilPropP10P90Ratio = OilPropP10P90Ratio,

                //Maximum Spill Point
                MaxSpillPointDepth = MaxSpillPointDepth,
                ExtrapolatedTopDepth = ExtrapolatedTopDepth,

                //Distributions for GOC
                GasOilContactParameters = GasOilContactParameters,
            };

            //  Observable lists
            rvm.TopReservoirInputs = new ReactiveList<AvDAreaDepthPair>() { ChangeTrackingEnabled = true };
            // Each observable input list is replaced with a fresh change-tracked list filled with
            // every row's Copy(), so the copy does not hold this model's row objects.
            foreach (AvDAreaDepthPair area in TopReservoirInputs)
                rvm.TopReservoirInputs.Add(area.Copy());

            rvm.TopAndBaseReservoirInputs = new ReactiveList<AvDAreaDepthPairSet>() { ChangeTrackingEnabled = true };
            foreach (AvDAreaDepthPairSet areaset in TopAndBaseReservoirInputs)
                rvm.TopAndBaseReservoirInputs.Add(areaset.Copy());

            rvm.GrvListInputs = new ReactiveList<AvDGRVDepthPair>() { ChangeTrackingEnabled = true };
            foreach (AvDGRVDepthPair grvPair in GrvListInputs)
                rvm.GrvListInputs.Add(grvPair.Copy());

            return rvm;
        }
        #endregion

    }
}
