using System;
using System.Collections.Generic;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>Enumerates methods for calculating a distribution's arithmetic mean.</summary>
    public enum DistributionMeanCalculationMethod
    {
        /// <summary>Use the inherent arithmetic mean of a distribution.</summary>
        Parameterized,

        /// <summary>Use a sampled arithmetic mean that might differ from the true arithmetic mean.</summary>
        Sampled
    }

    /// <summary>Represents a list of distribution mappings between a source and destination(s).</summary>
    public interface IDistributionMap : IList<IDistributionMapping>
    {
        /// <summary>Gets the first item in this list where <seealso cref="IDistributionMapping.Property"/> equals the specified <paramref name="property"/>.</summary>
        IDistributionMapping this[string property] { get; }

        /// <summary>Removes all distribution mappings where <seealso cref="IDistributionMapping.Property"/> equals the specified <paramref name="property"/> from this list.</summary>
        void Remove(string property);

        /// <summary>Removes all distribution mappings where the specified <paramref name="predicate"/> return <c>True</c> from this list.</summary>
        void Remove(Func<IDistributionMapping, bool> predicate);

        /// <summary>
        /// Sort with no arguments relies on the IComparable order of IDistributionMapping.
        /// </summary>
        void Sort();
        void Sort(Comparison<IDistributionMapping> comparison);
        void Sort(IComparer<IDistributionMapping> comparer);

        /// <summary>A new map holding a copy of each mapping.</summary>
        IDistributionMap Copy();
    }
}
