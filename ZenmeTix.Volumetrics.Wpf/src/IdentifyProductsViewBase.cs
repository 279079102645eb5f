/*
 * A non-generic base class for a ReactiveUI user control whose ViewModel is an
 * IdentifyProductsViewModel.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views {
    public class IdentifyProductsViewBase : ReactiveUserControl<IdentifyProductsViewModel> {
        public IdentifyProductsViewBase() {
        }
    }
}
