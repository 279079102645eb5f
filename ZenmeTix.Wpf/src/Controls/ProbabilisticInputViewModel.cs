/*
 * Backs one probabilistic input: it lists the distributions allowed for a variable and property
 * path, keeps the portfolio's distribution map in step with the chosen one, and turns the chosen
 * parameters into a live distribution. Everything is wired in the constructor as reactive chains:
 * a non-empty PropertyPath reloads AllowedDistributionInfos, which invokes
 * ChangeDistributionSelection; its result becomes SelectedDistributionInfo, whose mapping
 * parameters yield a parameter view model; each parameter change runs
 * ValidateDistributionParameters on the task pool, and a passing result rebuilds
 * DistributionViewModel's distribution and invalidates it. Bounds given to SetLimits are stored
 * and reapplied on every later selection change.
 */
#pragma warning disable HAA0401 // Possible allocation of reference type enumerator

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ZenmeTix.Helpers;
using System.ComponentModel;
using ZenmeTix.Utility;
using ZenmeTix.Extensions;
using System.Diagnostics;

namespace ZenmeTix.Wpf.Controls
{
  public sealed class ProbabilisticInputViewModel : ReactiveObject
  {
    public ProbabilisticInputViewModel(
      string variableName,
      string propertyPath,
      IMonteCarloPortfolio portfolio,
      IDistributionFactory distributionFactory = null,
      Func<Random> randomSourceProvider = null,
      Validator<double> validator = null)
    {
      // Set Parameters
      VariableName = variableName ?? throw new ArgumentNullException(nameof(variableName));
      PropertyPath = propertyPath ?? throw new ArgumentNullException(nameof(propertyPath));
      Portfolio = portfolio ?? throw new ArgumentNullException(nameof(portfolio));

      _distributionFactory = distributionFactory ?? ZenmeTixApp.CurrentMonteCarlo.DistributionFactory ?? DistributionFactory.Default;
      // The default provider builds a new generator with a fixed seed on each call, so every
      // rebuilt distribution starts the same random sequence and samples repeatably for equal
      // parameters.
      _randomSourceProvider = randomSourceProvider ?? (() => new MathNet.Numerics.Random.SystemRandomSource(24601));
      _validator = validator;

      // Starts with no distribution; one is assigned only after the first passing validation.
      DistributionViewModel = new DistributionViewModel(null);

      // In the designer the given portfolio and factory are replaced, so every chain below runs
      // against DesignTime.Portfolio.
      if (AppHelpers.IsInDesignMode())
      {
        Portfolio = DesignTime.Portfolio;
        _distributionFactory = DistributionFactory.Default;
      }

      // Property Change Handlers.
      this
        .WhenAnyValue(x => x.PropertyPath)
        .Where(x => !string.IsNullOrEmpty(x))
        .Do(x => AllowedDistributionInfos = loadAllowedDistributionInfosList(Portfolio.Distributions, VariableName, x))
        .Subscribe();

      // VariableName is get-only, so this fires once, with the value set above, when WhenAnyValue
      // emits on subscription.
      this
        .WhenAnyValue(x => x.VariableName)
        .Where(x => !string.IsNullOrEmpty(x))
        .Do(x => Description = loadDescription(x))
        .Subscribe();

      // Create Commands.
      ChangeDistributionSelection = ReactiveCommand.CreateFromObservable<DistributionSelectionInfoChangeEventArgs, DistributionSelectionInfo>(changeDistributionSelectionObs);        // Async
      ValidateDistributionParameters = ReactiveCommand.CreateFromObservable<IDistributionParameters, ValidationResult>(validateDistributionParametersAsync);      // Async

      // Command exceptions are only echoed to debug output; without these subscriptions ReactiveUI
      // would route them to its default exception handler.
      ChangeDistributionSelection.ThrownExceptions.Subscribe(x => DebugHelper.Echo1(x.ToString(), ""));
      ValidateDistributionParameters.ThrownExceptions.Subscribe(x => DebugHelper.Echo1(x.ToString(), ""));

      // OAPH properties
      ChangeDistributionSelection
        .ToProperty(this, nameof(SelectedDistributionInfo), out _SelectedDistributionInfo, () => AllowedDistributionInfos.FirstOrDefault(x => x.HasData));
      
      // The first list is skipped because the initial SelectedDistributionInfo already takes that
      // list's first info with HasData. Each later list invokes ChangeDistributionSelection from
      // the current selection to the new list's first HasData info; a list with no such info
      // leaves the selection unchanged.
      this
        .WhenAnyValue(x => x.AllowedDistributionInfos)
        .Skip(1)
        .Select(infos => infos?.FirstOrDefault(info => info.HasData))
        .WhereNotNull()
        .Select(info => new DistributionSelectionInfoChangeEventArgs(SelectedDistributionInfo, info))
        .InvokeCommand(ChangeDistributionSelection);

      // WhenAnyValue follows the whole chain, so replacing the selection, its mapping or the
      // mapping's parameters rebuilds the parameter view model; the validator is attached to the
      // parameters before the view model is created.
      this
        .WhenAnyValue(x => x.SelectedDistributionInfo.Mapping.Parameters)
        .Where(x => x != null)
        .Do(x => x.Validator = _validator)
        .Select(x => DistributionParameterViewModel.Create(x, DistributionViewModel, _distributionFactory, _randomSourceProvider))
        .ToProperty(this, nameof(DistributionParametersViewModel), out _DistributionParametersViewModel);

      // A null result counts as passing. The distribution is rebuilt from the current parameter
      // view model's parameters, not the command input, with a fresh source from the provider, and
      // then Invalidate runs; a failing result keeps the previous distribution.
      ValidateDistributionParameters
        .Where(x => x?.Success ?? true)
        .Select(_ => DistributionParametersViewModel?.DistributionParameters)
        .WhereNotNull()
        .Do(x => DistributionViewModel.Distribution = _distributionFactory.CreateDistribution<MathNet.Numerics.Distributions.IContinuousDistribution>(x, _randomSourceProvider()))
        .ToUnit()
        .InvokeCommand(this, x => x.DistributionViewModel.Invalidate);

      // Reads Failure until the first validation result arrives.
      ValidateDistributionParameters
        .ToProperty(this, nameof(ValidationResult), out _ValidationResult, () => ValidationResult.Failure);

      // StartWith validates a newly created parameter view model at once, and Switch drops the
      // previous view model's ParametersChanged so only the current one feeds validation.
      var parameterSampleStream =
        this
          .WhenAnyValue(x => x.DistributionParametersViewModel)
          .WhereNotNull()
          .Select(vm => vm.ParametersChanged.Select(_ => vm.DistributionParameters).StartWith(vm?.DistributionParameters))
          .Switch();

      parameterSampleStream
        .WhereNotNull()
        .InvokeCommand(ValidateDistributionParameters);

      // Marks any mapping that becomes the selection's mapping as active, including one from
      // createMapping, which leaves IsActive unset.
      this
        .WhenAnyValue(x => x.SelectedDistributionInfo.Mapping)
        .WhereNotNull()
        .Do(x => SelectedDistributionInfo.Mapping.IsActive = true)
        .Subscribe();

      // Calculate whether this input is deterministic (i.e., no active mapping exists).
      this
        .WhenAnyValue(x => x.SelectedDistributionInfo.Mapping.IsEnabled)
        .Select(x => !x)
        .ToProperty(this, nameof(IsDeterministic), out _IsDeterministic, getInitialValue: () => false, deferSubscription: false);

      // CurrentValue becomes the mean from the distribution's statistics, and the command returns
      // that same value.
      SetCurrentToMean = ReactiveCommand.Create(() => CurrentValue = DistributionViewModel.Statistics.Mean);
      CopyError = RxUiHelpers.NoOpCommand;
      AddCorrelation = RxUiHelpers.NoOpCommand;
    }

