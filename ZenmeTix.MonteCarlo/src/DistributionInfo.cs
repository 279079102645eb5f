using System.Collections.ObjectModel;

namespace ZenmeTix.MonteCarlo
{
   /// <summary>
   /// What the configuration allows for one input variable: its display name, a description and
   /// the keys of the distributions that may be chosen for it, in the order offered.
   /// </summary>
   public class DistributionInfo
   {
      public DistributionInfo(string name, string description, ObservableCollection<string> distributions)
      {
         Name = name;
         Description = description;
         Distributions = distributions ?? new ObservableCollection<string>();
      }

      public string Name { get; set; }

      public string Description { get; set; }

      public ObservableCollection<string> Distributions { get; set; }

      /// <summary>Lists show the variable by its name.</summary>
      public override string ToString() => Name;
   }
}
