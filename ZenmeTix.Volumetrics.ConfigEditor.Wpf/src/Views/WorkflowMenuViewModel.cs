/*
 * Declares an empty reactive view model for the workflow menu.
 */
using System.Reactive.Linq;
using ReactiveUI;


namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views {
  public class WorkflowMenuViewModel : ReactiveObject {
    public WorkflowMenuViewModel() { }
  }
}
