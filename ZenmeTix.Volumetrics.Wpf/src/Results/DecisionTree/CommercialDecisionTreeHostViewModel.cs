/*
 * Builds a decision tree and a three-arm EUR summary from Monte Carlo trial results, for either
 * the whole prospect or one active zone. Setting Prospect fills ResultSelectionItems and selects
 * the aggregate item, and any new selection runs LoadData. LoadData computes the outcome nodes off
 * the UI thread, then each result is fed both into buildTree, which backs DecisionTree, and into
 * buildThreeArmViewModel, which backs ThreeArmViewModel. IsReady follows whether DecisionTree is
 * non-null. Every query skips the first stored trial and divides outcome counts by the trial count
 * minus one plus the gambler's ruin trial count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using ReactiveUI;
using ReactiveUI.Legacy;

using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Volumetrics;


namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    public class CommercialDecisionTreeHostViewModel : ReactiveObject, IResultsViewModel
    {

        /// <summary>
        /// Index 0 is always the "Prospect Aggregate" item with Guid.Empty, followed by one item
        /// per active zone keyed by the zone Uid; the rest of the class uses Guid.Empty to tell the
        /// aggregate apart from zones.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultSelectionItems = new ReactiveList<ResultsSelectionItem>();
        readonly ObservableAsPropertyHelper<DecisionTreeViewModel> _DecisionTree;
        ResultsSelectionItem _SelectedResult;
        readonly ObservableAsPropertyHelper<ThreeArmStatisticsTreeViewModel> _ThreeArmViewModel;
        /// <summary>
        /// Set as a side effect of loadData, which runs on the thread pool through Task.Run, so its
        /// change notification is raised from that thread.
        /// </summary>
        double _CommercialFailureMean;
        ResultsViewModel _ResultsViewModel;
        IProspect _Prospect;
        readonly ObservableAsPropertyHelper<bool> _IsReady;

        public CommercialDecisionTreeHostViewModel(ResultsViewModel resultsVM)
        {
            Prospect = resultsVM.Prospect;
            ResultsViewModel = resultsVM;

            // Rebuilds the selection list from the current Prospect and selects the aggregate
            // item. Selecting it fires the SelectedResult subscription below, which reloads the
            // data.
            Action<IProspect> setVmsOnProspect = (_) =>
            {
                ResultSelectionItems.Clear();
                ResultSelectionItems.Add(new ResultsSelectionItem("Prospect Aggregate", Guid.Empty, ResultsSelectionType.ProspectAggregate));
                foreach (var zone in Prospect.Data.Zones.Where(z => z.IsActive))
                {
                    ResultSelectionItems.Add(new ResultsSelectionItem(zone.Name, zone.Uid, ResultsSelectionType.Zone));
                }
                SelectedResult = ResultSelectionItems[0];
            };

            // WhenAnyValue emits the current value on subscribe, so the list is filled during
            // construction if resultsVM.Prospect is non-null.
            this.WhenAnyValue(x => x.Prospect)
                .WhereNotNull()
                .Subscribe(setVmsOnProspect);

            // LoadData can run only while both ResultsViewModel and SelectedResult are non-null.
            var selectedCommRec = this.WhenAnyValue(x => x.ResultsViewModel, 
                x => x.SelectedResult, 
                (storage, selection) => selection != null && storage != null);

            LoadData = ReactiveCommand.CreateFromTask<IEnumerable<DecisionTreeOutcomeViewModel>>(async (_) =>
            {
                // loadData reads all stored trials, so it runs on the thread pool to keep the UI
                // free.
                var meanVMs = await Task.Run(() => loadData());

                return meanVMs;
            }, selectedCommRec);

            LoadData.ThrownExceptions.Subscribe(ex =>
            {
            });

            // Each LoadData result is turned into a tree; a null result (fewer than two trials)
            // gives a null DecisionTree and so IsReady is false.
            LoadData
                .Select(meanVMs => buildTree(meanVMs))
                .ToProperty(this, x => x.DecisionTree, out _DecisionTree);

            // The outcome list is ignored here: the three-arm view rereads the trial storage on
            // its own using the current SelectedResult.
            LoadData
                .Select(_ => buildThreeArmViewModel())
                .ToProperty(this, x => x.ThreeArmViewModel, out _ThreeArmViewModel);

            // Invalidate carries no data; running it only triggers a fresh LoadData, for example
            // after the trial storage changes.
            Invalidate = ReactiveCommand.Create(() => Unit.Default);

            Invalidate.Subscribe(x =>
            {
                LoadData.Execute().Subscribe();
            });

            this.WhenAnyValue(x => x.DecisionTree)
                .Select((x) =>
                {
                    return x != null;
                })
                .ToProperty(this, x => x.IsReady, out _IsReady, false, false);

            // Each non-null selection reloads. Errors reaching this Execute subscription are taken
            // by its empty error handler.
            this.WhenAnyValue(x => x.SelectedResult)
                .WhereNotNull()
                .Subscribe(x =>
                {
                    LoadData.Execute().Subscribe(_ => { }, _ => { });
                });
        }

        /// <summary>
        /// Collects the EUR values of the qualifying trials for the current selection and runs the
        /// three-arm statistics on them at once. With no selection it returns a view over the
        /// single value 0.
        /// </summary>
        private ThreeArmStatisticsTreeViewModel buildThreeArmViewModel()
        {
            if (SelectedResult == null)
            {
                var threeArmVm1 = new ThreeArmStatisticsTreeViewModel(
                    new List<double> { 0 },
                    ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);
                return threeArmVm1;
            }

            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                // Aggregate case: a trial qualifies only if it is a geologic and a commercial
                // success and its geologic notes are non-null and lack "LocFail"; a null Notes
                // gives null, which is not equal to false, so such trials are dropped. Values come
                // from CommercialResources.
                var prospectResults = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(
                        ResultsViewModel.Prospect, x => x.Results)
                    // Skip the first trial because we do not want to double-count pre-set values
                    .Skip(1).ToList()
                    .Where(
                        y =>
                            y.GeologicOutcome.IsSuccessful &&
                            y.GeologicOutcome.Notes?.Contains("LocFail") == false &&
                              y.CommercialOutcome.IsSuccessful)
                              .ToList();

                var threeArmVm =  new ThreeArmStatisticsTreeViewModel(
                    prospectResults.Select(x => x.CommercialResources.HCEquivalentEUR),
                    ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);
                threeArmVm.DoCalculations.Execute().Subscribe();

                return threeArmVm;
            }

            else
            {
                // Zone case: every trial is mapped to this zone's results and only its commercial
                // success is checked; values come from Resources, not CommercialResources.
                var results = ResultsViewModel.UnfilteredTrialDataStorage
                    .GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                    // Skip the first trial because we do not want to double-count pre-set values
                    .Skip(1).ToList()
                    .Select(x => selectResourceResults(x))
                    .Where(
                        x =>
                            x.CommercialOutcome.IsSuccessful).ToList();

                var threeArmVm =  new ThreeArmStatisticsTreeViewModel(
                    results.Select(x => x.Resources.HCEquivalentEUR),
                    ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);

                threeArmVm.DoCalculations.Execute().Subscribe();

                return threeArmVm;
            }

            
        }

        /// <summary>
        /// Shapes the flat outcome list into the tree root → Geologic Success (Commercial Success,
        /// Commercial Failure) and root → Geologic Failure, with each outcome as the single child
        /// of its branch node. A null list gives null.
        /// </summary>
        DecisionTreeViewModel buildTree(IEnumerable<DecisionTreeOutcomeViewModel> outcomeVMs)
        {
            if (outcomeVMs == null)
                return null;

            // Outcomes are found by substring because the commercial failure title carries its
            // mean, e.g. "Commercial Failure (12.3)". An outcome missing from the list is replaced
            // by a zero-probability, zero-value node, so an empty list still gives a full tree.
            var csVM = outcomeVMs.FirstOrDefault(vm => vm.Title?.Contains("Commercial Success") ?? false) ??
                          new DecisionTreeOutcomeViewModel
                          {
                              Title = "Commercial Success",
                              Probability = 0,
                              Value = 0
                          };

            var cfVM = outcomeVMs.FirstOrDefault(vm => vm.Title?.Contains("Commercial Failure") ?? false) ??
                          new DecisionTreeOutcomeViewModel
                          {
                              Title = "Commercial Failure",
                              Probability = 0,
                              Value = 0
                          };

            var gfVM = outcomeVMs.FirstOrDefault(vm => vm.Title?.Contains("Geologic Failure") ?? false) ??
                          new DecisionTreeOutcomeViewModel
                          {
                              Title = "Geologic Failure",
                              Probability = 0,
                              Value = 0
                          };

            var commercialSuccess = new DecisionTreeViewModel();
            commercialSuccess.Children.Add(csVM);
            // Branch titles copy the outcome titles, so the commercial failure branch also shows
            // the mean.
            commercialSuccess.Title = csVM.Title;

            var commercialFailure = new DecisionTreeViewModel();
            commercialFailure.Children.Add(cfVM);
            commercialFailure.Title = cfVM.Title;

            var geoFailure = new DecisionTreeViewModel();
            geoFailure.Children.Add(gfVM);
            geoFailure.Title = gfVM.Title;

            var geoSuccess = new DecisionTreeViewModel();
            geoSuccess.Children.Add(commercialSuccess);
            geoSuccess.Children.Add(commercialFailure);
            geoSuccess.Title = "Geologic Success";

            var prospect = new DecisionTreeViewModel();
            prospect.Children.Add(geoSuccess);
            prospect.Children.Add(geoFailure);
            // The root title depends on the selection type; SelectedResult is read here after
            // LoadData has completed.
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                prospect.Title = "Prospect EUR";
            }
            if (SelectedResult.Type == ResultsSelectionType.Zone)
            {
                prospect.Title = "Zone EUR";
            }
            prospect.IsRoot = true;

            return prospect;
        }

        public ReactiveCommand<Unit, IEnumerable<DecisionTreeOutcomeViewModel>> LoadData { get; }

        /// <summary>
        /// Returns the outcome nodes for the current selection: geologic success and failure first,
        /// then commercial success and failure. Returns null when the storage has fewer than two
        /// trials, since the first trial is always skipped, and an empty list when nothing is
        /// selected.
        /// </summary>
        private IEnumerable<DecisionTreeOutcomeViewModel> loadData()
        {
            if (ResultsViewModel.UnfilteredTrialDataStorage.TrialCount < 2)
            {
                return null;
            }

            // This setting picks the mean everywhere below. AverageBetweenP99_P01 uses the clipped mean from
            // GetStatistics; otherwise a plain arithmetic average is used.
            var iterationMeanIsChecked =
                ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean ==
                DistributionMeanType.AverageBetweenP99_P01;

            // Denominator for the commercial probabilities. E.g. 1001 stored trials and 0
            // gambler's ruin trials give 1000; 300 commercial successes then give 0.3.
            var numValidTrials = (ResultsViewModel.UnfilteredTrialDataStorage.TrialCount - 1) + ResultsViewModel.NumberOfGamblersRuinTrials;

            if (SelectedResult == null)
            {
                return new List<DecisionTreeOutcomeViewModel>();
            }

            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                // prospectData holds all remaining trials and feeds the geologic success mean;
                // prospectResults keeps only geologic successes, paired with their commercial
                // outcome, for the commercial nodes.
                var prospectData = ResultsViewModel.UnfilteredTrialDataStorage
                    .GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                    // Skip the first trial because we do not want to double-count pre-set values
                    .Skip(1).ToList();

                var prospectResults = ResultsViewModel.UnfilteredTrialDataStorage
                    .GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                    // Skip the first trial because we do not want to double-count pre-set values
                    .Skip(1).ToList()
                    .Where(
                        y =>
                            y.GeologicOutcome.IsSuccessful)
                    .Select(x => SelectedResult?.Guid == System.Guid.Empty ? (IResourceResults)x : x.ZoneResults[SelectedResult.Guid])
                    .Select(x => new {Results = x, x.CommercialOutcome})
                    .ToList();

                var geoSuccessVM = new DecisionTreeOutcomeViewModel();
                geoSuccessVM.Title = "Geologic Success";
                // Geologic success takes its value as the mean EUR over all remaining trials, and
                // its probability from the prospect's aggregate chance rather than from trial
                // counts.
                geoSuccessVM.Value = iterationMeanIsChecked
                    ? prospectData.Select(y => y.Resources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean
                    : prospectData.Average(y => y.Resources.HCEquivalentEUR);
                geoSuccessVM.Probability =
                    ResultsViewModel.Prospect.Data.ProspectAggregateChance;

                var geoFailureVM = new DecisionTreeOutcomeViewModel();
                geoFailureVM.Title = "Geologic Failure";
                geoFailureVM.Value = 0;
                // E.g. an aggregate chance of 0.35 gives a geologic failure probability of 0.65.
                geoFailureVM.Probability = (1 - ResultsViewModel.Prospect.Data.ProspectAggregateChance);

                var gfsVM = new List<DecisionTreeOutcomeViewModel> { geoSuccessVM, geoFailureVM };

                var commercialSuccessVM = new DecisionTreeOutcomeViewModel();
                commercialSuccessVM.Title = "Commercial Success";
                commercialSuccessVM.Value = iterationMeanIsChecked
                    ? prospectResults.Where(x => x.CommercialOutcome.IsSuccessful).Select(y => y.Results.CommercialResources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean
                    : prospectResults.Where(x => x.CommercialOutcome.IsSuccessful).Average(y => y.Results.CommercialResources.HCEquivalentEUR);
                // Commercial success probability counts commercial successes among geologic
                // successes and divides by numValidTrials, so it is a share of all trials, not a
                // conditional share.
                commercialSuccessVM.Probability = (prospectResults.Count(x => x.CommercialOutcome.IsSuccessful) / (double)numValidTrials);

                // Lazily evaluated; Count() and the mean below each enumerate it again over
                // prospectResults.
                var commercialFailureTrials = prospectResults
                    .Where(x => x.Results.GeologicOutcome.IsSuccessful)
                    .Where(z => !z.CommercialOutcome.IsSuccessful);

                // Guards the mean: Average over an empty sequence would throw, so zero failures
                // give a mean of 0.
                if (commercialFailureTrials.Count() == 0)
                {
                    CommercialFailureMean = 0;
                }
                else
                {
                    // The failure mean uses Resources rather than CommercialResources, unlike the
                    // commercial success value.
                    CommercialFailureMean = iterationMeanIsChecked
                        ? commercialFailureTrials.Select(y => y.Results.Resources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean
                        : commercialFailureTrials.Average(y => y.Results.Resources.HCEquivalentEUR);
                }

                var bbbVM = new DecisionTreeOutcomeViewModel();
                // The mean is shown only in the title with format N1 (one decimal, group
                // separators); the node's Value stays 0, and buildTree finds this node by its
                // "Commercial Failure" prefix.
                bbbVM.Title = $"Commercial Failure ({CommercialFailureMean.ToString("N1")})";
                bbbVM.Value = 0;
                bbbVM.Probability =
                    (commercialFailureTrials.Count() / (double)numValidTrials);


                var cfsVM = new List<DecisionTreeOutcomeViewModel> { commercialSuccessVM, bbbVM };

                return gfsVM.Concat(cfsVM).ToList();
            }
            else
            {
                // Zone case: every remaining trial is mapped to the selected zone's results and
                // paired with that zone's geologic outcome, whatever the prospect-level outcome
                // was.
                var prospectData = ResultsViewModel.UnfilteredTrialDataStorage
                    .GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                    // Skip the first trial because we do not want to double-count pre-set values
                    .Skip(1).ToList()
                    .Select(x => SelectedResult?.Guid == System.Guid.Empty ? (IResourceResults)x : x.ZoneResults[SelectedResult.Guid])
                    .Select(x => new {Results = x, x.GeologicOutcome })
                    .ToList();

                // Filtered on the prospect-level geologic success before the mapping, then paired
                // with the zone's commercial outcome.
                var prospectResults = ResultsViewModel.UnfilteredTrialDataStorage
                    .GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                    // Skip the first trial because we do not want to double-count pre-set values
                    .Skip(1).ToList()
                    .Where(
                        y =>
                            y.GeologicOutcome.IsSuccessful)
                    .Select(x => SelectedResult?.Guid == System.Guid.Empty ? (IResourceResults)x : x.ZoneResults[SelectedResult.Guid])
                    .Select(x => new {Results = x, x.CommercialOutcome})
                    .ToList();

                var geoSuccessVM = new DecisionTreeOutcomeViewModel();
                geoSuccessVM.Title = "Geologic Success";
                // Trials whose zone geologic notes contain "GR" are left out of the mean; trials
                // with null notes give null, which is not true, so they stay in.
                geoSuccessVM.Value = iterationMeanIsChecked
                    ? prospectData.Where(y => y.GeologicOutcome.Notes?.Contains("GR") != true).Select(y => y.Results.Resources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean
                    : prospectData.Where(y => y.GeologicOutcome.Notes?.Contains("GR") != true).Average(y => y.Results.Resources.HCEquivalentEUR);
                // The probability is the zone's configured geologic chance, looked up by the
                // selection Guid, which is the zone Uid.
                geoSuccessVM.Probability = ResultsViewModel.Prospect.Data.Zones[SelectedResult.Guid].Chances.GeologicChance.Chance;

                var geoFailureVM = new DecisionTreeOutcomeViewModel();
                geoFailureVM.Title = "Geologic Failure";
                geoFailureVM.Value = 0;
                // Derived from the success node, so the two geologic branches always sum to 1.
                geoFailureVM.Probability = (1 - geoSuccessVM.Probability);

                var gfsVM = new List<DecisionTreeOutcomeViewModel> { geoSuccessVM, geoFailureVM };

                var commercialSuccessVM = new DecisionTreeOutcomeViewModel();
                commercialSuccessVM.Title = "Commercial Success";
                commercialSuccessVM.Value = iterationMeanIsChecked
                    ? prospectResults.Where(x => x.CommercialOutcome.IsSuccessful).Select(y => y.Results.CommercialResources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean
                    : prospectResults.Where(x => x.CommercialOutcome.IsSuccessful).Average(y => y.Results.CommercialResources.HCEquivalentEUR);
                // Same rule as the aggregate case: commercial successes divided by numValidTrials.
                commercialSuccessVM.Probability = (prospectResults.Count(x => x.CommercialOutcome.IsSuccessful) / (double)numValidTrials);

                var bbbVM = new DecisionTreeOutcomeViewModel();
                // Same zero guard as the aggregate case, applied to geologic successes (checked
                // again on the zone's own outcome) that failed commercially.
                if (prospectResults.Where(y => y.Results.GeologicOutcome.IsSuccessful)
                        .Where(z => !z.CommercialOutcome.IsSuccessful)
                        .Select(x => x.Results.Resources.HCEquivalentEUR)
                        .Count() == 0)
                {
                    CommercialFailureMean = 0;
                }
                else
                {
                    CommercialFailureMean = iterationMeanIsChecked
                    ? prospectResults.Where(y => y.Results.GeologicOutcome.IsSuccessful)
                        .Where(z => !z.CommercialOutcome.IsSuccessful).Select(y => y.Results.Resources.HCEquivalentEUR).ToArray()
                        .GetStatistics().ClippedMean
                    : prospectResults.Where(y => y.Results.GeologicOutcome.IsSuccessful)
                        .Where(z => !z.CommercialOutcome.IsSuccessful)
                        .Average(y => y.Results.Resources.HCEquivalentEUR);
                }

                bbbVM.Title = $"Commercial Failure ({CommercialFailureMean.ToString("N1")})";
                bbbVM.Value = 0;
                // Counts geologic-success, commercial-failure trials and divides by
                // numValidTrials; only the title carries the failure mean.
                bbbVM.Probability =
                    (prospectResults.Where(y => y.Results.GeologicOutcome.IsSuccessful).Count(x => !x.CommercialOutcome.IsSuccessful) / (double)numValidTrials);

                var cfsVM = new List<DecisionTreeOutcomeViewModel> {commercialSuccessVM, bbbVM};
                
                return gfsVM.Concat(cfsVM).ToList();
            }
        }

        /// <summary>
        /// Backed by the LoadData → buildTree pipeline; null until the first successful load or
        /// when fewer than two trials exist.
        /// </summary>
        public DecisionTreeViewModel DecisionTree
        {
            get { return _DecisionTree.Value; }
        }

        /// <summary>
        /// Changing this raises a notification that triggers LoadData and also changes its
        /// can-execute state.
        /// </summary>
        public ResultsSelectionItem SelectedResult
        {
            get => _SelectedResult;
            set => this.RaiseAndSetIfChanged(ref _SelectedResult, value);
        }

        /// <summary>
        /// Rebuilt on each LoadData result, after the statistics command has been run once.
        /// </summary>
        public ThreeArmStatisticsTreeViewModel ThreeArmViewModel
        {
            get { return _ThreeArmViewModel.Value; }
        }

        /// <summary>
        /// Holds the mean EUR of commercial failures from the most recent load, 0 when there were
        /// none.
        /// </summary>
        public double CommercialFailureMean
        {
            get => _CommercialFailureMean;
            set => this.RaiseAndSetIfChanged(ref _CommercialFailureMean, value);
        }

        /// <summary>
        /// Supplies the trial storage, prospect and gambler's ruin count that every calculation
        /// reads; a null value disables LoadData.
        /// </summary>
        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }

        /// <summary>
        /// Each non-null assignment rebuilds the selection list and resets the selection to the
        /// aggregate item.
        /// </summary>
        public IProspect Prospect
        {
            get => _Prospect;
            set => this.RaiseAndSetIfChanged(ref _Prospect, value);
        }

        /// <summary>
        /// Execute this to force a reload with the current selection.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Invalidate { get; }

        public bool IsReady
        {
            get { return _IsReady.Value; }
        }

        /// <summary>
        /// Maps a trial to the results for the selection: the trial itself for the aggregate
        /// (Guid.Empty), otherwise its ZoneResults entry for the selected zone Uid.
        /// </summary>
        private IResourceResults selectResourceResults(IProspectResult x)
        {
            return SelectedResult?.Guid == System.Guid.Empty ? (IResourceResults)x : x.ZoneResults[SelectedResult.Guid];
        }
    }
}
