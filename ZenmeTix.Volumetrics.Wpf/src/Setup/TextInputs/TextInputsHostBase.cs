/*
 * Non-generic base type for XAML hosting a TextInputsHostViewModel view.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public class TextInputsHostBase : ReactiveUserControl<TextInputsHostViewModel>
    {
    }
}
