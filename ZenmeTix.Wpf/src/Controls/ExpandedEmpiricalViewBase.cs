/*
 * Empty, non-generic base for views bound to EmpiricalViewModel; ReactiveUserControl supplies all
 * behavior.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class ExpandedEmpiricalViewBase : ReactiveUserControl<EmpiricalViewModel>
    {
    }
}
