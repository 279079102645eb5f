/*
 * Presents an ICorrelation as a list of editable parameter pairs and produces sample draws from
 * it. At construction it builds the pair list from the correlation's parameters and definitions.
 * When the correlation has no definitions, it first fills them in from the correlation service. It
 * also wires ReactiveUI commands that sample a Gaussian copula into Samples, build DataTable, and
 * copy correlation-matrix entries into each pair's Rho. Executing Invalidate triggers both the
 * sampling and the table commands, which refreshes Samples and DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using ZenmeTix.Annotations;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Random;

namespace ZenmeTix.Wpf.Controls
{
	public class CorrelationViewModel : ReactiveObject, IValidatable
	{
		private IList<CorrelatedPairViewModel> _correlatedPairs;
		private int _SampleCount;
		private readonly ObservableAsPropertyHelper<Matrix<double>> _Samples;
		private readonly ObservableAsPropertyHelper<DataTable> _DataTable;
		private readonly IDistributionFactory _distributionFactory;
		private readonly Func<System.Random> _randomSourceProvider;

		public CorrelationViewModel(
			[NotNull] ICorrelation correlation,
			IDistributionMap distributions,
			IDistributionFactory distributionFactory = null,
			Func<System.Random> randomSourceProvider = null)
		{
			// Always the same random source
			randomSourceProvider = randomSourceProvider ?? (() => new SystemRandomSource(24601));
			_randomSourceProvider = randomSourceProvider;

			// Get distribution settings
			_distributionFactory = distributionFactory
				?? ZenmeTixApp.CurrentMonteCarlo.DistributionFactory
				?? DistributionFactory.Default;

			Correlation = correlation;
			Distributions = distributions;

			_correlatedPairs = buildPairs();
			SampleCount = 10000;

			// Generate a sample correlation
			var invokeUpdateSample = this
				.WhenAnyValue(x => x.Correlation)
				.Select(x => x != null);

			// The command can execute only while Correlation is non-null; Correlation is get-only,
			// so this is settled at construction.
			SampleCorrelationAsync = ReactiveCommand.CreateFromObservable(
				() => sampleCorrelationAsync(),
				invokeUpdateSample);

			// Samples holds the latest matrix the command produced; it is null until the first run
			// completes, and also when no copula could be created.
			SampleCorrelationAsync.ToProperty(
				this,
				x => x.Samples,
				out _Samples);

			// Convert to datatable (much handy)
			var invokeDataTableBuild = this
				.WhenAnyValue(x => x.Correlation)
				.Select(x => x != null);

			BuildDataTableAsync = ReactiveCommand.CreateFromObservable(
				() => buildDataTableAsync(),
				invokeDataTableBuild);

			BuildDataTableAsync.ToProperty(
				this,
				x => x.DataTable,
				out _DataTable);

			UpdatePairs = ReactiveCommand.CreateFromObservable<IEnumerable<CorrelatedPairViewModel>, IEnumerable<CorrelatedPairViewModel>>(
				pairs => updatePairsAsync(pairs));

			// Invalidate does nothing itself; each execution is forwarded to the two commands
			// below.
			Invalidate = ReactiveCommand.CreateFromObservable<Unit, Unit>(RxUiHelpers.NoOp);

			// InvokeCommand checks CanExecute first, so an Invalidate arriving while a sample is
			// still being drawn does not start a second run.
			Invalidate.InvokeCommand(SampleCorrelationAsync);
			Invalidate.InvokeCommand(BuildDataTableAsync);
		}

		public ICorrelation Correlation { get; }

		public IDistributionMap Distributions { get; }

		public int SampleCount
		{
			get => _SampleCount;
			set => this.RaiseAndSetIfChanged(ref _SampleCount, value);
		}

		public ReactiveCommand<Unit, Unit> Invalidate { get; }

		[CanBeNull]
		public Matrix<double> Samples => _Samples.Value;

		public ReactiveCommand<IEnumerable<CorrelatedPairViewModel>, IEnumerable<CorrelatedPairViewModel>> UpdatePairs { get; }
		/// <summary>
		/// Defer postpones the update until the command subscribes, so the work happens on each
		/// execution rather than at creation.
		/// </summary>
		private IObservable<IEnumerable<CorrelatedPairViewModel>> updatePairsAsync(IEnumerable<CorrelatedPairViewModel> pairs) =>
			Observable.Defer(() => Observable.Return(updatePairs(pairs)));
		private IEnumerable<CorrelatedPairViewModel> updatePairs(IEnumerable<CorrelatedPairViewModel> pairs)
		{
			// A null argument means all pairs currently held by this view model.
			pairs = pairs ?? this._correlatedPairs;

			// Consistency is forced first so the Rho values come from the adjusted matrix; this
			// mutates the shared Correlation object.
			if (!Correlation.IsInternallyConsistent)
			{
				Correlation.ForceConsistency();
			}

			foreach (var pair in pairs)
			{
				// PrimaryIndex and SecondaryIndex are positions in Correlation.Parameters, set
				// when buildPairs created the pair.
				pair.Rho = Correlation.CorrelationMatrix[pair.PrimaryIndex, pair.SecondaryIndex];
			}
			return pairs;
		}

		public void RebuildPairs() => _correlatedPairs = buildPairs();

		/// <summary>
		/// Filtering is deferred: the predicate runs on each enumeration, over the list held at
		/// call time, so a later RebuildPairs does not change a sequence already returned. A match
		/// is exact on a parameter-info code name or a substring of a data path; for example,
		/// "Rate" also matches any path containing "InterestRate".
		/// </summary>
		public IEnumerable<CorrelatedPairViewModel> GetPairs(
			string codeNameOrDataPath,
			CorrelatedPairDataPathCardinality inputCardinality = CorrelatedPairDataPathCardinality.Either)
		{
			return _correlatedPairs.Where(x =>
			{
				switch (inputCardinality)
				{
					case CorrelatedPairDataPathCardinality.AsPrimary:
					{
						if (x.PrimaryParameterInfo.CodeName.Equals(codeNameOrDataPath))
						{
							// The primary parameter-info indicates it as primary
							return true;
						}

						// The primary data-path IS codeName, or the data-path CONTAINS codeName
						return x.PrimaryDataPath.Contains(codeNameOrDataPath);
					}
					case CorrelatedPairDataPathCardinality.AsSecondary:
					{
						if (x.SecondaryParameterInfo.CodeName.Equals(codeNameOrDataPath))
						{
							// The secondary parameter-info indicates it as secondary
							return true;
						}

						// The secondary data-path IS codeName, or the data-path CONTAINS codeName
						return x.SecondaryDataPath.Contains(codeNameOrDataPath);
					}
					default:
					{
						// Either is covered by the alternative route
						if (x.PrimaryParameterInfo.CodeName.Equals(codeNameOrDataPath)
							|| x.SecondaryParameterInfo.CodeName.Equals(codeNameOrDataPath))
						{
							// One of the primary-info parameter codenames match
							return true;
						}

						// Either a primary/secondary data-path IS codeName, or the data-path CONTAINS codeName
						return (!x.PrimaryDataPath.IsNullOrEmpty() && x.PrimaryDataPath.Contains(codeNameOrDataPath))
							|| (!x.SecondaryDataPath.IsNullOrEmpty() && x.SecondaryDataPath.Contains(codeNameOrDataPath));
					}
				}
			});
		}

		// Command cannot be executed while it is already executing
		public ReactiveCommand<Unit, Matrix<double>> SampleCorrelationAsync { get; }
		/// <summary>
		/// With no copula, a null matrix is returned without sampling; otherwise SampleCount, read
		/// at execution time, samples are drawn on the task-pool scheduler.
		/// </summary>
		private IObservable<Matrix<double>> sampleCorrelationAsync() =>
			Observable.Defer(() =>
			{
				var copula = GaussianCopula.CreateNew(Distributions, Correlation);
				if (copula == null)
				{
					return Observable.Return<Matrix<double>>(null);
				}

				return Observable
					.Defer(() => Observable.Return(copula.Sample(SampleCount)))
					.SubscribeOn(RxApp.TaskpoolScheduler);
			});

		[CanBeNull]
		public DataTable DataTable => _DataTable.Value;

		public ReactiveCommand<Unit, DataTable> BuildDataTableAsync { get; }
		/// <summary>
		/// The table is built on the task-pool scheduler, and DataTable exposes the latest result.
		/// </summary>
		private IObservable<DataTable> buildDataTableAsync() =>
			Observable
				.Defer(() => Observable.Return(buildDataTable()))
				.SubscribeOn(RxApp.TaskpoolScheduler);

		private DataTable buildDataTable()
		{
			var correlation = Correlation;

			var table = new DataTable();

			return table;
		}

		/// <summary>
		/// Pairs are matched by code name first; only when that yields none is the lookup repeated
		/// by data path.
		/// </summary>
		private IList<CorrelatedPairViewModel> buildPairs()
		{
			if (Correlation.Definitions.Count < 1)
			{
				addDefinitionsFromConfig();
			}

			var ret = buildPairs(x => x.CodeName);
			if (ret.Count < 1)
			{
				ret = buildPairs(x => x.DataPath);
			}

			return ret;
		}

		private void addDefinitionsFromConfig()
		{
			// Adds each service definition that names any parameter's code name on either side.
			// Distinct stops a definition shared by two parameters from being added twice; for
			// example, parameters X and Y with an X–Y definition select it twice but add it once.
			Correlation.Parameters
				.SelectMany(parameterInfo => CorrelationService.Current.Definitions
					.Where(def =>
						def.Primary == parameterInfo.CodeName ||
						def.Secondary == parameterInfo.CodeName))
				.Distinct()
				.ForEach(x => Correlation.Definitions.Add(x));
		}

		/// <summary>
		/// Visits each unordered parameter pair once (j &gt; i), so n parameters give at most
		/// n(n-1)/2 pairs; for example, four parameters check six. Pairs with no definition are
		/// skipped.
		/// </summary>
		private IList<CorrelatedPairViewModel> buildPairs(Func<CorrelatedParameterInfo, string> lookupSelector)
		{
			var ret = new List<CorrelatedPairViewModel>();
			for (var i = 0; i < Correlation.Parameters.Count; i++)
			{
				var primaryParameterInfo = Correlation.Parameters[i];
				var info1              = ParameterService.Current.TryGetInfo(lookupSelector(primaryParameterInfo)).info;
				for (var j = i + 1; j < Correlation.Parameters.Count; j++)
				{
					var secondaryParameterInfo = Correlation.Parameters[j];
					var info2              = ParameterService.Current.TryGetInfo(lookupSelector(secondaryParameterInfo)).info;

					// The correlation's own parameter code names are tried first, then those of
					// the parameter info resolved through lookupSelector.
					var definition = getDefinition(primaryParameterInfo.CodeName, secondaryParameterInfo.CodeName);
					if (definition == CorrelationDefinition.Undefined)
					{
						// Not directly, but what about by parameter's codenames?
						definition = getDefinition(info1.CodeName, info2.CodeName);
						if (definition == CorrelationDefinition.Undefined)
						{
							// CorrelatedPairViewModel has no UI for undefined-pairs
							continue;
						}
					}

					// Order primary/secondary as-per definition regardless of parameter order
					CorrelatedPairViewModel pair;
					// When the second parameter's data path equals the definition's primary, the
					// sides and their indices are swapped, so side 1 of the pair follows the
					// definition.
					if (secondaryParameterInfo.DataPath == definition.Primary)
					{
						pair = new CorrelatedPairViewModel(
							correlationVm: this,
							parameterInfo1: info2,
							dataPath1: secondaryParameterInfo.DataPath,
							index1: j,
							parameterInfo2: info1,
							dataPath2: primaryParameterInfo.DataPath,
							index2: i,
							initialRho: !definition.IsReadOnly
								? Correlation.CorrelationMatrix[i, j]
								: definition.DefaultRho,
							minimumRho: definition.MinimumRho,
							maximumRho: definition.MaximumRho,
							isUndefined: definition == CorrelationDefinition.Undefined);
					}
					else
					{
						// Used when you really don't know their order
						pair = new CorrelatedPairViewModel(
							correlationVm: this,
							parameterInfo1: info1,
							dataPath1: primaryParameterInfo.DataPath,
							index1: i,
							parameterInfo2: info2,
							dataPath2: secondaryParameterInfo.DataPath,
							index2: j,
							initialRho: !definition.IsReadOnly
								? Correlation.CorrelationMatrix[i, j]
								: definition.DefaultRho,
							minimumRho: definition.MinimumRho,
							maximumRho: definition.MaximumRho,
							isUndefined: definition == CorrelationDefinition.Undefined);
					}
					// Read-only pairs start from the definition's DefaultRho instead of the matrix
					// entry.
					pair.IsReadOnly = definition.IsReadOnly;
					ret.Add(pair);
				}
			}
			return ret;
		}

		/// <summary>
		/// The match is order-insensitive; with no match, the fallback yields
		/// CorrelationDefinition.Undefined, which callers compare against.
		/// </summary>
		private CorrelationDefinition getDefinition(string codeName1, string codeName2) =>
			Correlation
				.Definitions
				.Where(def =>
					def.Primary == codeName1 && def.Secondary == codeName2 ||
					def.Primary == codeName2 && def.Secondary == codeName1)
				.FallbackIfEmpty(CorrelationDefinition.Undefined)
				.FirstOrDefault();

		/// <summary>
		/// Inconsistency fails at once; otherwise a fresh copula is validated and any failure is
		/// returned as is. A copula that cannot be created passes, and the result then comes from
		/// the notes list.
		/// </summary>
		public ValidationResult Validate()
		{
			var notes = new List<string>();

			if (!Correlation.IsInternallyConsistent)
			{
				return new ValidationResult(false, "Correlation is not internally consistent");
			}

			// Generate a new copula for validation:
			var copula = GaussianCopula.CreateNew(Distributions, Correlation);
			var validation = copula?.Validate();
			if (validation?.Success == false)
			{
				return validation;
			}

			return notes.ToValidationResult();
		}
	}
}
