/*
 * Gives views a non-generic base class that fixes ReactiveUserControl's view-model type to
 * FilterSelectorViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class FilterSelectorViewBase : ReactiveUserControl<FilterSelectorViewModel>
    {
    }
}
