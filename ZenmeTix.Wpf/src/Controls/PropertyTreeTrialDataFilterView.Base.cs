/*
 * Defines a ReactiveUI user control typed to a TrialDataFilterViewModel view model.
 */
namespace ZenmeTix.Wpf.Controls
{
    public class PropertyTreeTrialDataFilterViewBase
        : ReactiveUI.ReactiveUserControl<TrialDataFilterViewModel>
    {
        public PropertyTreeTrialDataFilterViewBase() { }
    }
}