    public IMonteCarloPortfolio Portfolio { get; }
    public string VariableName { get; }

    public string PropertyPath
    {
      get => _PropertyPath;
      set => this.RaiseAndSetIfChanged(ref _PropertyPath, value);
    }

    public string Description
    {
      get => _Description;
      set => this.RaiseAndSetIfChanged(ref _Description, value);
    }

    public double CurrentValue
    {
      get => _CurrentValue;
      set => this.RaiseAndSetIfChanged(ref _CurrentValue, value);
    }

    /// <summary>
    /// Negation of the selected mapping's IsEnabled; reads false before any value arrives.
    /// </summary>
    public bool IsDeterministic => _IsDeterministic.Value;

    /// <summary>
    /// When set, createMapping passes it the virtual type and the default factory instead of
    /// calling that factory itself, so it can wrap or replace the default parameters.
    /// </summary>
    public Func<string, Func<string, IDistributionParameters>, IDistributionParameters> DistributionParameterFactoryOverride { get; set; }

    /// <summary>
    /// The bounds are kept so changeDistributionSelection reapplies them to later mappings, and
    /// they are applied now only if the current selection already has parameters.
    /// </summary>
    public void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum)
    {
      _limitsOverride = (newAbsoluteMinimum, newAbsoluteMaximum);

      if (SelectedDistributionInfo?.Mapping?.Parameters != null)
      {
        SelectedDistributionInfo.Mapping.Parameters.SetLimits(_limitsOverride.Value.newAbsoluteMinimum, _limitsOverride.Value.newAbsoluteMaximum);
      }
    }

