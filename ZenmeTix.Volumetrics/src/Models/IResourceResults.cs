/*
 * Resource and commercial resource figures together with chance results for geologic, prospect and
 * commercial outcomes, shared by zone, aggregate and prospect results.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public interface IResourceResults
    {
        ResourceResults Resources
        {
            get;
            set;
        }

        ResourceResults CommercialResources
        {
            get;
            set;
        }

        ChanceResult GeologicOutcome
        {
            get;
            set;
        }

        ChanceResult ProspectOutcome
        {
            get;
            set;
        }

        ChanceResult CommercialOutcome
        {
            get;
            set;
        }
    }
}
