/*
 * Lists the data paths that a probabilistic input may be correlated with and tracks which one is
 * selected. On Commit it builds the correlated pair between the input and the chosen path.
 * Existing correlations in the portfolio decide how it does this: with none, a new correlation is
 * created at the definition's default rho. With one, that correlation is extended by a matrix row
 * and column. With more than one, the command fails. Cancel yields null, and CorrelatedPair keeps
 * the last value that Commit produced.
 */
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZenmeTix.Wpf.Controls
{
    public class AddCorrelationDialogViewModel : ReactiveObject
    {
        #region Data members
        private readonly ProbabilisticInputViewModel _inputVm;

        private int _Selection;
        private readonly ObservableAsPropertyHelper<CorrelatedPairViewModel> _CorrelatedPair;
        #endregion
        #region Constructors
        public AddCorrelationDialogViewModel(ProbabilisticInputViewModel inputVm, IAllowedCorrelationProvider provider = null)
        {
            _inputVm = inputVm ?? throw new ArgumentNullException(nameof(inputVm));
            // A missing provider is replaced by a shared default instance, so provider is never
            // null below.
            provider = provider ?? NoAllowedCorrelationProvider.Instance;

            this.Title = inputVm.PropertyPath;
            // Each allowed pair offers the path on its other side from this input.
            this.AllowedPairs = provider.GetAllowedPairs(inputVm.VariableName, inputVm.PropertyPath, inputVm.Portfolio)
                .Select(x => (x.definition, dataPath: x.dataPath1 == inputVm.PropertyPath ? x.dataPath2 : x.dataPath1))
                .Select(x => (x.definition, x.dataPath, ParameterService.Current.TryGetInfo(x.dataPath).info?.DisplayName))
                .ToList();

            // AllowedPairs is get-only, so the can-execute value is computed once: Commit stays
            // disabled when the list is empty.
            this.Commit = ReactiveCommand.CreateFromObservable(commitAsync, this.WhenAnyValue(x => x.AllowedPairs).Select(x => x.Count > 0));
            this.Cancel = ReactiveCommand.Create(() => default(CorrelatedPairViewModel));

            // Only Commit feeds this property; running Cancel leaves CorrelatedPair unchanged.
            this._CorrelatedPair = this.Commit.ToProperty(this, x => x.CorrelatedPair);
        }
        #endregion
        #region Bindable Properties
        public string Title { get; }

        public IList<(CorrelationDefinition definition, string dataPath, string displayName)> AllowedPairs { get; }

        public int Selection
        {
            get => _Selection;
            set => this.RaiseAndSetIfChanged(ref _Selection, value);
        }

        public CorrelatedPairViewModel CorrelatedPair => _CorrelatedPair.Value;

        public ReactiveCommand<Unit, CorrelatedPairViewModel> Commit { get; }
        public ReactiveCommand<Unit, CorrelatedPairViewModel> Cancel { get; }
        #endregion

        #region Commit Command Handler
        private IObservable<CorrelatedPairViewModel> commitAsync()
        {
            // Defer postpones the work until the command executes. An exception from
            // CreateCorrelatedPair, such as NotSupportedException, then surfaces as an error of
            // the command rather than being thrown directly.
            return Observable.Defer(() => Observable.Return(this.CreateCorrelatedPair()));
        }

        public CorrelatedPairViewModel CreateCorrelatedPair()
        {
            // Selection is not range-checked, and an index outside AllowedPairs throws from the
            // list indexer. primaryDataPath here is the path on the other side of the input.
            var (definition, primaryDataPath, _) = this.AllowedPairs[this.Selection];

            CorrelationViewModel correlationVm = null;


            var existingCorrelations = new List<ICorrelation>();
            foreach (var correlation in _inputVm.Portfolio.Correlations)
            {
                // The test is a substring match. A correlation is kept when any parameter path
                // contains the input's path or the selected path; for example "Well.Rate.Max"
                // matches "Well.Rate".
                var ruleOut = !correlation.Parameters.Any(x => x.DataPath.Contains(_inputVm.PropertyPath));
                if (ruleOut)
                {
                    ruleOut = !correlation.Parameters.Any(x => x.DataPath.Contains(primaryDataPath));
                        
                    if (ruleOut)
                        continue;
                }
                
                existingCorrelations.Add(correlation);
            }

            if (existingCorrelations.Count == 1)
            {
                // The selected path is passed first, so it is looked up before the input's own
                // path.
                correlationVm = this.addToExistingCorrelation(definition, primaryDataPath, _inputVm.PropertyPath, _inputVm.Portfolio);
            }

            if (existingCorrelations.Count < 1)
            {
                correlationVm = CorrelationService.Current.AddNewCorrelation(
                    definition,
                    _inputVm.PropertyPath,
                    primaryDataPath,
                    definition.DefaultRho);
            }

            if (existingCorrelations.Count > 1)
            {
                throw new NotSupportedException();
            }

            // Among the pairs that involve the selected path, this takes the one whose other end
            // is this input, or null if there is none.
            return correlationVm.GetPairs(primaryDataPath, CorrelatedPairDataPathCardinality.Either)
                .FirstOrDefault(x => x.PrimaryDataPath.Equals(_inputVm.PropertyPath) ||
                                     x.SecondaryDataPath.Equals(_inputVm.PropertyPath));
        }

        /// <summary>
        /// Finds the correlation for either path and adds the definition unless a MostlyEquals
        /// match already exists. It then grows the matrix by one variable and rebuilds the pairs.
        /// </summary>
        private CorrelationViewModel addToExistingCorrelation(CorrelationDefinition definition, string dataPath1, string dataPath2,
            IMonteCarloPortfolio portfolio = null)
        {
            // When no portfolio is given, the active portfolio is used, cast to
            // IMonteCarloPortfolio.
            portfolio = portfolio ?? ZenmeTixApp.Current.Portfolios.Active as IMonteCarloPortfolio;
            var correlationVm = CorrelationService.Current.GetCorrelationViewModelFor(dataPath1, portfolio);
            correlationVm = correlationVm ?? CorrelationService.Current.GetCorrelationViewModelFor(dataPath2, portfolio);

            if (!correlationVm.Correlation.Definitions.Any(x => x.MostlyEquals(definition)))
            {
                correlationVm.Correlation.Definitions.Add(definition);
            }

            // The matrix is square, so a column of ColumnCount zeros matches the row count. The
            // new row needs RowCount + 1 entries because the column has already been added.
            var columnAdd =
                MathNet.Numerics.LinearAlgebra.Vector<double>.Build.DenseOfEnumerable(
                    Enumerable.Repeat(0d, correlationVm.Correlation.CorrelationMatrix.ColumnCount));
            var rowAdd =
                MathNet.Numerics.LinearAlgebra.Vector<double>.Build.DenseOfEnumerable(
                    Enumerable.Repeat(0d, correlationVm.Correlation.CorrelationMatrix.RowCount + 1));

            // The inserts return new matrices, so the result must be assigned back. For a 3×3
            // matrix, a column is appended at index 3 (giving 3×4), then a row at index 3 (giving
            // 4×4).
            correlationVm.Correlation.CorrelationMatrix = correlationVm.Correlation.CorrelationMatrix
                .InsertColumn(correlationVm.Correlation.CorrelationMatrix.ColumnCount, columnAdd)
                .InsertRow(correlationVm.Correlation.CorrelationMatrix.RowCount, rowAdd);

            // The new variable's diagonal entry is set to 1, and its correlations with every other
            // variable are 0; in the 4×4 example this is cell [3,3].
            correlationVm.Correlation.CorrelationMatrix[correlationVm.Correlation.CorrelationMatrix.RowCount - 1,
                correlationVm.Correlation.CorrelationMatrix.ColumnCount - 1] = 1d;
            
            // RebuildPairs runs inside the scope returned by SuspendNotifications(false), and the
            // using ends that scope even if the rebuild throws.
            using (CorrelationService.Current.SuspendNotifications(false))
            {
                correlationVm.RebuildPairs();
            }

            return correlationVm;
        }
        #endregion
    }
}
