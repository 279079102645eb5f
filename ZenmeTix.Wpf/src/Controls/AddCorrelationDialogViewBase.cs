/*
 * Gives the add-correlation dialog a non-generic base class so that XAML can derive from the
 * ReactiveUI user control bound to its view model.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
	public class AddCorrelationDialogViewBase : ReactiveUserControl<AddCorrelationDialogViewModel> {
		public AddCorrelationDialogViewBase() { }
	}
}
