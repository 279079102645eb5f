/*
 * Rescales a sampled value in log10 space, so that a distribution described by its P99 and P01
 * points is stretched or shrunk toward one or two target elements. A stored random roll compared
 * against one or two chance values decides which element applies. Option selects between
 * one-element and two-element behaviour. GetComplexTrap reads P01, P99, the elements, the chances
 * and ComplexTrapChanceRoll on every call, so all of them must be set beforehand. Scale factors
 * are recomputed from the current values on each read.
 */
using ZenmeTix.Extensions;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    public class ComplexTrapModel : INotifyPropertyChanged
    {
        private RockVolumeOption _Option;
        public RockVolumeOption Option
        {
            get => _Option;
            set => this.MutateAndNotify(ref _Option, value, RaisePropertyChanged);
        }

        /// <summary>
        /// True only for ComplexTrap2; every other option value, ComplexTrap1 included, takes the
        /// one-element branch in GetComplexTrap.
        /// </summary>
        public bool UseSecondComplexTrap
        {
            get
            {
                if (this.Option == RockVolumeOption.ComplexTrap2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }



        private double _ComplexTrapElement1;
        public double ComplexTrapElement1
        {
            get => _ComplexTrapElement1;
            set => this.MutateAndNotify(ref _ComplexTrapElement1, value, RaisePropertyChanged);
        }

        private double _ComplexTrapElement2;
        public double ComplexTrapElement2
        {
            get => _ComplexTrapElement2;
            set => this.MutateAndNotify(ref _ComplexTrapElement2, value, RaisePropertyChanged);
        }

        private double _ComplexTrapChance1;
        public double ComplexTrapChance1
        {
            get => _ComplexTrapChance1;
            set => this.MutateAndNotify(ref _ComplexTrapChance1, value, RaisePropertyChanged);
        }

        private double _ComplexTrapChance2;
        public double ComplexTrapChance2
        {
            get => _ComplexTrapChance2;
            set => this.MutateAndNotify(ref _ComplexTrapChance2, value, RaisePropertyChanged);
        }

        private double _P01;
        public double P01
        {
            get => _P01;
            set => this.MutateAndNotify(ref _P01, value, RaisePropertyChanged);
        }

        private double _P99;
        public double P99
        {
            get => _P99;
            set => this.MutateAndNotify(ref _P99, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Gives element 1's position between P99 and P01 on a log10 scale. With P99 = 10, P01 =
        /// 1000 and element 1 = 100, the result is (2 − 1) / (3 − 1) = 0.5. P01 equal to P99 makes
        /// the denominator zero.
        /// </summary>
        public double Element1ScaleFactor
        {
            get
            {
                return (Math.Log10(this.ComplexTrapElement1) - Math.Log10(this.P99)) / (Math.Log10(this.P01) - Math.Log10(this.P99));
            }
        }
        /// <summary>
        /// Same log-scale position as Element1ScaleFactor, but for element 2, sharing the same P99
        /// and P01 ends.
        /// </summary>
        public double Element2ScaleFactor
        {
            get
            {
                return (Math.Log10(this.ComplexTrapElement2) - Math.Log10(this.P99)) / (Math.Log10(this.P01) - Math.Log10(this.P99));
            }
        }

        /// <summary>
        /// Generate sample using the element1 of the complex trap distribution. If value is less
        /// than the P99 of the original sample, the value is scaled higher. Otherwise, the value is
        /// scaled lower.
        /// </summary>
        /// <returns></returns>
        public double GetAdjustedElement1ComplexTrapSample(double value)
        {
            // Both branches reduce to log10(P99) + (log10(value) − log10(P99)) × factor, so P99
            // stays fixed and P01 maps onto element 1. With the numbers above, a value of 1000
            // gives 10^(1 + 2 × 0.5) = 100, and a value of 1 gives 10^0.5 ≈ 3.16. A value of zero
            // or below makes Math.Log10 return −Infinity or NaN.
            if (value < this.P99)
            {
                return Math.Pow(10, Math.Log10(this.P99) - (Math.Log10(this.P99) - Math.Log10(value)) * this.Element1ScaleFactor);
            }
            else
            {
                return Math.Pow(10, Math.Log10(this.P99) + (Math.Log10(value) - Math.Log10(this.P99)) * this.Element1ScaleFactor);
            }
        }
        /// <summary>
        /// Same mapping as the element 1 version, but using Element2ScaleFactor, so P01 maps onto
        /// element 2.
        /// </summary>
        public double GetAdjustedElement2ComplexTrapSample(double value)
        {
            if (value < this.P99)
            {
                return Math.Pow(10, Math.Log10(this.P99) - (Math.Log10(this.P99) - Math.Log10(value)) * this.Element2ScaleFactor);
            }
            else
            {
                return Math.Pow(10, Math.Log10(this.P99) + (Math.Log10(value) - Math.Log10(this.P99)) * this.Element2ScaleFactor);
            }
        }


        /// <summary>
        /// The random draw compared against the chance cutoffs in GetComplexTrap; it is stored
        /// state, so it must be set for each new sample before that call.
        /// </summary>
        private double _ComplexTrapChanceRoll;
        public double ComplexTrapChanceRoll
        {
            get => _ComplexTrapChanceRoll;
            set => this.MutateAndNotify(ref _ComplexTrapChanceRoll, value, RaisePropertyChanged);
        }

        public double GetComplexTrap(double v)
        {
            double outputValue = v;

            // this function should return the original vale if there is no actual data
            // i.e. the case where the result is being calculated as 50% deterministic
            if (this.P99 == this.P01)
            {
                // Returning here also keeps the scale factors, whose denominator is log10(P01) −
                // log10(P99), from dividing by zero.
                return v;
            }

            if (this.UseSecondComplexTrap == false)
            {
                // A roll below ComplexTrapChance1 leaves the value unchanged; a roll at or above
                // it rescales the value toward element 1.
                if (this.ComplexTrapChanceRoll >= this.ComplexTrapChance1)
                {
                    outputValue = this.GetAdjustedElement1ComplexTrapSample(v);
                }
            }
            else
            {
                double element1AndElement2Cutoff = this.ComplexTrapChance1 * this.ComplexTrapChance2;
                // This cutoff simplifies to ComplexTrapChance1, so rolls fall into three bands:
                // below ComplexTrapChance1 × ComplexTrapChance2 the value is unchanged, from there
                // up to ComplexTrapChance1 element 2 applies, and at or above ComplexTrapChance1
                // element 1 applies. With chances 0.6 and 0.5 the bands split at 0.3 and 0.6, so a
                // roll of 0.4 uses element 2.
                double element1AndNotElement2Cutoff = this.ComplexTrapChance1 * (1.0 - this.ComplexTrapChance2) + element1AndElement2Cutoff;

                if (this.ComplexTrapChanceRoll >= element1AndElement2Cutoff)
                {
                    if (this.ComplexTrapChanceRoll < element1AndNotElement2Cutoff)
                    {
                        outputValue = this.GetAdjustedElement2ComplexTrapSample(v);
                    }
                    else
                    {
                        outputValue = this.GetAdjustedElement1ComplexTrapSample(v);
                    }
                }
            }

            return outputValue;
        }

        /// <summary>
        /// Copies all eight stored values, including the current roll, so the copy makes the same
        /// choice as the source in GetComplexTrap.
        /// </summary>
        public ComplexTrapModel Copy()
        {
            ComplexTrapModel copiedModel = new ComplexTrapModel()
            {
                ComplexTrapElement1 = this.ComplexTrapElement1,
                ComplexTrapElement2 = this.ComplexTrapElement2,
                ComplexTrapChance1 = this.ComplexTrapChance1,
                ComplexTrapChance2 = this.ComplexTrapChance2,
                ComplexTrapChanceRoll = this.ComplexTrapChanceRoll,
                P01 = this.P01,
                P99 = this.P99,
                Option = this.Option
            };

            return copiedModel;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);
    }
}
