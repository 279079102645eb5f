/*
 * Turns sampled inputs into one trial's rock-volume results. The properties ending in Sample hold
 * inputs drawn before the run; Calculate reads them according to Method, optionally passes the
 * volume through ComplexTrap, and writes the result properties that grids bind to. Result
 * properties carry JsonIgnore, so Newtonsoft.Json serialization keeps inputs and settings but
 * drops per-trial results. Oil-proportion percentiles, unit settings and flags are stored
 * alongside the inputs. Copy, Equals and GetHashCode let models be duplicated and compared, with
 * equality looking at only three result values.
 */
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Extensions;
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using MathNet.Numerics.LinearAlgebra;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    /// <summary>
    /// A special-purpose classed used to compute results of Net Rock Volume calculation.
    /// </summary>
    /// <seealso cref="IRockVolumeModel" />
    public class NetRockVolumeModel : IRockVolumeModel, IEquatable<NetRockVolumeModel>, INotifyPropertyChanged
    {
        #region Sample
        /// <summary>
        /// The direct net rock volume input, read only when Method is NRVDirect.
        /// </summary>
        private double _NetRockVolumeSample;
        public double NetRockVolumeSample
        {
            get => _NetRockVolumeSample;
            set => this.MutateAndNotify(ref _NetRockVolumeSample, value, RaisePropertyChanged);
        }

        /// <summary>
        /// The net-to-gross fraction read by the GRVNet2GrossPctFill path; Calculate replaces a
        /// zero here with 0.01.
        /// </summary>
        private double _NetToGrossRatioSample;
        public double NetToGrossRatioSample
        {
            get => _NetToGrossRatioSample;
            set => this.MutateAndNotify(ref _NetToGrossRatioSample, value, RaisePropertyChanged);
        }

        private double _PercentFillSample;
        public double PercentFillSample
        {
            get => _PercentFillSample;
            set => this.MutateAndNotify(ref _PercentFillSample, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Used as a fraction in Calculate: the oil share is volume × this value and the gas share
        /// is volume × (1 − this value), so 0.25 splits 400 into 100 and 300.
        /// </summary>
        private double _OilProportionPercentSample;
        public double OilProportionPercentSample
        {
            get => _OilProportionPercentSample;
            set => this.MutateAndNotify(ref _OilProportionPercentSample, value, RaisePropertyChanged);
        }

        private double _GrossRockVolumeSample;
        public double GrossRockVolumeSample
        {
            get => _GrossRockVolumeSample;
            set => this.MutateAndNotify(ref _GrossRockVolumeSample, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Stores the productive-area sample under the public name CrossCheckProductiveAreaSample;
        /// Calculate does not read it, and Copy carries it over.
        /// </summary>
        private double _ProductiveAreaSample;
        public double CrossCheckProductiveAreaSample
        {
            get => _ProductiveAreaSample;
            set => this.MutateAndNotify(ref _ProductiveAreaSample, value, RaisePropertyChanged);
        }
        #endregion

        #region Result

        // Because all of the above sample-based properties are calculated before the simulation is run,
        // the below properties are needed to store simulation results temporarily.
        // Thus, in the GridResults, we have to bind to the below properties
        // so that the results of the before probabilistic computation changes along the generation of new random values.

        private double _NetRockVolume;
        /// <summary>
        /// Set by Calculate on both paths; JsonIgnore keeps this per-trial value out of serialized
        /// output.
        /// </summary>
        [JsonIgnore]
        public double NetRockVolume
        {
            get => _NetRockVolume;
            set => this.MutateAndNotify(ref _NetRockVolume, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Written only on the GRVNet2GrossPctFill path, so after an NRVDirect run it keeps
        /// whatever value it had before.
        /// </summary>
        private double _GrossRockVolume;
        [JsonIgnore]
        public double GrossRockVolume
        {
            get => _GrossRockVolume;
            set => this.MutateAndNotify(ref _GrossRockVolume, value, RaisePropertyChanged);
        }

        /// <summary>
        /// The gross share assigned to oil, GrossRockVolume × OilProportionPercentSample;
        /// GrossGasRockVolume holds the remainder.
        /// </summary>
        private double _GrossOilRockVolume;
        [JsonIgnore]
        public double GrossOilRockVolume
        {
            get => _GrossOilRockVolume;
            set => this.MutateAndNotify(ref _GrossOilRockVolume, value, RaisePropertyChanged);
        }

        private double _GrossGasRockVolume;
        [JsonIgnore]
        public double GrossGasRockVolume
        {
            get => _GrossGasRockVolume;
            set => this.MutateAndNotify(ref _GrossGasRockVolume, value, RaisePropertyChanged);
        }

        private double _NetToGrossRatio;
        [JsonIgnore]
        public double NetToGrossRatio
        {
            get => _NetToGrossRatio;
            set => this.MutateAndNotify(ref _NetToGrossRatio, value, RaisePropertyChanged);
        }

        private double _PercentFill;
        [JsonIgnore]
        public double PercentFill
        {
            get => _PercentFill;
            set => this.MutateAndNotify(ref _PercentFill, value, RaisePropertyChanged);
        }

        private double _OilProportion;
        [JsonIgnore]
        public double OilProportion
        {
            get => _OilProportion;
            set => this.MutateAndNotify(ref _OilProportion, value, RaisePropertyChanged);
        }

        private double _NetOilRockVolume;
        [JsonIgnore]
        public double NetOilRockVolume
        {
            get => _NetOilRockVolume;
            set => this.MutateAndNotify(ref _NetOilRockVolume, value, RaisePropertyChanged);
        }

        private double _NetGasRockVolume;
        [JsonIgnore]
        public double NetGasRockVolume
        {
            get => _NetGasRockVolume;
            set => this.MutateAndNotify(ref _NetGasRockVolume, value, RaisePropertyChanged);
        }


        /// <summary>
        /// Not assigned by Calculate; it changes only through its setter or Copy.
        /// </summary>
        private double _NetPay;
        [JsonIgnore]
        public double NetPay
        {
            get => _NetPay;
            set => this.MutateAndNotify(ref _NetPay, value, RaisePropertyChanged);
        }
        #endregion

        /// <summary>
        /// Factors to acres, feet and acre-feet, filled by SetConversionFactors; they are plain
        /// fields, so they raise no notifications and Copy does not carry them over.
        /// </summary>
        private double volumeConversionFactor;
        private double areaConversionFactor;
        private double depthConversionFactor;

        #region Oil prop distribution info

        /// <summary>
        /// Percentile summary of the oil proportion distribution; Calculate does not read these
        /// values, and Copy carries each one across.
        /// </summary>
        private double _OilPropP99;
        public double OilPropP99
        {
            get => _OilPropP99;
            set => this.MutateAndNotify(ref _OilPropP99, value, RaisePropertyChanged);
        }

        private double _OilPropP90;
        public double OilPropP90
        {
            get => _OilPropP90;
            set => this.MutateAndNotify(ref _OilPropP90, value, RaisePropertyChanged);
        }

        private double _OilPropP50;
        public double OilPropP50
        {
            get => _OilPropP50;
            set => this.MutateAndNotify(ref _OilPropP50, value, RaisePropertyChanged);
        }

        private double _OilPropP10;
        public double OilPropP10
        {
            get => _OilPropP10;
            set => this.MutateAndNotify(ref _OilPropP10, value, RaisePropertyChanged);
        }

        private double _OilPropP01;
        public double OilPropP01
        {
            get => _OilPropP01;
            set => this.MutateAndNotify(ref _OilPropP01, value, RaisePropertyChanged);
        }

        private double _OilPropMean;
        public double OilPropMean
        {
            get => _OilPropMean;
            set => this.MutateAndNotify(ref _OilPropMean, value, RaisePropertyChanged);
        }

        private double _OilPropP10P90Ratio;
        public double OilPropP10P90Ratio
        {
            get => _OilPropP10P90Ratio;
            set => this.MutateAndNotify(ref _OilPropP10P90Ratio, value, RaisePropertyChanged);
        }

        #endregion


        // MODEL PROPERTIES

        /// <summary>
        /// Method of calculation - sets what inputs should be used.
        /// </summary>
        private NetRockVolumeMethod _Method = NetRockVolumeMethod.GRVNet2GrossPctFill;
        /// <summary>
        /// Defaults to GRVNet2GrossPctFill; any value other than NRVDirect or GRVNet2GrossPctFill
        /// makes Calculate leave every result property unchanged.
        /// </summary>
        public NetRockVolumeMethod Method
        {
            get => _Method;
            set => this.MutateAndNotify(ref _Method, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Starts as a new ComplexTrapModel; Calculate reads its Option on both paths, so it must
        /// not be null when Calculate runs.
        /// </summary>
        private ComplexTrapModel _ComplexTrap = new ComplexTrapModel();
        public ComplexTrapModel ComplexTrap
        {
            get => _ComplexTrap;
            set => this.MutateAndNotify(ref _ComplexTrap, value, RaisePropertyChanged);
        }

        /// <summary>
        /// UseAreaCrossCheck and ProductiveAreaNetPayCorrelation are stored and copied here but not
        /// read by Calculate.
        /// </summary>
        private bool _UseAreaCrossCheck;
        public bool UseAreaCrossCheck
        {
            get => _UseAreaCrossCheck;
            set => this.MutateAndNotify(ref _UseAreaCrossCheck, value, RaisePropertyChanged);
        }

        private double _ProductiveAreaNetPayCorrelation;
        public double ProductiveAreaNetPayCorrelation
        {
            get => _ProductiveAreaNetPayCorrelation;
            set => this.MutateAndNotify(ref _ProductiveAreaNetPayCorrelation, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Not included in Copy, so a copy always starts with false.
        /// </summary>
        private bool _DistributionUpdated;
        public bool DistributionUpdated
        {
            get => _DistributionUpdated;
            set => this.MutateAndNotify(ref _DistributionUpdated, value, RaisePropertyChanged);
        }

        private bool _IsComparable;
        public bool IsComparable
        {
            get => _IsComparable;
            set => this.MutateAndNotify(ref _IsComparable, value, RaisePropertyChanged);
        }

        // GLOBAL MODELS

        private ProspectUnitsModel _GlobalOptions = new ProspectUnitsModel();
        /// <summary>
        /// Unit settings read by SetConversionFactors to pick the area, depth and volume factors.
        /// </summary>
        public ProspectUnitsModel GlobalOptions
        {
            get => _GlobalOptions; 
            set => this.MutateAndNotify(ref _GlobalOptions, value, RaisePropertyChanged);
        }

        // MODEL METHODS

        public void Calculate()
        {
            // NRVDirect path: the net volume comes straight from its sample, is rescaled by
            // ComplexTrap only for ComplexTrap1 or ComplexTrap2, and is then split into oil and
            // gas. Gross values, NetToGrossRatio and PercentFill are left as they were.
            if (Method == NetRockVolumeMethod.NRVDirect)
            {
                NetRockVolume = NetRockVolumeSample;

                // Other options skip the trap, so the sample is used as drawn; GetComplexTrap
                // itself also returns its input unchanged when the trap's P99 equals its P01.
                if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                {
                    NetRockVolume = ComplexTrap.GetComplexTrap(NetRockVolumeSample);
                }

                NetOilRockVolume = NetRockVolume * this.OilProportionPercentSample;
                NetGasRockVolume = NetRockVolume * (1.0 - OilProportionPercentSample);

                OilProportion = OilProportionPercentSample;
            }

            if (Method == NetRockVolumeMethod.GRVNet2GrossPctFill)
            {
                // A zero ratio or fill would give a zero net volume. These lines raise it to 0.01
                // and write it back through the notifying sample setter, so the stored input
                // changes as well.
                if (this.NetToGrossRatioSample == 0.0)
                    this.NetToGrossRatioSample = 0.01;

                if (this.PercentFillSample == 0.0)
                    this.PercentFillSample = 0.01;

                GrossRockVolume = GrossRockVolumeSample;

                if (ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                {
                    GrossRockVolume = ComplexTrap.GetComplexTrap(GrossRockVolumeSample);
                }

                // The gas share is taken as the remainder, so GrossOilRockVolume +
                // GrossGasRockVolume equals GrossRockVolume.
                GrossOilRockVolume = GrossRockVolume * OilProportionPercentSample;
                GrossGasRockVolume = GrossRockVolume - GrossOilRockVolume;



                // Worked example: GRV 1000, ratio 0.5, fill 0.8 and oil proportion 0.25 give
                // NetRockVolume 400, NetOilRockVolume 100 and NetGasRockVolume 300.
                NetRockVolume = GrossRockVolume * NetToGrossRatioSample * PercentFillSample;
                NetOilRockVolume = NetRockVolume * OilProportionPercentSample;
                NetGasRockVolume = NetRockVolume * (1.0 - OilProportionPercentSample);
                // The final gas value is the remainder after oil, so the oil and gas net volumes
                // sum to NetRockVolume.
                NetGasRockVolume = NetRockVolume - NetOilRockVolume;

                // Copying the samples that were used into the result properties lets bindings show
                // the inputs behind this trial, including any 0.01 substitution.
                OilProportion = OilProportionPercentSample;
                NetToGrossRatio = NetToGrossRatioSample;
                PercentFill = PercentFillSample;
            }
        }

        /// <summary>
        /// Each unit setting is tested against each listed value in turn; a setting that matches
        /// none of them leaves that factor at its previous value, which is 0.0 on a new instance.
        /// </summary>
        private void SetConversionFactors()
        {
            // value should be in Acres
            if (GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.Acres)
            {
                this.areaConversionFactor = 1.0;
            }

            // square kilometres to acres
            if (GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.SquareKm)
            {
                this.areaConversionFactor = 247.1054;
            }

            // hectares to acres
            if (GlobalOptions.AreaUnits == ProspectUnitsTypes.AreaUnits.Hectares)
            {
                this.areaConversionFactor = 2.471054;
            }

            // value should be is Feet
            if (GlobalOptions.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Feet)
            {
                this.depthConversionFactor = 1.0;
            }

            // multiply metres value by 3.2808399 to convert it to feet
            if (GlobalOptions.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Metres)
            {
                this.depthConversionFactor = 3.2808399;
            }


            // value should be is AF
            if (GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet)
            {
                this.volumeConversionFactor = 1.0;
            }

            // multiply thousands of acre feet by 1000 to convert it to acre feet
            if (GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet)
            {
                this.volumeConversionFactor = 1000.0;
            }

            // multiply thousands of cubic metres by 0.81071 to convert it to acre feet
            if (GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres)
            {
                this.volumeConversionFactor = 0.81071;
            }

            // multiply millions of cubic metres by 810.71 to convert it to acre feet
            if (GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres)
            {
                this.volumeConversionFactor = 810.71;
            }

            // multiply billions of cubic metres by 810710 to convert it to acre feet
            if (GlobalOptions.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres)
            {
                this.volumeConversionFactor = 810710.0;
            }
        }

        /// <summary>
        /// Duplicates the results, samples, settings and oil-proportion summary. ComplexTrap gets
        /// its own instance through ComplexTrapModel.Copy, so setting a roll on the copy does not
        /// alter the source's trap. DistributionUpdated and the conversion factors are not
        /// transferred.
        /// </summary>
        public NetRockVolumeModel Copy()
        {
            NetRockVolumeModel copiedResult = new NetRockVolumeModel()
            {
                NetRockVolume = this.NetRockVolume,
                GrossRockVolume = this.GrossRockVolume,
                GrossOilRockVolume = this.GrossOilRockVolume,
                GrossGasRockVolume = this.GrossGasRockVolume,
                NetToGrossRatio = this.NetToGrossRatio,
                PercentFill = this.PercentFill,
                OilProportion = this.OilProportion,
                NetOilRockVolume = this.NetOilRockVolume,
                NetGasRockVolume = this.NetGasRockVolume,
                NetPay = this.NetPay,

                NetRockVolumeSample = this.NetRockVolumeSample,
                NetToGrossRatioSample = this.NetToGrossRatioSample,
                PercentFillSample = this.PercentFillSample,
                OilProportionPercentSample = this.OilProportionPercentSample,
                GrossRockVolumeSample = this.GrossRockVolumeSample,
                CrossCheckProductiveAreaSample = this.CrossCheckProductiveAreaSample,

                ComplexTrap = this.ComplexTrap.Copy(),
                UseAreaCrossCheck = this.UseAreaCrossCheck,
                ProductiveAreaNetPayCorrelation = this.ProductiveAreaNetPayCorrelation,
                Method = this.Method,
                IsComparable = this.IsComparable,
                GlobalOptions = this.GlobalOptions,

                OilPropP01 = this.OilPropP01,
                OilPropP10 = this.OilPropP10,
                OilPropP50 = this.OilPropP50,
                OilPropP90 = this.OilPropP90,
                OilPropP99 = this.OilPropP99,
                OilPropMean = this.OilPropMean,
                OilPropP10P90Ratio = this.OilPropP10P90Ratio
            };

            return copiedResult;
        }

        /// <summary>
        /// Explicit interface implementation, so callers holding an IRockVolumeModel receive the
        /// same full copy.
        /// </summary>
        IRockVolumeModel IRockVolumeModel.Copy()
        {
            return this.Copy();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);

        /// <summary>
        /// Equality compares only GrossRockVolume, NetToGrossRatio and PercentFill, with exact
        /// double comparisons and no tolerance. Models that differ in any other value,
        /// NetRockVolume included, therefore count as equal.
        /// </summary>
        public bool Equals(NetRockVolumeModel other)
        {
            if (other is null)
            {
                return false;
            }

            return ((other.GrossRockVolume == this.GrossRockVolume)
            && (other.NetToGrossRatio == this.NetToGrossRatio)
            && (other.PercentFill == this.PercentFill));

        }

        /// <summary>
        /// Any object that is not a NetRockVolumeModel becomes null through the as cast and so
        /// compares false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as NetRockVolumeModel);

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three values that Equals compares, so equal models give equal
                // hashes. Unchecked lets the multiplications wrap on overflow instead of throwing,
                // and the cast reinterprets the unsigned constant as a negative int.
                const int offset = (int)2166136261;
                const int prime = 16777619;

                //The state compared by Equals is captured by the GrossRockVolume, NetToGrossRatio, and PercentFill properties.
                var hash = offset;
                // Each step multiplies the running hash by the prime and then XORs in the next
                // value's hash, because * binds tighter than ^.
                hash = prime * hash ^ this.GrossRockVolume.GetHashCode();
                hash = prime * hash ^ this.NetToGrossRatio.GetHashCode();
                hash = prime * hash ^ this.PercentFill.GetHashCode();

                return hash;
            }
        }

        public static bool operator ==(NetRockVolumeModel lhs, NetRockVolumeModel rhs)
        {
            // When either side is null, Object.Equals returns true only if both are, so null ==
            // null holds and null never equals an instance.
            if (lhs is null || rhs is null)
            {
                return Object.Equals(lhs, rhs);
            }

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators never disagree.
        /// </summary>
        public static bool operator !=(NetRockVolumeModel lhs, NetRockVolumeModel rhs) => !(lhs == rhs);
    
}
}
