/*
 * Edits the data table of an empirical distribution and keeps it in step with its view model. The
 * constructor wires everything inside WhenActivated, so each subscription lives only while the
 * view is active. Grid edit ends, the clear button and clipboard pastes all push into one commit
 * subject. A commit runs the view model's Commit command, each Commit result runs
 * ValidateParameters, and a successful validation shows a snackbar message and rebuilds the
 * Empirical before invalidating its dependents. Pasted text is parsed into the view model's
 * DataTable row by row, with optional division of percent values by 100.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.ValidationRules;
using MathNet.Numerics.Distributions;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for EmpiricalEditView.xaml
    /// </summary>
    public partial class EmpiricalEditView : EmpiricalEditViewBase
    {
        /// <summary>
        /// Number format string consulted when pasted data is checked for percentages. It never
        /// holds null, since the constructor turns null into an empty string, which lets ParseData
        /// call ToString on it freely.
        /// </summary>
        private readonly object _conversionHint;
        /// <summary>
        /// Single funnel for every request to commit: grid edit end, clear and paste all call
        /// OnNext, and one subscription turns it into the Commit command.
        /// </summary>
        private readonly Subject<Unit> _shouldCommitSignal = new Subject<Unit>();

        public EmpiricalEditView(EmpiricalViewModel viewModel, object conversionHint, Validator<double> validator)
        {
            InitializeComponent();
            ViewModel = viewModel;
            _conversionHint = conversionHint ?? string.Empty;

            // One validator instance is shared across activations and goes onto the grid's last
            // column once a table arrives.
            var cellValidator = new DistributionParameterCellValidator(validator);
            
            this.WhenActivated(disposables =>
            {
                this
                    .WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);
                
                // Runs BuildDataTable as soon as the command is available, and again if it is
                // replaced; this fills ViewModel.DataTable and so triggers the column setup below.
                this
                    .WhenAnyValue(x => x.ViewModel.BuildDataTable)
                    .WhereNotNull()
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.BuildDataTable)
                    .DisposeWith(disposables);
                
                // Waits until the table has columns and the grid has generated its own, because
                // the rule is added to the last grid column and captions are matched by column
                // name.
                this.WhenAnyValue(x => x.ViewModel.DataTable)
                    .Where(x => x != null && x.Columns.Count > 0 && XceedGrid.Columns.Count > 0)
                    .Do(dt =>
                    {
                        XceedGrid.Columns.Last().CellValidationRules.Add(cellValidator);
                    })                
                    .Do(dt =>
                    {
                        Tranlsate(dt);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);
                
                this
                    .BindCommand(ViewModel, x => x.PasteFromClipboard, x => x.PasteButton)
                    .DisposeWith(disposables);

                // The command's results carry no data used here; the view reads the clipboard
                // itself whenever the command executes.
                this.WhenAnyObservable(x => x.ViewModel.PasteFromClipboard)
                    .Do(_ => PasteFromClipboard())
                    .Subscribe()
                    .DisposeWith(disposables);
                
                this
                    .BindCommand(ViewModel, x => x.ClearDataTable, x => x.ClearDataTableButton)
                    .DisposeWith(disposables);

                // Clearing goes through the same commit path, so an emptied table is validated and
                // saved like any edit.
                this.WhenAnyObservable(x => x.ViewModel.ClearDataTable)
                    .Subscribe(_ => _shouldCommitSignal.OnNext(Unit.Default))
                    .DisposeWith(disposables);

                // Each helper maps a group of radio buttons to enum values. Bind takes the view
                // model's current value as a stream to check the matching button, and a setter
                // that writes a newly chosen option back to DistributionParameters.
                var probabilityTypeHelper = new RadioButtonHelper<ProbabilityType>(null);

                probabilityTypeHelper.Register(
                        ProbabilityType_Probability_Selector,
                        ProbabilityType.DiscreteProbability);
                probabilityTypeHelper.Register(
                        ProbabilityType_Cumulative_Selector,
                        ProbabilityType.CumulativeProbability);
                probabilityTypeHelper.Register(
                        ProbabilityType_Weights_Selector,
                        ProbabilityType.Weight);

                probabilityTypeHelper
                    .Bind(
                        this.WhenAnyValue(x => x.ViewModel.DistributionParameters.ProbabilityType),
                        opt => ViewModel.DistributionParameters.ProbabilityType = opt)
                    .DisposeWith(disposables);

                var interpolationMethodHelper = new RadioButtonHelper<InterpolationMethod>(null);

                interpolationMethodHelper.Register(
                        ValueInterpolation_Continuous_Option,
                        InterpolationMethod.Linear);
                interpolationMethodHelper.Register(
                        ValueInterpolation_Discrete_Option,
                        InterpolationMethod.Stepwise);
        
                interpolationMethodHelper
                    .Bind(
                        this.WhenAnyValue(x => x.ViewModel.DistributionParameters.ValueInterpolationMethod),
                        opt => ViewModel.DistributionParameters.ValueInterpolationMethod = opt)
                    .DisposeWith(disposables);
                
                // The alert is collapsed while validation succeeds and visible otherwise; its text
                // comes from the message binding below.
                this
                    .WhenAnyValue(x => x.ViewModel.ValidationResult.Success)
                    .Select(x => x ? Visibility.Collapsed : Visibility.Visible)
                    .BindTo(this, x => x.ValidationAlert.Visibility)
                    .DisposeWith(disposables);
                
                this
                    .OneWayBind(
                        ViewModel,
                        vm => vm.ValidationResult.Message,
                        v => v.ValidationAlert.Content)
                    .DisposeWith(disposables);
                
                // Validates whenever the ValidateParameters command becomes available, so the
                // alert reflects the loaded parameters before any edit.
                this
                    .WhenAnyValue(x=>x.ViewModel.ValidateParameters)
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.ValidateParameters)
                    .DisposeWith(disposables);
                
                // Order matters: a commit leads to validation, and its result drives the
                // snackbar and a rebuild of the distribution.
                _shouldCommitSignal
                    .InvokeCommand(this, x => x.ViewModel.Commit)
                    .DisposeWith(disposables);
                
                // Each value produced by Commit triggers validation; the two subscriptions below
                // then react to the validation result.
                this
                    .WhenAnyObservable(x => x.ViewModel.Commit)
                    .InvokeCommand(this, x => x.ViewModel.ValidateParameters)
                    .DisposeWith(disposables);

                this
                    .WhenAnyObservable(x => x.ViewModel.ValidateParameters)
                    .Where(x => x.Success)
                    .Do(x =>
                    {
                        if (x != null)
                        {
                            Snackbar.MessageQueue.Enqueue("Distribution saved");
                        }
                    })
                    .ToUnit()
                    .Subscribe()
                    .DisposeWith(disposables);

                // A successful validation rebuilds the Empirical with the current parameters and
                // the existing RandomSource, then invalidates dependents. Nothing is rebuilt while
                // no distribution exists yet.
                this
                    .WhenAnyObservable(x => x.ViewModel.ValidateParameters)
                    .Where(x => x.Success && ViewModel.DistributionViewModel.Distribution != null)
                    .ToUnit()
                    .Do(_ =>
                    {
                        // The new instance reuses the old one's RandomSource object, so the
                        // distribution keeps drawing from the same source across parameter edits.
                        ViewModel.DistributionViewModel.Distribution =
                            new Empirical(
                                ViewModel.DistributionParameters,
                                ViewModel.DistributionViewModel.Distribution.RandomSource);
                    })
                    .InvokeCommand(this, x => x.ViewModel.DistributionViewModel.Invalidate)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Every finished cell edit asks for a commit, so the table is validated and saved after
        /// each change.
        /// </summary>
        private void XceedGrid_EditEnded(object sender, RoutedEventArgs e)
        {
            _shouldCommitSignal.OnNext(Unit.Default);
        }

        /// <summary>
        /// Writes the typed number into the current DataRowView before Tab moves focus. e.Handled
        /// is left false, so the grid still moves to the next cell. Text that doesn't parse as a
        /// double stays in the cell unchanged.
        /// </summary>
        private void XceedGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Tab-key for commiting value entered and Selecting next cell
            if (e.Key == Key.Tab)
            {
                var xceed = sender as DataGridControl;
                var row = xceed.CurrentItem as DataRowView;
                var cell = (e.OriginalSource as Xceed.Wpf.Controls.NumericTextBox).GetVisualParent<DataCell>();

                if (cell?.IsBeingEdited == true)
                {
                    if (double.TryParse(cell.Content.ToString(), out var value))
                    {
                        cell?.EndEdit();
                        // Grid columns are keyed by DataTable column names, which Tranlsate relies
                        // on as well, so the current field name indexes the row directly.
                        row[xceed.CurrentColumnFieldName] = value;
                    }
                }
            }
        }
        #region Event handlers

        /// <summary>
        /// Copies each DataTable column's Caption to the title of the grid column with the same
        /// name; table columns without a matching grid column are skipped.
        /// </summary>
        private void Tranlsate(DataTable dataTable)
        {
            foreach (DataColumn column in dataTable.Columns.OfType<DataColumn>())
            {
                var item = XceedGrid.Columns[column.ColumnName];

                if (item != null)
                {
                    item.Title = column.Caption;
                }
            }
        }

        #endregion

        #region Toolbar button handlers

        private void PasteData(string clipboardTxt, DataGridControl xceed)
        {
            ParseData(clipboardTxt, ',');
        }

        private async void PasteDataFrom(string clipboardTxt, DataGridControl xceed)
        {
            ParseData(clipboardTxt, '\t');
        }

        /// <summary>
        /// Reads only the plain text format and parses it as tab-separated. The commit signal fires
        /// even when nothing was pasted, so validation runs either way.
        /// </summary>
        private void PasteFromClipboard()
        {
            var clipboard = Clipboard.GetDataObject();

            if (clipboard != null)
            {
                var clipboardText = clipboard.GetData(DataFormats.Text) as string;

                if (!string.IsNullOrWhiteSpace(clipboardText))
                {
                    PasteDataFrom(clipboardText, XceedGrid);
                }
            }

            _shouldCommitSignal.OnNext(Unit.Default);
        }

        #endregion

        /// <summary>
        /// Reads the "XML Spreadsheet" clipboard format, which must arrive as a MemoryStream, and
        /// returns without doing anything when it doesn't. The stream's own length is cut by one
        /// byte before reading, so the passed-in stream is changed too.
        /// </summary>
        internal static void GetClipboardRawData(DataTable dataTable, IDataObject clipboardRawData)
        {
            var rawExcelData = clipboardRawData.GetData("XML Spreadsheet") as MemoryStream;

            if (rawExcelData == null)
            {
                return;
            }

            var reader = new StreamReader(rawExcelData);

            reader.BaseStream.SetLength(reader.BaseStream.Length - 1);

            var rootXmlDoc = new XmlDocument();

            rootXmlDoc.LoadXml(reader.ReadToEnd());
        }

        /// <summary>
        /// Replaces all content of ViewModel.DataTable with the parsed text; the table is cleared
        /// first, even when the text is empty. Each line becomes one row and each delimited field
        /// one cell, and fields that don't parse as a number (current culture, any style) become
        /// 0.0. The first field is taken as is, except that a trailing % divides it by 100. Later
        /// fields are probabilities: a % suffix, or an out-of-range value when percent data is
        /// expected, makes the user decide once whether to divide by 100.
        /// </summary>
        private void ParseData(string clipboardTxt, char columnDelimiter)
        {
            var dataTable = ViewModel.DataTable;
            
            dataTable.Clear();

            if (string.IsNullOrEmpty(clipboardTxt))
            {
                return;
            }

            var sr = new StringReader(clipboardTxt);

            // BeginLoadData suspends notifications, index maintenance and constraints while rows
            // are added; EndLoadData turns them back on.
            dataTable.BeginLoadData();

            var isExpectingPercentData = false;

            // Checking if conversionHint has a % suffix or a P prefix.
            if (_conversionHint.ToString().StartsWith("P") || _conversionHint.ToString().EndsWith("%"))
            {
                isExpectingPercentData = true;
            }

            var shouldConfirmEachConversion = true;
            var shouldDivideInputValue = false;
            var shouldContinue = true;

            while (shouldContinue)
            {
                var line = sr.ReadLine();

                // Break when no more lines to read from pasted text
                if (line == null)
                {
                    break;
                }

                // Example with hint "P0" and lines "10\t0.2" then "20\t35". Row one loads as 10
                // and 0.2 with no prompt. In row two, 35 lies outside 0..1, so the prompt appears.
                // Answering Yes turns the first row's stored double into 0.002, and the new row
                // loads as 20 and 0.35.
                var fields = line.Split(columnDelimiter)
                    .Select<string, object>((x, n) =>
                    {
                        var isOriginalValueInPercentage = x.Trim().EndsWith("%");
                        // The % is stripped before parsing, so "25%" parses as 25 and the flag
                        // decides the division.
                        x = x.Replace("%", string.Empty);

                        if (double.TryParse(x, NumberStyles.Any, CultureInfo.CurrentCulture, out var number))
                        {
                            // If this is the first column, we simply accept the input.
                            if (n == 0)
                            {
                                return isOriginalValueInPercentage ? number / 100.0 : number;
                            }

                            // After this point n > 0, so we now assume it's supposed to be a probability, probably as a percentage.
                            if (isOriginalValueInPercentage || isExpectingPercentData && (number < 0.0 || number > 1.0))
                            {
                                if (shouldConfirmEachConversion)
                                {
                                    var convertedValue = number / 100.0;

                                    var convertedValueString = convertedValue.ToString(_conversionHint.ToString());

                                    var caption =
                                        "The pasted values are supposed to be percentage values, but some of the data is currently outside the range of 0% to 100%" +
                                        Environment.NewLine + "Would you like to divide the pasted values by 100?";

                                    var answer =
                                        MessageBox.Show(
                                            caption,
                                            "Input value issue",
                                            MessageBoxButton.YesNoCancel);

                                    // Any answer other than Yes or No ends the paste.
                                    // shouldContinue then makes TakeWhile drop this field and stop
                                    // evaluating the rest of the line, the row is not loaded, and
                                    // the outer loop ends. Rows loaded so far stay.
                                    if (answer != MessageBoxResult.Yes && answer != MessageBoxResult.No)
                                    {
                                        dataTable.EndLoadData();
                                        shouldContinue = false;

                                        return 0.0;
                                    }

                                    // Asked only once per paste. The answer then applies to every
                                    // later field after the first column, whether or not that
                                    // field is itself a percentage.
                                    shouldDivideInputValue = answer == MessageBoxResult.Yes;

                                    if (shouldDivideInputValue)
                                    {
                                        // Rows loaded before the question are rescaled so the
                                        // whole table shares one scale; only values stored as
                                        // double are changed, and the first column is left alone.
                                        foreach (System.Data.DataRow loadedRow in dataTable.Rows)
                                        {
                                            for (var i = 1; i < dataTable.Columns.Count; i++)
                                            {
                                                if (loadedRow[i] is double loadedValue)
                                                {
                                                    loadedRow[i] = loadedValue / 100.0;
                                                }
                                            }
                                        }
                                    }

                                    shouldConfirmEachConversion = false;
                                }
                            }

                            return shouldDivideInputValue ? number / 100.0 : number;
                        }

                        return 0.0;
                    })
                    .TakeWhile(_ => shouldContinue)
                    .ToArray();

                // TakeWhile is checked after each field's selector runs, so a cancel inside the
                // selector halts the line at once and the line never reaches LoadDataRow.
                if (shouldContinue)
                {
                    // Passing true accepts changes, so pasted rows end up in the Unchanged state
                    // rather than Added.
                    dataTable.LoadDataRow(fields, true);
                }
            }

            dataTable.EndLoadData();
        }
    }

    /// <summary>
    /// Xceed cell rule that first requires the value to parse as a double, then passes it to the
    /// optional Validator&lt;double&gt; and turns its Success and Message into a WPF
    /// ValidationResult.
    /// </summary>
    public class DistributionParameterCellValidator : CellValidationRule
    {
        private readonly Validator<double> _validator;

        public DistributionParameterCellValidator(Validator<double> validator)
        {
            _validator = validator;
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo culture, CellValidationContext context)
        {

            // Parses with the current thread culture rather than the culture argument; null values
            // and non-numbers fail with "Invalid number".
            if (value == null || !double.TryParse(value.ToString(), out var result))
            {
                return new System.Windows.Controls.ValidationResult(false, "Invalid number");
            }

            // Without a validator, any number is accepted.
            if (_validator == null)
            {
                return System.Windows.Controls.ValidationResult.ValidResult;
            }

            var validationResult = _validator?.Invoke(result);

            return new System.Windows.Controls.ValidationResult(validationResult.Success, validationResult.Message);
        }
    }
}
