/*
 * Fixes ReactiveUserControl's view model type to ZoneTornadoesViewHostViewModel and adds no
 * members.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results {
	public class ZoneTornadoesViewHostBase : ReactiveUserControl<ZoneTornadoesViewHostViewModel> {
	}
}
