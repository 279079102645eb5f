/*
 * Non-generic base that lets the item view's XAML derive from ReactiveUserControl.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class CorrelationItemBase : ReactiveUserControl<CorrelationItemViewModel> { }
}
