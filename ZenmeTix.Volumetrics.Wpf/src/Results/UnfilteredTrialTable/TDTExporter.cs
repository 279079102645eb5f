/*
 * Exports the trial data of several results to one Excel workbook and reports progress as a stream
 * of status updates. Export wraps export in a published observable and connects it, so the save
 * dialog, the per-result table building and the workbook writing run with the subscriber as the
 * observer. For each result item, the shared table view model is switched to that item and its
 * data table is added to a DataSet, giving one table per item. Every progress message goes both to
 * that observer and to the lazily created subject behind E2E_Exporting_StateChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Runtime.CompilerServices;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ZenmeTix.Wpf.Helpers;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Xceed.Wpf.DataGrid;
using Color = System.Windows.Media.Color;
using System.Windows.Media;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public class TDTExporter : ReactiveObject
    {
        private bool _IsExported;
        /// <summary>
        /// Published sequence created by each Export call; nothing runs until Connect is called on
        /// it.
        /// </summary>
        private IConnectableObservable<Helpers.UpdateInfo> _E2E_Exporting_State;

        List<ResultsSelectionItem> ResultItems
        {
            get;
            set;
        }

        UnfilteredTrialTableViewModel TableVM
        {
            get;
            set;
        }

        public bool IsExported
        {
            get { return _IsExported; }
            set { this.RaiseAndSetIfChanged(ref _IsExported, value); }
        }

        private Helpers.UpdateInfo _Status = new Helpers.UpdateInfo();

        public Helpers.UpdateInfo Status
        {
            get { return _Status; }
            set { this.RaiseAndSetIfChanged(ref _Status, value); }
        }

        /// <summary>
        /// Connection handle of the current export; it starts as an empty disposable so the first
        /// Export can dispose it without a null check.
        /// </summary>
        IDisposable E2EObservableDisposable = System.Reactive.Disposables.Disposable.Empty;

        /// <summary>
        /// Late subscribers receive the most recent status at once, because the backing subject is
        /// a BehaviorSubject seeded with an empty UpdateInfo.
        /// </summary>
        public IObservable<Helpers.UpdateInfo> E2E_Exporting_StateChanged
        {
            get { return _E2E_Exporting_StateChanged.Value.AsObservable(); }
        }
        #region Lazy Observables
        ////// <summary>
        ////// This is the subject that backs the IObservable for the Lazy WALA pattern
        ////// </summary>
        protected Lazy<ISubject<Helpers.UpdateInfo>> _E2E_Exporting_StateChanged = new Lazy<ISubject<Helpers.UpdateInfo>>(
            () => new BehaviorSubject<Helpers.UpdateInfo>(new Helpers.UpdateInfo())
            );

        /// <summary>
        /// Sends one status update to the export's own observer first, then through LazyOnNext to
        /// the subject behind E2E_Exporting_StateChanged.
        /// </summary>
        protected virtual void MutateStateAndNotify(IObserver<Helpers.UpdateInfo> observer, Helpers.UpdateInfo l)
        {
            observer.OnNext(l);
            _E2E_Exporting_StateChanged.LazyOnNext(l);
        }
        #endregion
        public TDTExporter(List<ResultsSelectionItem> resultItems, UnfilteredTrialTableViewModel tableVM)
        {
            ResultItems = resultItems;
            TableVM = tableVM;
        }

         

        public bool Export()
        {
            try
            {
                _E2E_Exporting_State = Observable.Create<Helpers.UpdateInfo>(
                    observer => export(observer)
                ).Publish();

                // The previous connection is disposed before the new one replaces it, so repeated
                // exports hold only one live connection.
                E2EObservableDisposable.Dispose();
                E2EObservableDisposable = _E2E_Exporting_State.Connect();
                IsExported = true;
                return true;
            }
            catch
            {
                // Any exception thrown while creating or connecting the sequence is reported only
                // as false, and IsExported is left unchanged because it is set after Connect.
                return false;
            }
        }

        public IDisposable export(IObserver<Helpers.UpdateInfo> o=null)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // The "s" format gives a sortable timestamp containing colons, which are not allowed
            // in Windows filenames, so the whole name goes through the sanitizer below.
            var time = TableVM.ResultsVM.CreationTime.ToString("s");
            var filename = TableVM.ResultsVM.Prospect.Data.Metadata.Name + "_UnfilteredTrialExport_" + time;
            filename = VolumetricsUiHelpers.SanitizeStringForFilename(filename);
            dlg.FileName = filename;
            dlg.DefaultExt = ".xlsx"; // Default file extension
            dlg.Filter = "Text documents (.xlsx)|*.xlsx"; // Filter files by extension // Show save file dialog box
            // ShowDialog returns a nullable bool, and only an explicit false (cancel) stops the
            // export; a null result still goes on to the export branch.
            bool? result = dlg.ShowDialog();
            DataSet ds;
            // Process save file dialog box results
            if (result == false)
            {
                return System.Reactive.Disposables.Disposable.Empty;
            }
            else
            {
                // Save document
                 ds = new DataSet();
                      
                foreach (var item in ResultItems)
                {
                MutateStateAndNotify(o,new Helpers.UpdateInfo { Message1 = "Now getting data for " + item.Name });
                
                // Switches the shared table view model to this item before its data table is read;
                // after the loop, the view model is left holding the last item.
                TableVM.SilentlySetResultAndBuildColumns(item);
                    

                // Each item contributes one table, so three selected results give a DataSet with
                // three tables passed to the Excel writer.
                ds.Tables.Add(TableVM.GetDataTable());
                
                }

                try
                {
                    MutateStateAndNotify(o, new Helpers.UpdateInfo { Message1 =  "Saving... This could take awhile." });
                    MonteCarlo.DataExport.ExcelExporter.ExcelExporter.CreateExcelDocument(dlg.FileName, ds);
                    // UseShellExecute lets the operating system open the saved workbook with the
                    // application associated with .xlsx files.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
                    MutateStateAndNotify(o, new Helpers.UpdateInfo { Message1 = "Finished." });
                }
                catch (Exception ex)
                {
                    // Failures while writing or opening the file are shown to the user rather than
                    // rethrown, so the "Finished." status is not sent in that case.
                    System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK);
                }
                // The returned empty disposable means unsubscribing cannot stop an export; the
                // work has already run inside this call.
                return System.Reactive.Disposables.Disposable.Empty;
            }


        }
    }

}
