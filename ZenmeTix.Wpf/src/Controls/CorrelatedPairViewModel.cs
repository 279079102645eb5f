/*
 * Edits one correlation coefficient between two parameters of a shared CorrelationViewModel and
 * previews the result as a scatter chart and a matrix table. StartEditing builds, on a pool
 * thread, a copy of the shared correlation with Rho written in and made consistent if needed. Its
 * tuple feeds ForceResult and WorkingCopy, and a non-null WorkingCopy enables BuildDataTableAsync,
 * which renders a correlation's lower triangle as strings. Commit asks ConfirmCommit, rebuilds the
 * copy and passes it to CopyInternals with the shared correlation, while Cancel emits null.
 * BuildScatterSeries samples a Gaussian copula of the two parameters to fill ChartSeries.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using ZenmeTix.Annotations;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Charting;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls;

/// <summary>
/// Only IsReadOnly, IsEnabled and Rho change after construction and raise change notifications;
/// everything else is fixed by the constructor.
/// </summary>
public class CorrelatedPairViewModel : ReactiveObject, ICopiesByValue<CorrelatedPairViewModel> {
  private bool _IsReadOnly;
  private bool _IsEnabled;
  /// <summary>
  /// Holds Rho exactly as set; clamping happens only in the getter, so change detection compares
  /// raw values.
  /// </summary>
  private double _Rho;

  private readonly ObservableAsPropertyHelper<ScatterSeries> _ChartSeries;

  private readonly ObservableAsPropertyHelper<ForceCorrelationConsistencyResult> _ForceResult;

  private readonly ObservableAsPropertyHelper<ICorrelation> _WorkingCopy;

  private readonly ObservableAsPropertyHelper<DataTable> _DataTable;


  /// <summary>
  /// Commit waits on the bool returned by whoever handles this interaction; true lets the copy-back
  /// proceed.
  /// </summary>
  public Interaction<Unit, bool> ConfirmCommit { get; } = new();


  /// <summary>
  /// The two indexes locate the pair's cells in the correlation matrix; the data paths must not be
  /// null. MinimumRho and MaximumRho are only stored here.
  /// </summary>
  public CorrelatedPairViewModel(CorrelationViewModel correlationVm, IParameterInfo parameterInfo1, string dataPath1, int index1, IParameterInfo parameterInfo2, string dataPath2, int index2, double initialRho, double minimumRho = -1d, double maximumRho = 1d, bool isUndefined = false) {
    CorrelationVm = correlationVm;

    PrimaryParameterInfo = parameterInfo1;
    PrimaryDataPath = dataPath1 ?? throw new ArgumentNullException(nameof(PrimaryDataPath));
    PrimaryIndex = index1;

    SecondaryParameterInfo = parameterInfo2;
    SecondaryDataPath = dataPath2 ?? throw new ArgumentNullException(nameof(SecondaryDataPath));
    SecondaryIndex = index2;

    Rho = initialRho;
    MinimumRho = minimumRho;
    MaximumRho = maximumRho;

    IsUndefined = isUndefined;
    IsReadOnly = false;
    IsEnabled = true;

    var startEditingCanExec = Observable.Return(true);
    StartEditing = ReactiveCommand.CreateFromObservable(buildConsistentCopyAsync, startEditingCanExec);

    // StartEditing yields one tuple that is split into two properties: Item2 feeds WorkingCopy and
    // Item1 feeds ForceResult.
    StartEditing.Select(it => it.Item2)
      .ToProperty(this, it => it.WorkingCopy, out _WorkingCopy);

    StartEditing.Select(it => it.Item1)
      .ToProperty(this, it => it.ForceResult, out _ForceResult);

    // Cancel emits null, whereas Commit emits this view model.
    Cancel = ReactiveCommand.CreateFromObservable<Unit, CorrelatedPairViewModel>(_ => Observable.Return<CorrelatedPairViewModel>(null));

    // Commit is disabled once forcing consistency finds no solution.
    var commitCanExec = (from fr in this.WhenAnyValue(it => it.ForceResult)
                         select fr != ForceCorrelationConsistencyResult.UnableToFindSolution);

    // The answer is observed on the main thread, so the rebuild and copy-back run there. A
    // declined confirmation copies nothing, but the command still emits this. The copy is rebuilt
    // from the current Rho rather than taken from WorkingCopy.
    Commit = ReactiveCommand.CreateFromObservable(() => ConfirmCommit.Handle(Unit.Default).ObserveOn(RxApp.MainThreadScheduler)
                                                                                           .Do(shouldContinue => {
                                                                                             if ( !shouldContinue ) {
                                                                                               return;
                                                                                             }

                                                                                             var pair = buildConsistentCopy();
                                                                                             pair.Item2.CopyInternals(CorrelationVm.Correlation);
                                                                                           })
                                                                                           .Select(_ => this), commitCanExec);

    Edit = ReactiveCommand.Create(RxUiHelpers.NoOp);

    Func<CorrelationViewModel, bool> buildScatterSeriesCanExecute = it => it != null;

    // CorrelationVm is get-only, so this can-execute value does not change after construction.
    BuildScatterSeries = ReactiveCommand.CreateFromObservable(buildScatterSeriesAsync
                                                            , this.WhenAnyValue(it => it.CorrelationVm)
                                                                  .Select(buildScatterSeriesCanExecute));

    BuildScatterSeries.ToProperty(this, x => x.ChartSeries, out _ChartSeries);

    Func<ICorrelation, bool> buildDataTableCanExecute = it => it != null;

    // Executable only once StartEditing has produced a WorkingCopy; the correlation to tabulate is
    // still passed as the command parameter.
    BuildDataTableAsync = ReactiveCommand.CreateFromObservable<ICorrelation, DataTable>(buildDataTableAsync
                                                             , this.WhenAnyValue(it => it.WorkingCopy)
                                                                   .Select(buildDataTableCanExecute));

    BuildDataTableAsync.ToProperty(this, x => x.DataTable, out _DataTable);
  }

  public CorrelationViewModel CorrelationVm { get; }

  public IParameterInfo PrimaryParameterInfo { get; }

  public string PrimaryDataPath { get; }

  public int PrimaryIndex { get; }


  public IParameterInfo SecondaryParameterInfo { get; }

  public string SecondaryDataPath { get; }

  public int SecondaryIndex { get; }


  public bool IsReadOnly {
    get => _IsReadOnly;
    set => this.RaiseAndSetIfChanged(ref _IsReadOnly, value);
  }

  public bool IsUndefined { get; }

  public bool IsEnabled {
    get => _IsEnabled;
    set => this.RaiseAndSetIfChanged(ref _IsEnabled, value);
  }

  public double MinimumRho { get; }

  public double MaximumRho { get; }

  public double Rho {
    // Keeps the value strictly inside (-1, 1); for example, setting 1.0 reads back as 0.999999998.
    get => MoreMath.Clamp(_Rho, -0.999999998, 0.999999998);
    set => this.RaiseAndSetIfChanged(ref _Rho, value);
  }

  public ScatterSeries ChartSeries => _ChartSeries.Value;


  /// <summary>
  /// Passes the clamped Rho; IsReadOnly and IsEnabled start again at false and true in the new
  /// instance.
  /// </summary>
  public CorrelatedPairViewModel Copy() {
    return new CorrelatedPairViewModel(CorrelationVm, PrimaryParameterInfo, PrimaryDataPath, PrimaryIndex, SecondaryParameterInfo, SecondaryDataPath, SecondaryIndex, Rho, MinimumRho, MaximumRho, IsUndefined);
  }

  /// <summary>
  /// Same pair with primary and secondary exchanged, so the matrix indexes and chart axes trade
  /// places.
  /// </summary>
  public CorrelatedPairViewModel CopyAndSwap() {
    return new CorrelatedPairViewModel(CorrelationVm, SecondaryParameterInfo, SecondaryDataPath, SecondaryIndex, PrimaryParameterInfo, PrimaryDataPath, PrimaryIndex, Rho, MinimumRho, MaximumRho, IsUndefined);
  }


  public ReactiveCommand<Unit, CorrelatedPairViewModel> Commit { get; }

  public ReactiveCommand<Unit, CorrelatedPairViewModel> Cancel { get; }

  public ReactiveCommand<Unit, Unit> Edit { get; }

  public ForceCorrelationConsistencyResult ForceResult => _ForceResult.Value;

  public ICorrelation WorkingCopy => _WorkingCopy.Value;


  public ReactiveCommand<Unit, (ForceCorrelationConsistencyResult, ICorrelation)> StartEditing { get; }

  /// <summary>
  /// Defer delays buildConsistentCopy until subscription, and SubscribeOn moves that subscription
  /// to the task pool, so the work runs off the UI thread on each execution.
  /// </summary>
  private IObservable<(ForceCorrelationConsistencyResult, ICorrelation)> buildConsistentCopyAsync() {
    return Observable.Defer(() => Observable.Return(buildConsistentCopy()))
                     .SubscribeOn(RxApp.TaskpoolScheduler);
  }

  /// <summary>
  /// Works on a copy so the shared correlation stays untouched until Commit copies the result back.
  /// The result is NoAdjustments unless the edited matrix fails the consistency check.
  /// </summary>
  private (ForceCorrelationConsistencyResult, ICorrelation) buildConsistentCopy() {
    var forceType = ForceCorrelationConsistencyResult.NoAdjustments;
    var clone = CorrelationVm.Correlation.Copy();

    // Both cells are written to keep the matrix symmetric.
    clone.CorrelationMatrix[PrimaryIndex, SecondaryIndex] = Rho;
    clone.CorrelationMatrix[SecondaryIndex, PrimaryIndex] = Rho;

    if ( !clone.IsInternallyConsistent ) {
      // The edited index pair is passed along, and the returned result replaces NoAdjustments.
      forceType = clone.ForceConsistency((PrimaryIndex, SecondaryIndex));
    }

    return (forceType, clone);
  }


  public ReactiveCommand<Unit, ScatterSeries> BuildScatterSeries { get; }

  private IObservable<ScatterSeries> buildScatterSeriesAsync() {
    return Observable.Defer(() => Observable.Return(buildScatterSeries()))
                     .SubscribeOn(RxApp.TaskpoolScheduler);
  }

  private ScatterSeries buildScatterSeries() {
    // Parameters without a unit get a blank unit with factor 1 that still carries their number
    // format.
    UnitOfMeasurement getUnitOfMeasurement(IParameterInfo info) {
      if ( info.UnitOfMeasurement != UnitOfMeasurement.Empty ) {
        return info.UnitOfMeasurement;
      }

      return new UnitOfMeasurement(string.Empty, string.Empty, 1d, UnitOfMeasurementType.General, info.NumberFormat);
    }

    // A one-pair correlation between the two data paths drives the copula for this preview only.
    var corr = new Correlation(PrimaryDataPath, SecondaryDataPath, MoreMath.Clamp(Rho, -0.999999999, 0.999999999));
    var copula = GaussianCopula.CreateNew(CorrelationVm.Distributions, corr);

    // An invalid copula leaves ChartSeries null instead of throwing.
    if ( !copula.IsValid() ) {
      return null;
    }

    // 5,000 joint samples are split into columns; columns 0 and 1 become the X and Y values.
    var values = copula.Sample(5_000)
                       .ToColumnArrays();

    var series = new ScatterSeries(values[0], values[1]) {
      Color = Observable.Return<Color>(Colors.Black),
      XTitle = PrimaryParameterInfo.DisplayName,
      YTitle = SecondaryParameterInfo.DisplayName,
      XUnitOfMeasurement = getUnitOfMeasurement(PrimaryParameterInfo),
      YUnitOfMeasurement = getUnitOfMeasurement(SecondaryParameterInfo)
    };

    return series;
  }


  [CanBeNull]
  public DataTable DataTable => _DataTable.Value;

  public ReactiveCommand<ICorrelation, DataTable> BuildDataTableAsync { get; }

  /// <summary>
  /// Same deferred, pool-thread pattern as the other builders, capturing corr for the run.
  /// </summary>
  private IObservable<DataTable> buildDataTableAsync(ICorrelation corr) {
    return Observable.Defer(() => Observable.Return(buildDataTable(corr)))
                     .SubscribeOn(RxApp.TaskpoolScheduler);
  }

  private DataTable buildDataTable(ICorrelation corr) {
    var result = new DataTable();

    result.Columns.Add("Label", typeof(string));

    // Every enabled pair touching any parameter of corr, with duplicates removed.
    var pairs = corr.Parameters.SelectMany(x => CorrelationService.Current.GetPairsFor(x.DataPath))
                    .Distinct()
                    .Where(x => x.IsEnabled)
                    .ToList();

    // The sorted matrix indexes that appear in those pairs; each one gets a column and a row, so
    // table positions differ from matrix indexes.
    var indexes = pairs.SelectMany(x => new[] {
                                     x.PrimaryIndex,
                                     x.SecondaryIndex
                                   })
                       .Distinct()
                       .OrderBy(x => x)
                       .ToList();

    var headerInfos = new System.Collections.Generic.List<IParameterInfo>(indexes.Count);

    foreach ( var index in indexes ) {
      // Looks up by code name first, then falls back to the data path.
      var (found, info) = ParameterService.Current.TryGetInfo(corr.Parameters[index].CodeName);

      if ( !found ) {
        (_, info) = ParameterService.Current.TryGetInfo(corr.Parameters[index].DataPath);
      }

      var header = info.ShortDisplayName;
      var increment = 1;

      while ( result.Columns.Contains(header) ) {
        header = $"{header} ({increment})";
      }

      result.Columns.Add(header, typeof(string));

      headerInfos.Add(info);
    }

    // Indexed by matrix indexes, not table positions.
    var primaryArray = corr.CorrelationMatrix.LowerTriangle();

    for ( var rowIndex = 0; rowIndex < indexes.Count; ++rowIndex ) {
      var row = result.NewRow();

      // The row label uses the display name directly, not the possibly suffixed column header.
      row[0] = headerInfos[rowIndex].ShortDisplayName;

      for ( var columnIndex = 0; columnIndex < indexes.Count; ++columnIndex ) {
        // Diagonal cells show "1", cells above it stay blank, and only the lower triangle shows
        // values.
        if ( rowIndex == columnIndex ) {
          row[columnIndex + 1] = "1";
        }
        else if ( rowIndex < columnIndex ) {
          row[columnIndex + 1] = string.Empty;
        }
        else {
          // A table position maps back to matrix indexes; for example, with indexes [0, 2, 5], row
          // 2 and column 0 read primaryArray[5, 0], and 0.123456 rounds to 0.1235.
          var primaryNumber = Math.Round(primaryArray[indexes[rowIndex], indexes[columnIndex]], 4);
          var pair = pairs.Find(x => x.PrimaryIndex == indexes[rowIndex] && x.SecondaryIndex == indexes[columnIndex] || x.PrimaryIndex == indexes[columnIndex] && x.SecondaryIndex == indexes[rowIndex]);

          // "⁺⁺" marks this view model's own pair in either order; "⁺" marks another pair whose
          // IsUndefined is false.
          if ( indexes[rowIndex] == PrimaryIndex && indexes[columnIndex] == SecondaryIndex || indexes[rowIndex] == SecondaryIndex && indexes[columnIndex] == PrimaryIndex ) {
            row[columnIndex + 1] = $"{primaryNumber}⁺⁺";
          }
          else if ( pair?.IsUndefined == false ) {
            row[columnIndex + 1] = $"{primaryNumber}⁺";
          }
          else {
            // Pairs that are not found or are undefined show the bare number.
            row[columnIndex + 1] = $"{primaryNumber}";
          }
        }
      }

      result.Rows.Add(row);
    }

    return result;
  }
}
