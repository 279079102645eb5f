/*
 * Non-generic ReactiveUserControl base whose ViewModel is a PwellResultsViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell
{
    public class PwellResultsViewBase : ReactiveUserControl<PwellResultsViewModel>
    {

    }
}
