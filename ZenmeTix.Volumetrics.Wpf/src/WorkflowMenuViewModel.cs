/*
 * Reactive view model that holds no state and defines no behavior.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class WorkflowMenuViewModel : ReactiveObject
    {
        public WorkflowMenuViewModel()
        {
        }
    }
}
