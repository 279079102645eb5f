/*
 * A list of distribution mappings that can also be looked up and removed by property name, pruned
 * by predicate, deep-copied, and sorted through the IDistributionMap interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.MonteCarlo
{
   public class DistributionMap : List<IDistributionMapping>, IDistributionMap
   {
      public DistributionMap()
      {
      }

      public DistributionMap(IEnumerable<IDistributionMapping> initialContents) : base(initialContents)
      {
      }

      /// <summary>
      /// Returns the first mapping whose Property equals the name, or null when none matches; any
      /// later mapping with the same name is shadowed.
      /// </summary>
      public IDistributionMapping this[string property] => this.FirstOrDefault(mapping => mapping.Property == property);

      public void Remove(string property)
      {
         // Only that first match is removed; with no match, null is passed to List.Remove, which
         // finds nothing.
         base.Remove(this[property]);
      }

      public void Remove(Func<IDistributionMapping, bool> predicate)
      {
         // Matches are collected into a separate list first, because removing items while
         // enumerating this list would throw.
         var foundKeys = this.Where(x => predicate(x)).ToList();

         foundKeys.ForEach(x => base.Remove(x));
      }

      public IDistributionMap Copy()
      {
         // The new map holds what each mapping's Copy returns, not the original mapping objects.
         return new DistributionMap(this.Select(mapping => mapping.Copy()));
      }

      void IDistributionMap.Sort()
      {
         Sort();
      }

      void IDistributionMap.Sort(Comparison<IDistributionMapping> comparison)
      {
         Sort(comparison);
      }

      void IDistributionMap.Sort(IComparer<IDistributionMapping> comparer)
      {
         Sort(comparer);
      }
   }
}
