/*
 * Closes ReactiveUserControl over PwellResultsShellViewModel as a plain, non-generic class that
 * has an empty constructor.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell {
    public class PwellResultsShellViewBase : ReactiveUserControl<PwellResultsShellViewModel> {
        public PwellResultsShellViewBase() {
            
        }
    }
}
