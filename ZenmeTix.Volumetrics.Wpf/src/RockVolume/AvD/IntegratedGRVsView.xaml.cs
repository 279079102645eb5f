using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using Microsoft.Win32;
using ReactiveUI;
using System;
using System.Data;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// Interaction logic for IntegratedGRVsView.xaml
    /// </summary>
    public partial class IntegratedGRVsView : IntegratedGRVsViewBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model"> Integrated area vs depth model </param>
        public IntegratedGRVsView(AreaVsDepthRockVolumeModel model, IZone zone)
        {
            InitializeComponent();

            ViewModel = new IntegratedGRVsViewModel(model);

            // Headers, zone colour and name are set on every activation, not once, and they read
            // the zone's unit strings at that moment.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                // Header text is reused as the exported column names, so a changed header also
                // renames the sheet columns.
                TopAreaColumn.Header = $" Top Area{Environment.NewLine}({zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString})";
                TopDepthColumn.Header = $"Top Depth{Environment.NewLine}({zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString})";
                BaseAreaColumn.Header = $"Base Area{Environment.NewLine}({zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString})";
                BaseDepthColumn.Header = $"Base Depth{Environment.NewLine}({zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString})";
                IntegratedGRVColumn.Header = $"GRV{Environment.NewLine} ({zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv})";
                GRVsDataGrid.ItemsSource = ViewModel.GRVs;

                var converter = new BrushConverter();
                // The colour comes from a hex string; as a result a value that is not a solid
                // colour leaves the border background null.
                ZoneColorBorder.Background = (converter.ConvertFromString(((IBook)zone).ColorHex) as SolidColorBrush);
                ZoneName.Text = ((IBook)zone).Name;
                // The zone is kept for the export handler, so exporting relies on the view having
                // been activated first.
                Zone = zone;

            });
        }

        #endregion

        #region Properties

        #region Public

        #endregion

        #region Private

        /// <summary>
        /// The owner zone of this GRV vs depth table
        /// </summary>
        private IZone Zone { get; set; }

        #endregion

        #endregion

        #region Methods

        #region Public

        #endregion

        #region Private

        /// <summary>
        /// Called when the export data button is clicked.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            ///////////////////////////////////////////////////////////////////////////
            // Export integrated GRV data to Excel file
            ///////////////////////////////////////////////////////////////////////////

            // Run the Save As dialog and let the user choose a file name
            var saveFileDialog = new SaveFileDialog();

            // Use the prospect name for the default file name
            string defaultFilename = Zone.Prospect.Data.Metadata.Name + "_IntegratedGRVs";

            // Remove any invalid windows file name character(s)
            defaultFilename = VolumetricsUiHelpers.SanitizeStringForFilename(defaultFilename);

            // Apply the default filename to the control
            saveFileDialog.FileName = defaultFilename;


            // Set the default (and currently only file type supported) to be Excel Open XML
            saveFileDialog.DefaultExt = ".xlsx";
            // Only one filter is offered, so the dialog always saves as .xlsx.
            saveFileDialog.Filter = "Excel Files (.xlsx)|*.xlsx";;

            // Show the Save As dialog and proceed with the export if the user didn't cancel
            bool? dialogResult = saveFileDialog.ShowDialog();
            // ShowDialog returns null or false on cancel, and both skip the export.
            if (dialogResult == true)
            {
                string filename = saveFileDialog.FileName;

                // Use a View or DataTable, either one
                DataTable data = new DataTable();

                data.TableName = "Integrated GRVs";
                // Each column is typed double so the workbook holds numbers rather than text.
                data.Columns.Add(TopAreaColumn.Header.ToString(), typeof(double));
                data.Columns.Add(TopDepthColumn.Header.ToString(), typeof(double));
                data.Columns.Add(BaseAreaColumn.Header.ToString(), typeof(double));
                data.Columns.Add(BaseDepthColumn.Header.ToString(), typeof(double));
                data.Columns.Add(IntegratedGRVColumn.Header.ToString(), typeof(double));

                foreach (var igrv in ViewModel.GRVs)
                {
                    var row = data.NewRow();
                    var array = new double[] { igrv.TopArea, igrv.TopDepth, igrv.BaseArea, igrv.BaseDepth, igrv.GRV };
                    // Values go in the same order as the columns were added: top area, top depth,
                    // base area, base depth, GRV.
                    row.ItemArray = new object[] { igrv.TopArea, igrv.TopDepth, igrv.BaseArea, igrv.BaseDepth, igrv.GRV };

                    data.Rows.Add(row);
                }

                // The worksheet is named after the table name, "Integrated GRVs".
                var workbook = new ClosedXML.Excel.XLWorkbook();

                // Add the table to the workbook
                workbook.Worksheets.Add(data, data.TableName);

                // Save it with the user's name
                workbook.SaveAs(filename);

                // Clean-up
                workbook.Dispose();

                // Start the process
                Process.Start(new ProcessStartInfo(filename, "f") { UseShellExecute = true });
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Provides a common base class for the XAML-defined <see cref="IntegratedGRVsView"/> class.
    /// </summary>
    /// <remarks>
    /// This class should not be used other than as the base class for the XAML-defined <see cref="IntegratedGRVsView"/> class.
    /// </remarks>
    public partial class IntegratedGRVsViewBase : ReactiveUI.ReactiveUserControl<IntegratedGRVsViewModel> { }
}
