/*
 * Hosts the MMRA import dialog. On each activation it creates a view model, binds the
 * prospect-load, zone-load and finish buttons to its commands, and mirrors its prospect, zone list
 * and status text into the controls. Button enablement follows the import stage: a prospect file
 * is loaded first, then any further zones, and finishing closes the host window.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    /// <summary>
    /// Interaction logic for MMRAImport.xaml
    /// </summary>
    public partial class MMRAImport : MMRAImportBase
    {
        #region private member
        #endregion

        #region constructor
        public MMRAImport()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // A new view model, with a new importer, is made on every activation, so
                // reactivating the view starts the import over.
                this.ViewModel = new MMRAImportViewModel();

                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.LoadProspect, v => v.OpenFile)
                        .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.LoadZone, v => v.OpenFileZone)
                        .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.FinishImporting, v => v.FinishButton)
                        .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProspectVM, v => v.ProspectItemViewHost.ViewModel)
                        .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ZoneVMs, v => v.ZoneItems.ItemsSource)
                        .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.StatusMsg.Text)
                        .DisposeWith(disposables);

                // Enable/Disable open files
                this.OneWayBind(ViewModel, vm => vm.ProspectVM, v => v.OpenFile.IsEnabled, a => a is null)
                        .DisposeWith(disposables);

                // With the binding above, the prospect button is usable only until a prospect
                // exists, while zone loading and the log button need one.
                this.OneWayBind(ViewModel, vm => vm.ProspectVM, v => v.OpenFileZone.IsEnabled, a => !(a is null))
                        .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProspectVM, v => v.ViewLogButton.IsEnabled, a => !(a is null))
                        .DisposeWith(disposables);

                // IsWorking starts true in the view model, so finishing stays disabled until a
                // prospect load completes.
                this.OneWayBind(ViewModel, vm => vm.IsWorking, v => v.FinishButton.IsEnabled, a => !a)
                        .DisposeWith(disposables);

                // Fires after each finish execution. The view model's own subscription hands the
                // prospect to the application, and here the window containing the finish button is
                // closed.
                this.WhenAnyObservable(x => x.ViewModel.FinishImporting)
                    .Subscribe(_ =>
                    {
                        var window = Window.GetWindow(FinishButton);
                        window.Close();
                    })
                    .DisposeWith(disposables);
            });

        }
        #endregion

        #region event handlers
        private void ViewLogButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the importer's log file with the shell's default handler. Any exception is
                // discarded, so a failed open leaves the dialog unchanged.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this.ViewModel.Importer.Logger.FileName) { UseShellExecute = true });
            }
            catch { }
        }
        #endregion

        #region private methods
        #endregion

        #region protected methods
        #endregion
    }
}
