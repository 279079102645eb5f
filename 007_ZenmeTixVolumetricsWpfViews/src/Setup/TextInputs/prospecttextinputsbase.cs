using ReactiveUI;
using ZenmeTix.Volumetrics.Wpf.Core;
using ZenmeTix.Volumetrics.Models.Prospects;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    /// <summary>
    /// A base class with a concrete generic argument, so that XAML can derive from it.
    /// </summary>
    public class ProspectTextInputsBase : ReactiveUserControl<ProspectTextInputsViewModel>
    {
        public ProspectTextInputsBase() { }
    }
}
