/*
 * Contract for results view models holding a settable prospect.
 */
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public interface IResultsViewModel
    {
        IProspect Prospect { get; set; }
    }
}
