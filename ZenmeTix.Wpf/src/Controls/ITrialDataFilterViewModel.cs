/*
 * Declares a trial data filter view model with its filter, label string and parent.
 */
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Controls
{
    public interface ITrialDataFilterViewModel
    {
        ITrialInfoFilter Filter { get; }
        string FilteredPropertyLabelString { get; set; }
        FilterSelectorViewModel ParentVm { get; set; }
    }
}
