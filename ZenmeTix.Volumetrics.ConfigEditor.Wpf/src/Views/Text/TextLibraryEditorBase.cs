/*
 * Fixes the editor's ReactiveUserControl base to TextLibraryEditorViewModel as a non-generic
 * class.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Text
{
    public class TextLibraryEditorBase : ReactiveUI.ReactiveUserControl<TextLibraryEditorViewModel>
    {
    }
}
