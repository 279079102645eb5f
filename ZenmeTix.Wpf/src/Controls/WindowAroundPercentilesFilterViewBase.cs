/*
 * Declares a non-generic base for a view of WindowAroundPercentilesFilterViewModel, giving it the
 * ReactiveUserControl ViewModel property; the constructor adds nothing.
 */
using ZenmeTix.MonteCarlo;
using MathNet.Numerics.Statistics;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /* ############################## VIEW BASE ############################### */

    public class WindowAroundPercentilesFilterViewBase : ReactiveUserControl<WindowAroundPercentilesFilterViewModel>
    {
        #region Constructor
        public WindowAroundPercentilesFilterViewBase()
        {
        }
        #endregion
    }
}
