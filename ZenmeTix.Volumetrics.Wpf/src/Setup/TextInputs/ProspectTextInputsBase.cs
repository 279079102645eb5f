/*
 * Closes ReactiveUserControl over ProspectTextInputsViewModel so a view can inherit it without
 * generics.
 */
using ReactiveUI;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public class ProspectTextInputsBase : ReactiveUserControl<ProspectTextInputsViewModel>
    {
        public ProspectTextInputsBase() { }
    }
}
