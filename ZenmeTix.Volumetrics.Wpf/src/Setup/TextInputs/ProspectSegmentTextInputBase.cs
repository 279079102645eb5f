/*
 * Non-generic base that ties the prospect segment text input control to its view model type.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public class ProspectSegmentTextInputBase : ReactiveUserControl<ProspectSegmentTextInputViewModel>
    {

    }
}
