/*
 * Reads the active prospect once and turns its chance-dependence setting into three display
 * strings: a dependence level label, a method description and a shared chance value. The fully
 * independent approach always reports 100%. The two variable conditional approaches derive the
 * level from one or many dependence values and format the prospect's component implied shared
 * chance. All three properties are plain auto-properties, so they raise no change notifications.
 * Any other approach leaves all three strings null.
 */
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ReactiveUI;
using System.Linq;
using System.Reactive;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    public class DependencyInfoCalloutViewModel : ReactiveObject
    {


        public DependencyInfoCalloutViewModel()
        {
            Prospect = Lookup.ActiveProspect();



            var dependenceApproach = Prospect.Data.ProspectChanceDependence;

            if (dependenceApproach == ChanceDependence.FullyIndependent)
            {
                DependencyLevel = "FULLY INDEPENDENT";
                DependencyMethod = "Dependence Method: Fully Independent with Shared Chance = ";
                SharedChance = "100%.";
            }
            else if (dependenceApproach == ChanceDependence.VariableConditionalProspect)
            {
                // A single prospect-level value: 0 reads as fully independent, 1 as fully
                // dependent, and anything else (for example 0.4) as partially dependent.
                if (Prospect.Data.DependenceValue == 0)
                {
                    DependencyLevel = "FULLY INDEPENDENT";
                }

                else if (Prospect.Data.DependenceValue == 1)
                {
                    DependencyLevel = "FULLY DEPENDENT";
                }
                else
                {
                    DependencyLevel = "PARTIALLY DEPENDENT";
                }

                DependencyMethod = "Dependence Method: Variable Conditional Dependence at the Prospect Pg Level with Shared Chance = ";
                // "P2" uses the current culture's percent format with two decimals, so 0.2534
                // shows as about 25.34%.
                SharedChance = Prospect.Data.ComponentImpliedSharedChance.ToString("P2") + ".";
            }
            else if (dependenceApproach == ChanceDependence.VariableConditionalZone)
            {
                // Each component value must be 0 for this label, and an empty collection also
                // satisfies All, so no values yields "FULLY INDEPENDENT". A mix such as {0, 1}
                // falls through to partially dependent.
                if (Prospect.Data.ComponentDependenceValues.All(x => x == 0))
                {
                    DependencyLevel = "FULLY INDEPENDENT";
                }

                else if (Prospect.Data.ComponentDependenceValues.All(x => x == 1))
                {
                    DependencyLevel = "FULLY DEPENDENT";
                }
                else
                {
                    DependencyLevel = "PARTIALLY DEPENDENT";
                }

                DependencyMethod = "Dependence Method: Variable Conditional Dependence at the Zone Chance Component Level with Shared Chance = ";
                SharedChance = Prospect.Data.ComponentImpliedSharedChance.ToString("P2") + ".";
            }


        }





        /// <summary>
        /// Private, and read only inside the constructor.
        /// </summary>
        IProspect Prospect { get; set; }
        public string DependencyLevel { get; set; }
        public string DependencyMethod { get; set; }
        public string SharedChance { get; set; }





    }

}