    public ImmutableList<DistributionSelectionInfo> AllowedDistributionInfos
    {
      get => _AllowedDistributionInfos;
      set => this.RaiseAndSetIfChanged(ref _AllowedDistributionInfos, value);
    }

    /// <summary>
    /// Joins the distributions listed for the variable name with those the map offers for the
    /// property path, drops duplicates, then gives each info the first map entry for this property
    /// whose parameters have a matching deepest-base VirtualType, or null. The infos are mutated in
    /// place.
    /// </summary>
    ImmutableList<DistributionSelectionInfo> loadAllowedDistributionInfosList(IDistributionMap map, string variableName, string propertyPath)
    {
      var allowedDistributionInfos =
        DistributionService.DistributionsFor(variableName)
        .Concat(DistributionService.DistributionsFromMap(map, propertyPath))
        .Distinct()
        .ToImmutableList();

      foreach (var info in allowedDistributionInfos)
      {
        // Attempt to load information about the current mapping.
        info.Mapping =
          map
            .FirstOrDefault(y => y.Property == propertyPath
                              && y.Parameters != null
                              && y.Parameters.GetDeepestBase().VirtualType == info.VirtualType);
      }

      return allowedDistributionInfos;
    }

    public string loadDescription(string variableName)
    {
      return DistributionService.DescriptionFor(variableName);
    }

    /// <summary>
    /// Changes only through the results of ChangeDistributionSelection.
    /// </summary>
    public DistributionSelectionInfo SelectedDistributionInfo
    {
      get => _SelectedDistributionInfo.Value;
    }

    public IDistributionParameterViewModel DistributionParametersViewModel
    {
      get => _DistributionParametersViewModel.Value;
    }

    public IDistributionViewModel DistributionViewModel { get; }

    public ReactiveCommand<Unit, double> SetCurrentToMean { get; }
    public ReactiveCommand<Unit, Unit> CopyError { get; }
    public ReactiveCommand<Unit, Unit> AddCorrelation { get; }

    #region Distribution Selection
    public ReactiveCommand<DistributionSelectionInfoChangeEventArgs, DistributionSelectionInfo> ChangeDistributionSelection { get; }

    /// <summary>
    /// The switch runs synchronously when the command calls this method, and Observable.Return only
    /// carries the finished result.
    /// </summary>
    IObservable<DistributionSelectionInfo> changeDistributionSelectionObs([Annotations.NotNull] DistributionSelectionInfoChangeEventArgs changes)
    {
      return Observable.Return(changeDistributionSelection(changes));
    }

