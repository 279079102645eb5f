/*
 * Gives gas views a non-generic base deriving from ReactiveUserControl typed to GasViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ReactiveUI.Legacy;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.Gas_Views
{
    public class GasViewBase : ReactiveUserControl<GasViewModel>
    {
        public GasViewBase()
        {
        }
    }
}
