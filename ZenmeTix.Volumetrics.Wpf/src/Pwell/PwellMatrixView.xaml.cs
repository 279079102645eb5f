/*
 * Hosts the list of Pwell columns. On each activation it creates a new PwellMatrixViewModel and
 * watches its IsInitialized flag. When the flag turns true, the column list is refilled from
 * Columns and the flag is reset, so the view model can signal again.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Wpf.Properties;
using ReactiveUI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Reactive;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
    public class PwellMatrixViewBase : ReactiveUserControl<PwellMatrixViewModel>
    {
        /// <summary>
        /// A non-generic base lets the XAML partial class derive from the generic
        /// ReactiveUserControl.
        /// </summary>
        public PwellMatrixViewBase() { }
    }

    /// <summary>
    /// Interaction logic for PwellMatrixView.xaml
    /// </summary>
    public partial class PwellMatrixView : PwellMatrixViewBase
    {
        public PwellMatrixView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // A new view model is created on every activation and replaces any assigned from
                // outside. The DataContext binding above picks it up.
                this.ViewModel = new PwellMatrixViewModel();

                this.WhenAnyValue(x => x.ViewModel.IsInitialized)
                    .Subscribe(isInitialized =>
                    {
                        if (isInitialized)
                        {
                            // Clearing ItemsSource first makes WPF rebuild the items even when
                            // Columns is the same collection instance as before.
                            PwellColumnList.ItemsSource = null;
                            PwellColumnList.ItemsSource = ViewModel.Columns;
                            // Resetting the flag makes it a one-shot signal; the resulting false
                            // is ignored by the check above.
                            ViewModel.IsInitialized = false;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