    /// <summary>
    /// Requires a distribution map and a NewInfo. Example: moving from an info with mapping A to
    /// one with none removes A from the portfolio, disables it, then creates mapping B seeded from
    /// A's parameters and adds it. The returned NewInfo becomes SelectedDistributionInfo.
    /// </summary>
    DistributionSelectionInfo changeDistributionSelection([Annotations.NotNull] DistributionSelectionInfoChangeEventArgs changes)
    {
      Ensure.ArgumentNotNull(Portfolio?.Distributions, "DistributionMap");

      if (changes.NewInfo == null)
      {
        throw new ArgumentNullException("NewInfo", "Missing list of available distributions for this property.");
      }

      // The old mapping leaves the portfolio and is switched off, but its parameters are still
      // handed to createMapping below.
      if (changes.OldInfo?.Mapping != null)
      {
        Portfolio.Distributions.Remove(changes.OldInfo.Mapping);
        changes.OldInfo.Mapping.IsActive = false;
        changes.OldInfo.Mapping.IsEnabled = false;
      }

      if (changes.NewInfo.Mapping == null)
      {
        changes.NewInfo.Mapping = createMapping(changes.NewInfo.VirtualType, PropertyPath, changes.OldInfo?.Mapping?.Parameters);
        Portfolio.Distributions.Add(changes.NewInfo.Mapping);
      }
      else
      {
        var actualMapping = changes.NewInfo.Mapping;

        // If the portfolio already holds this mapping, the entry stored under its Property is the
        // one activated; otherwise the info's own mapping is added and activated.
        if (Portfolio.Distributions.Contains(changes.NewInfo.Mapping))
        {
          actualMapping = Portfolio.Distributions[changes.NewInfo.Mapping.Property];
        }
        else
        {
          Portfolio.Distributions.Add(changes.NewInfo.Mapping);
        }

        actualMapping.IsActive = true;
        actualMapping.IsEnabled = true;
      }

      // Reapply overridden limits.
      if (_limitsOverride != null)
      {
        changes.NewInfo.Mapping.Parameters.SetLimits(_limitsOverride.Value.newAbsoluteMinimum, _limitsOverride.Value.newAbsoluteMaximum);
      }

      return changes.NewInfo;
    }
    #endregion

    public ValidationResult ValidationResult => _ValidationResult.Value;

    #region Distribution Validation & Statistics
    public ReactiveCommand<IDistributionParameters, ValidationResult> ValidateDistributionParameters { get; }

    /// <summary>
    /// Defer postpones Validate until subscription, and SubscribeOn moves that subscription to the
    /// task pool, so validation never runs on the calling thread.
    /// </summary>
    IObservable<ValidationResult> validateDistributionParametersAsync(IDistributionParameters distributionParameters)
    {
      return Observable
        .Defer(() => Observable.Return(distributionParameters.Validate()))
        .SubscribeOn(RxApp.TaskpoolScheduler);
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// The validator is attached before old values are copied over with TransferHelpers.TransferTo.
    /// The mapping is enabled here and marked active by the constructor's Mapping subscription once
    /// it is selected.
    /// </summary>
    ZenmeTix.MonteCarlo.DistributionMapping createMapping(string virtualType, string propertyPath, IDistributionParameters oldParameters)
    {
      var result = new DistributionMapping();

      if (DistributionParameterFactoryOverride == null)
      {
        result.Parameters = defaultParameterFactory(virtualType);
      }
      else
      {
        result.Parameters = DistributionParameterFactoryOverride(virtualType, defaultParameterFactory);
      }
      
      result.Parameters.Validator = _validator;

      if (oldParameters != null)
      {
        TransferHelpers.TransferTo(oldParameters, result.Parameters);
      }

      result.Property = propertyPath;
      result.IsEnabled = true;
      return result;
    }

    /// <summary>
    /// Resolves the parameters registered under the virtual type name in the app container, then
    /// passes them through MaybeApplyLimits.
    /// </summary>
    IDistributionParameters defaultParameterFactory(string virtualType)
    {
      return ZenmeTixApp.Current.Container.Resolve<IDistributionParameters>(virtualType).MaybeApplyLimits();
    }
    #endregion

    readonly IDistributionFactory _distributionFactory;
    /// <summary>
    /// Called once for each rebuilt distribution and handed to every parameter view model.
    /// </summary>
    readonly Func<Random> _randomSourceProvider;
    readonly Validator<double> _validator;

    (double newAbsoluteMinimum, double newAbsoluteMaximum)? _limitsOverride = null;

    #region Backing Fields

    string _PropertyPath;
    string _Description;
    double _CurrentValue;

    readonly ObservableAsPropertyHelper<bool> _IsDeterministic;

    ImmutableList<DistributionSelectionInfo> _AllowedDistributionInfos;
    readonly ObservableAsPropertyHelper<DistributionSelectionInfo> _SelectedDistributionInfo;
    readonly ObservableAsPropertyHelper<IDistributionParameterViewModel> _DistributionParametersViewModel;
    readonly ObservableAsPropertyHelper<ValidationResult> _ValidationResult;
    #endregion Backing Fields
  }
}
