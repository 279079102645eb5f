/*
 * An ordered, validatable and observable list of zones that can be sorted and copied by value.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IZoneCollection : IBookCollection<IZone>, IList<IZone>, IBookCollection, IValidatable, INotifyCollectionChanged, ICopiesByValue<IZoneCollection>
    {
        void Sort();
    }
}
