/*
 * Generic parameters for a limited (spiking) distribution. They wrap base parameters of type T
 * with a Minimum and Maximum, copy by value including a copy of the base parameters, and print
 * themselves from the base's type key and values.
 */
using System.Runtime.CompilerServices;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using MathNet.Numerics.Distributions;
using ZenmeTix.Helpers;
using ZenmeTix.Extensions;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public class SpikingDistributionParameters<T>
        : LimitingContinuousDistributionParameters<T>,
          ICopiesByValue<SpikingDistributionParameters<T>>
        where T : IDistributionParameters
    {
        /// <summary>
        /// Reuses the non-generic SpikingDistributionParameters.Key, so every T reports the same
        /// type key.
        /// </summary>
        public static string Key = SpikingDistributionParameters.Key;

        [JsonIgnore]
        public override string VirtualType => Key;

        public SpikingDistributionParameters<T> Copy()
        {
            // The base parameters are copied through their own Copy and cast back to T.
            return new SpikingDistributionParameters<T>
            {
                Minimum         = Minimum,
                Maximum         = Maximum,
                BaseDistribution= (T)BaseDistribution.Copy(),
                Validator       = Validator,
                AbsoluteMaximum = AbsoluteMaximum,
                AbsoluteMinimum = AbsoluteMinimum
            };
        }

        protected override IDistributionParameters copy() => Copy();

        public override string ToString()
        {
            return $"{BaseDistribution.VirtualType} (limited) Min={Minimum} {BaseDistribution} Max={Maximum} ";
        }
    }
}
