using System;
using ZenmeTix.Extensions;
using ZenmeTix.Json;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.ReactiveList;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Connects one property path to the distribution that is sampled into it; ordered so that a
    /// map can be sorted.
    /// </summary>
    public interface IDistributionMapping: System.ComponentModel.INotifyPropertyChanged, ICopiesByValue<IDistributionMapping>, IComparable<IDistributionMapping>
    {
        #region Properties
        /// <summary>Gets or sets the path of the double property that the distribution will be assigned to.</summary>
        /// <remarks>The use of a "string" property path is important for working with Visual Basic code in Excel.</remarks>
        string Property { get; set; }

        /// <summary>Gets or sets the distribution that will be sampled from to populate a specified destination.</summary>
        IDistributionParameters Parameters { get; set; }

        /// <summary>
        /// Lets a mapping be left out of a run while it stays in the map.
        /// </summary>
        bool IsEnabled { get; set; }
        /// <summary>Indicates whether the <seealso cref="P:ZenmeTix.MonteCarlo.IDistributionMapping.Property" /> and the <seealso cref="P:ZenmeTix.MonteCarlo.IDistributionMapping.Parameters" /> are valid in that a settable property was found and the <seealso cref="P:ZenmeTix.MonteCarlo.IDistributionMapping.Parameters">Distribution</seealso> is not null.</summary>
        bool IsActive { get; set; }
        #endregion Properties
    }
}
