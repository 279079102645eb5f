/*
 * Closes the generic ReactiveUserControl over ZC_FilteredTableChooserViewModel as a plain,
 * non-generic base class; its constructor adds no behavior of its own.
 */
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    public class ZC_FilteredTableChooserViewBase : ReactiveUserControl<ZC_FilteredTableChooserViewModel>
    {
        #region Constructors
        public ZC_FilteredTableChooserViewBase()
        {
        }
        #endregion //Constructors
    }
}
