#region Using Directives

using System;                                       // ArgumentNullException, Convert, DBNull
using System.ComponentModel;                        // INotifyPropertyChanged
using System.Reactive.Linq;                         // Extension methods for System.Reactive.Linq.Observable
using System.Data;                                  // DataTable

using System.Reactive;                              // For Unit struct which is returned by ReactiveCommand<Unit, Unit>

using ZenmeTix.Extensions;                               // INotifyPropertyChangedExtensions.Changed(), ICollectionExtensions.IsNullOrEmpty()
using ZenmeTix.Utility;                                  // Utility.ValidationResult

using ZenmeTix.MonteCarlo.Distributions;                 // EmpiricalParameters

using ReactiveUI;                                   // For ToProperty()

#endregion
namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// ViewModel of an Empirical Distribution.  
    /// Handles a list of Probabilities and Values for an Empirical Distribution.
    /// </summary>
    public partial class EmpiricalViewModel : ReactiveObject, IDistributionParameterViewModel
    {
        /// <summary>
        /// Create a new view model with the specified distribution parameters.  
        /// </summary>
        /// <param name="distributionParameters">The parameters to use within this viewmodel.</param>
        /// <param name="distributionViewModel">The parent IDistributionViewModel</param>
        /// <exception cref="ArgumentNullException"/>
        public EmpiricalViewModel(IDistributionParameters distributionParameters, IDistributionViewModel distributionViewModel)
        {
            // Store out parameters
            DistributionParameters = distributionParameters as EmpiricalParameters ?? throw new ArgumentNullException(nameof(distributionParameters));

            // A parameters object of any type other than EmpiricalParameters fails the cast to
            // null and is reported as ArgumentNullException, the same as a null argument.
            DistributionViewModel = distributionViewModel ?? throw new ArgumentNullException(nameof(distributionViewModel));


            #region ValidationResult & ValidateParameters()

            // Validation
            // ==========

            ValidateParameters = ReactiveCommand.Create(() => DistributionParameters.Validate());      // <ValidationResult> is Inferred

            // Goes to 'ValidationResult'
            ValidateParameters
                .ToProperty(this, nameof(ValidationResult), out _ValidationResult);      // <ValidationResult> is Inferred


            // Log any thrown exceptions
            ValidateParameters.ThrownExceptions.Echo(x => x.Message).Subscribe();

            #endregion

            #region DataTable & BuildDataTable()
            // DataTable
            // =========


            // DataTable takes the form of two fixed Columns: "Probability" & "Value"
            // The # of Rows depends on 'Probabilities' and 'Values'


            BuildDataTable = ReactiveCommand.Create(buildDataTable);      // <DataTable> is Inferred

            // Goes to 'DataTable'
            BuildDataTable
                .ToProperty(this, nameof(DataTable), out _DataTable);      // <DataTable> is Inferred

            // Log any thrown exceptions
            BuildDataTable.ThrownExceptions.Echo(x => x.Message).Subscribe();

            #endregion


            // Nothing subscribes to the result of this WhenAnyValue, so the Rows.Count > 0 flag it
            // computes is never used as a command's can-execute.
            this.WhenAnyValue(x => x.DataTable.Rows.Count, x => x.ValidationResult, x => x.Commit, (a, _, __) => a > 0);


            // Clear Table
            // ===========

            ClearDataTable = ReactiveCommand.Create(() => DataTable.Clear());      // <Unit> is Inferred
            // Log any thrown exceptions
            ClearDataTable.ThrownExceptions.Echo(x=> x.Message).Subscribe();


            // Paste
            // =====

            // Paste is only possible while both Probabilities and Values are empty
            var isPasteCanExecute = this.WhenAnyValue(x => x.DistributionParameters.Probabilities, x => x.DistributionParameters.Values,
           (a, b) => a.IsNullOrEmpty() && b.IsNullOrEmpty());

            // Paste can only run while both arrays on the parameters are null or empty. After a
            // commit that writes at least one row, paste stays disabled until the arrays are
            // emptied again.
            PasteFromClipboard = ReactiveCommand.Create(RxUiHelpers.NoOp, isPasteCanExecute);


            // Commit Changes
            // ==============

            Commit = ReactiveCommand.Create(commit, outputScheduler: RxApp.MainThreadScheduler); // <Unit> is inferred

            // Log any thrown exceptions
            Commit.ThrownExceptions.Echo(x => x.Message).Subscribe();
        }




        #region DistributionParameters & IDistributionParameterViewModel.DistributionParameters
        public EmpiricalParameters DistributionParameters { get; }

        /// <inheritdoc/>
        IDistributionParameters IDistributionParameterViewModel.DistributionParameters => DistributionParameters;


        /// <inheritdoc/>
        public IDistributionViewModel DistributionViewModel { get; }
        #endregion


        #region ParametersChanged

        /// <inheritdoc/>
        public IObservable<EventPattern<PropertyChangedEventArgs>> ParametersChanged =>
            DistributionParameters
            .Changed()
            .Where(_ => AreChangeNotificationsEnabled());
        #endregion


        /// <summary>
        /// Paste the contents from the clipboard into the DistributionParameters.
        /// </summary>
        public ReactiveCommand<Unit, Unit> PasteFromClipboard { get; }

        #region DataTable

        /// <summary>
        /// The value stays null until BuildDataTable first runs, so clearing or committing before
        /// that throws a NullReferenceException inside the command. Those exceptions go to
        /// ThrownExceptions.
        /// </summary>
        readonly ObservableAsPropertyHelper<DataTable> _DataTable;
        /// <summary>
        /// The DataTable that will be displayed in the UI
        /// </summary>
        public DataTable DataTable => _DataTable.Value;


        /// <summary>
        /// Builds the data table
        /// </summary>
        public ReactiveCommand<Unit, DataTable> BuildDataTable { get; }
        #endregion

        #region ClearDataTable

        /// <summary>
        /// Command used to clear the DataTable.
        /// </summary>
        /// <returns></returns>
        public ReactiveCommand<Unit, Unit> ClearDataTable { get; }
        #endregion

        #region buildDataTable()
        private DataTable buildDataTable()
        {
            // A new table is built on each execution and replaces DataTable through the property
            // helper, so edits in the previous table that were not committed are dropped.
            var dataTable = new DataTable();
            // Cells are typed as double, so DataTable rejects input that cannot convert to double.
            // Column 0 is Probability and column 1 is Value, and commit reads them by those
            // positions.
            dataTable.Columns.Add("Probability", typeof(double));
            dataTable.Columns.Add("Value", typeof(double));

            // The loop bound comes from Values only; Probabilities is indexed with the same i, so
            // it must be at least as long as Values or an IndexOutOfRangeException is thrown. If
            // DistributionParameters or Values is null, the comparison against a null int? is
            // false and the table keeps its two columns with no rows.
            for (int i = 0; i < DistributionParameters?.Values?.Length; i++)
            {
                // Add Each Row
                var dataRow = dataTable.NewRow();
                dataRow[0] = DistributionParameters.Probabilities[i];
                dataRow[1] = DistributionParameters.Values[i];

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }
        #endregion

        #region ValidateParameters 

        /// <summary>
        /// The value stays null until ValidateParameters first runs.
        /// </summary>
        readonly ObservableAsPropertyHelper<ValidationResult> _ValidationResult;
        /// <summary>
        /// Return the validation result gathered from the parameters.
        /// </summary>
        public ValidationResult ValidationResult => _ValidationResult.Value;

        /// <summary>
        /// Command used to Validate the Distribution Parameters.
        /// </summary>
        public ReactiveCommand<Unit, ValidationResult> ValidateParameters { get; }

        #endregion

        /// <summary>
        /// Command used to write the rows of the DataTable back into the DistributionParameters.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Commit { get; }

        #region commit()
        private void commit()
        {
            // Both arrays are sized from the same row count, so the committed probabilities and
            // values always have equal length, and zero rows commit two empty arrays.
            double[] probabilities = new double[DataTable.Rows.Count];
            double[] values = new double[DataTable.Rows.Count];

            #region Probabilities
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                // Need to handle case when a 'Paste' is a 'Not a Number'
                probabilities[i] = DataTable.Rows[i][0] is DBNull ? 0.0d : Convert.ToDouble(DataTable.Rows[i][0]);
            }
            #endregion Probabilities
            #region Values
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                // Need to handle case when a 'Paste' is a 'Not a Number'
                values[i] = DataTable.Rows[i][1] is DBNull ? 0.0d : Convert.ToDouble(DataTable.Rows[i][1]);
            }
            #endregion Values


            // Probabilities is assigned before Values, so each assignment raises its own change
            // notification. Listeners of ParametersChanged see one intermediate state where the
            // new probabilities sit beside the old values.
            DistributionParameters.Probabilities = probabilities;
            DistributionParameters.Values = values;
        }
        #endregion
    }
}
