/*
 * Builds a two-branch geologic success/failure decision tree and a three-arm EUR statistics view
 * from a ResultsViewModel's trial results, for either the prospect aggregate or one active zone.
 * Setting Prospect fills ResultSelectionItems and selects the first entry. Each change of
 * SelectedResult, and each Invalidate, runs LoadData on a thread-pool task. Each LoadData result
 * goes to buildGeologic, which produces DecisionTree, and also triggers buildThreeArmViewModel,
 * which reads the trial data again. IsReady tracks whether DecisionTree is non-null.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    public class GeologicDecisionTreeHostViewModel : ReactiveObject, IResultsViewModel
    {
        readonly ObservableAsPropertyHelper<DecisionTreeViewModel> _DecisionTree;
        ResultsSelectionItem _SelectedResult;
        readonly ObservableAsPropertyHelper<ThreeArmStatisticsTreeViewModel> _ThreeArmViewModel;
        ResultsViewModel _ResultsViewModel;
     

        /// <summary>
        /// The aggregate entry comes first, keyed by Guid.Empty, followed by one entry per active
        /// zone keyed by its Uid; selectResourceResults relies on that Guid.Empty key.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultSelectionItems = new ReactiveList<ResultsSelectionItem>();


        public GeologicDecisionTreeHostViewModel(ResultsViewModel resultsVM)
        {

            Prospect = resultsVM.Prospect;
            ResultsViewModel = resultsVM;

            // Prospect is already assigned above, so this fires at once and sets SelectedResult
            // before LoadData exists; the SelectedResult subscription further down then sees that
            // value immediately and performs the first load.
            this
            .WhenAnyValue(x => x.Prospect)
            .WhereNotNull()
            .Subscribe(_ =>
            {

                ResultSelectionItems.Clear();

                ResultSelectionItems.Add(new ResultsSelectionItem("Prospect Aggregate", Guid.Empty, ResultsSelectionType.ProspectAggregate));

                foreach (var zone in Prospect.Data.Zones.Where(z => z.IsActive))
                {
                    ResultSelectionItems.Add(new ResultsSelectionItem(zone.Name, zone.Uid, ResultsSelectionType.Zone));
                }

                // Index 0 always exists because the aggregate item is added before the zones, even
                // when no zone is active.
                this.SelectedResult = this.ResultSelectionItems[0];




            });


            // LoadData can execute only while both a results source and a selection are present.
            var canDoStuff =
                this.WhenAnyValue(x => x.ResultsViewModel, x => x.SelectedResult,
                    (storage, selection) => selection != null && storage != null);

            this.LoadData = ReactiveCommand.CreateFromTask(async _ =>
            {
                var result = await Task.Run(() =>
                {
                    return this.loadData();
                });

                return result;
            }, canDoStuff);


            // Observing ThrownExceptions keeps a failed load from being rethrown by ReactiveUI's
            // default handler; no result is emitted, so DecisionTree and ThreeArmViewModel keep
            // their previous values.
            LoadData.ThrownExceptions.Subscribe(ex => { return; });


            // A null result from loadData yields a null tree, which makes IsReady false.
            _DecisionTree = LoadData.Select(meanVMs =>
            {

                return buildGeologic(meanVMs);

            }).ToProperty(this, x => x.DecisionTree);

            

            // The load result is ignored here; the three-arm view rereads trial data for the
            // current SelectedResult.
            _ThreeArmViewModel = LoadData.Select(_ =>
            {

                return this.buildThreeArmViewModel();

            }).ToProperty(this, x => x.ThreeArmViewModel);

            Invalidate = ReactiveCommand.Create(() => Unit.Default);

            Invalidate.Subscribe(x =>
            {

                LoadData.Execute(Unit.Default).Subscribe();


            });

            _IsReady = this.WhenAnyValue(x => x.DecisionTree)
                .Select(x => x != null)
                .ToProperty(this, x => x.IsReady);



            // The empty onError handler absorbs errors from this execution, so a failed reload
            // does not end this subscription.
            this.WhenAnyValue(x => x.SelectedResult).WhereNotNull()
                .Subscribe(x =>
                {
                    LoadData.Execute(Unit.Default).Subscribe(_ => { }, _ => { });
                });


        }


        /// <summary>
        /// Collects HC-equivalent EUR for the selected scope from every trial after the first,
        /// filters it, and starts the 10/50/90 calculation before returning.
        /// </summary>
        ThreeArmStatisticsTreeViewModel buildThreeArmViewModel()
        {
            // With no selection, a single zero value is used and DoCalculations is not executed.
            if (this.SelectedResult == null)
            {

                var values = new List<double>() {0};

                return new ThreeArmStatisticsTreeViewModel(values, ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);
            }

            if (this.SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                // Keeps only trials with a successful geologic outcome whose notes lack "LocFail";
                // null Notes counts as lacking it.
                var ignored = this.ResultsViewModel.UnfilteredTrialDataStorage
                    .GetTrialData(this.ResultsViewModel.Prospect, x => x.Results)
                    .Skip(1)
                    .Select(x => SelectedResult?.Guid == Guid.Empty ? (IResourceResults)x : (IResourceResults)x.ZoneResults[SelectedResult.Guid])
                    .Where(x => x.GeologicOutcome.IsSuccessful && x.GeologicOutcome.Notes?.Contains("LocFail") != true)
                    .ToList();

                var vm = new ThreeArmStatisticsTreeViewModel(ignored.Select(x => ((ProspectResult)x).Resources.HCEquivalentEUR), ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);

                vm.DoCalculations.Execute().Subscribe();

                return vm;
            }
            else
            {
                // The zone path filters only on the "GR" note, not on IsSuccessful, matching the
                // zone success value in loadData.
                var ignored = this.ResultsViewModel.UnfilteredTrialDataStorage
                    .GetTrialData(this.ResultsViewModel.Prospect, x => x.Results)
                    .Skip(1)
                    .Select(x => selectResourceResults(x))
                    .Where(y => y.GeologicOutcome.Notes?.Contains("GR") != true)
                    .ToList();

                var vm = new ThreeArmStatisticsTreeViewModel(ignored.Select(x => ((ZoneResult)x).Resources.HCEquivalentEUR), ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);

                vm.DoCalculations.Execute().Subscribe();

                return vm;
            }


        }

        /// <summary>
        /// Reduces loadData's outcomes to a root with exactly two children, a success node and a
        /// combined failure node, each holding one leaf.
        /// </summary>
        DecisionTreeViewModel buildGeologic(IEnumerable<DecisionTreeOutcomeViewModel> outcomeVMs)
        {

            if (outcomeVMs == null) return null;

            // A null title makes the comparison false, so such outcomes are never picked as the
            // success leaf.
            var success = outcomeVMs.FirstOrDefault(vm => vm.Title?.Contains("Geologic" + Environment.NewLine + "Failure") == false);

            // A zero-probability, zero-value placeholder keeps the tree shape when no success
            // outcome exists.
            if (success == null)
            {

                success = new DecisionTreeOutcomeViewModel();
                success.Title = "Success";
                success.Probability = 0;
                success.Value = 0;


            }

            var failureProbabilitySum = outcomeVMs.Where(x => x != null).Where(x => x.Title.Contains("Failure")).Sum((x) => x.Probability);

            // The result is the probability-weighted mean of the failure values: probabilities 0.3
            // and 0.1 with values 0 and 40 give 0.3/0.4*0 + 0.1/0.4*40 = 10.
            double failures = outcomeVMs.Where(x => x != null).Where(x => x.Title.Contains("Failure")).Sum((x) => x.Probability / failureProbabilitySum * x.Value);

            // If failure outcomes exist but their probabilities sum to zero, as when
            // ProspectAggregateChance is 1, each term is 0/0 and the sum is NaN. With no failure
            // outcomes, the empty Sum is already 0.
            if (double.IsNaN(failures))
                failures = 0;

            // The combined failure probability is the complement of the success probability, not
            // the summed failure probabilities.
            var outcomeVM = new DecisionTreeOutcomeViewModel() { Title = "Geologic" + Environment.NewLine + "Failures", Probability = 1 - success.Probability, Value = failures };

            var successNode = new DecisionTreeViewModel();

            successNode.Children.Add(success);
            successNode.Title = success.Title;









            var failureNode = new DecisionTreeViewModel();

            failureNode.Children.Add(outcomeVM);
            failureNode.Title = outcomeVM.Title;


            var rootNode = new DecisionTreeViewModel();

            rootNode.Children.Add(successNode);
            rootNode.Children.Add(failureNode);
            rootNode.IsRoot = true;


            // SelectedResult is non-null here whenever loadData returned a list, because loadData
            // returns null without a selection.
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                rootNode.Title = "Prospect EUR";
            }

            if (SelectedResult.Type == ResultsSelectionType.Zone)
            {
                rootNode.Title = "Zone EUR";
            }

            return rootNode;


        }

      

      
        public ReactiveCommand<Unit, IEnumerable<DecisionTreeOutcomeViewModel>> LoadData { get; }

        IEnumerable<DecisionTreeOutcomeViewModel> loadData()
        {


            if (SelectedResult == null)
                return null;

            if (Prospect == null)
                return null;

            // The queries below drop the first record with Skip(1), so fewer than two trials is
            // treated as having no data.
            if (this.ResultsViewModel.UnfilteredTrialDataStorage.TrialCount < 2)
                return null;



            var config = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config;

            // For the P99–P01 mean setting, success values use GetStatistics().ClippedMean instead
            // of the plain average.
            var clippedMean = config.DistributionSettings.DistributionMean == DistributionMeanType.AverageBetweenP99_P01;


            var storage = this.ResultsViewModel;

            var results = storage.UnfilteredTrialDataStorage
                .GetTrialData(storage.Prospect, x => x.Results)
                .Skip(1)
                .Select(x => SelectedResult?.Guid == Guid.Empty ? (IResourceResults)x : (IResourceResults)x.ZoneResults[SelectedResult.Guid])
                .Select(x => new { Results = x, ProspectOutcome = x.ProspectOutcome })
                .ToList();

            // This is the same per-trial data as results, paired with the geologic outcome instead
            // of the prospect outcome.
            var geo = storage.UnfilteredTrialDataStorage
                .GetTrialData(storage.Prospect, x => x.Results)
                .Skip(1)
                .Select(x => SelectedResult?.Guid == Guid.Empty ? (IResourceResults)x : (IResourceResults)x.ZoneResults[SelectedResult.Guid])
                .Select(x => new { Results = x, GeologicOutcome = x.GeologicOutcome })
                .ToList();


            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {

                // The aggregate success averages every trial without filtering and takes the
                // prospect's aggregate chance; the failure outcome carries the complement, with
                // value 0.
                DecisionTreeOutcomeViewModel successVM = new DecisionTreeOutcomeViewModel() { Title = "Geologic" + Environment.NewLine + "Success", Value = clippedMean ? results.Select(y => y.Results.Resources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean : results.Average(y => y.Results.Resources.HCEquivalentEUR), Probability = this.ResultsViewModel.Prospect.Data.ProspectAggregateChance };

                DecisionTreeOutcomeViewModel failVM = new DecisionTreeOutcomeViewModel() { Title = "Geologic" + Environment.NewLine + "Failure", Value = 0, Probability = 1 - this.ResultsViewModel.Prospect.Data.ProspectAggregateChance };

                var trees = new List<DecisionTreeOutcomeViewModel>();

                trees.Add(successVM);
                trees.Add(failVM);


                return trees;
            }

            DecisionTreeOutcomeViewModel success1 = new DecisionTreeOutcomeViewModel();
            success1.Title = "Geologic" + Environment.NewLine + "Success";
            // If no trial lacks "GR", Average throws on the empty set and the load fails through
            // ThrownExceptions.
            success1.Value = clippedMean ? geo.Where(y => y.GeologicOutcome.Notes?.Contains("GR") != true).Select(y => y.Results.Resources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean : geo.Where(y => y.GeologicOutcome.Notes?.Contains("GR") != true).Average(y => y.Results.Resources.HCEquivalentEUR);
            success1.Probability = this.ResultsViewModel.Prospect.Data.Zones[SelectedResult.Guid].Chances.GeologicChance.Chance;

            DecisionTreeOutcomeViewModel fail1 = new DecisionTreeOutcomeViewModel();
            fail1.Title = "Geologic" + Environment.NewLine + "Failure";
            fail1.Value = 0;

            fail1.Probability = 1 - success1.Probability;

            // For a certain zone, or when only one zone is active, only the success outcome is
            // returned; buildGeologic then gives the failure branch value 0 and probability 1
            // minus the success probability.
            if (success1.Probability == 1 || Prospect.Data.Zones.Where(x => x.IsActive).Count() == 1)
            {

                return new List<DecisionTreeOutcomeViewModel>() { success1 };


            }

            return new List<DecisionTreeOutcomeViewModel>() { success1, fail1 };


        }

        #region Properties

        public DecisionTreeViewModel DecisionTree => _DecisionTree.Value;



        /// <summary>
        /// Gets or sets the selected result.
        /// </summary>
        public ResultsSelectionItem SelectedResult { get => _SelectedResult; set => this.RaiseAndSetIfChanged(ref _SelectedResult, value); }





        public ThreeArmStatisticsTreeViewModel ThreeArmViewModel => _ThreeArmViewModel.Value;






        /// <summary>
        /// Gets or sets results ViewModel.
        /// </summary>
        public ResultsViewModel ResultsViewModel { get => _ResultsViewModel; set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value); }


        /// <summary>
        /// Gets or sets the prospect.
        /// </summary>
        public IProspect Prospect { get => _Prospect; set => this.RaiseAndSetIfChanged(ref _Prospect, value); }
        IProspect _Prospect;



        #endregion

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Invalidate { get; }


        /// <summary>
        /// Guid.Empty returns the prospect result itself; any other Guid indexes ZoneResults, so it
        /// must be a zone Uid present in each trial.
        /// </summary>
        private IResourceResults selectResourceResults(IProspectResult x)
        {
            return SelectedResult?.Guid == Guid.Empty ? (IResourceResults)x : (IResourceResults)x.ZoneResults[SelectedResult.Guid];
        }



        /// <summary>
        /// False before the first load completes and after any load that returns null.
        /// </summary>
        public bool IsReady => _IsReady.Value;

        private readonly ObservableAsPropertyHelper<bool> _IsReady;
    }
}
