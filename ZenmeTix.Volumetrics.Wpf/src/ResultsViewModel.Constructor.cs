/*
 * Sets up the results view model for one prospect's stored simulation. The full storage is kept as
 * is, while a trial viewer over it is limited to trials whose prospect outcome is successful, and
 * the reactive commands the view binds to are created. When the prospect config asks for portfolio
 * RA data, resource series from the geologically successful trials and the first well's inputs are
 * written as strings into the prospect's PortfolioRAData. Entity commercial probabilities are
 * always set last. Zone-combo chart loading state is broadcast through a lazily created
 * BehaviorSubject that starts at 0.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using MathNet.Numerics.Statistics;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Xml.Serialization;
using OxyPlot;
using System.Runtime.CompilerServices;
using ZenmeTix.Volumetrics.Models.Results;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using Options = ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ResultsViewModel : ReactiveObject
    {
        /// <summary>
        /// Enumerable collection of updip <see cref="AggregateResult"/> instances.
        /// </summary>
        public List<AggregateResultsCollection<AggregateResult>> UpdipResources { get; set; } = new List<AggregateResultsCollection<AggregateResult>>();

        /// <summary>
        /// Enumerable collection of downdip <see cref="AggregateResult"/> instances.
        /// </summary>
        public List<AggregateResultsCollection<AggregateResult>> DowndipResources { get; set; } = new List<AggregateResultsCollection<AggregateResult>>();

        /// <summary>
        /// Enumerable collection of <see cref="AggregateWithZoneCombinationResults"/> instances.
        /// </summary>
        public List<AggregateWithZoneCombinationResults>ZoneCombinationResults = new List<AggregateWithZoneCombinationResults>();

        /// <summary>
        /// Like ZoneCombinationResults, this is a public field rather than a property, so replacing
        /// it raises no ReactiveUI change notification.
        /// </summary>
        public List<AggregateWithZoneCombinationResults> ZoneCommercialCombinationResults = new List<AggregateWithZoneCombinationResults>();

        /// <summary>
        /// Used in swapping out data on the chart, for when the user switches between fully and conditionally drilled zone combinations.
        /// </summary>
        IDisposable zoneComboObservableDisposable = Disposable.Empty;

        /// <summary>
        /// Create Observable to control a <see cref="BehaviorSubject{T}"/> sequence when the zone combo data presented in the chart has finished loading.
        /// </summary>
        protected Lazy<ISubject<long>> _ZoneComboDataLoadingStateChanged = new Lazy<ISubject<long>>(
               () => new BehaviorSubject<long>(0));

        /// <summary>
        /// Observable sequence used to announce when the zone combo data presented in the chart has finished loading.
        /// </summary>
        public IObservable<long> ZoneComboDataLoadingStateChanged
            => _ZoneComboDataLoadingStateChanged.Value.AsObservable();
        /// <summary>
        /// A wrapper around <see cref="IObserver{T}.OnNext(T)"/> for updating the <see cref="ZoneComboDataLoadingStateChanged"/> observable instance.
        /// </summary>
        /// <param name="observer"><see cref="IObserver{T}"/> requesting state change.</param>
        /// <param name="l">State updating message</param>
        protected virtual void MutateStateAndNotify(IObserver<long> observer, long l)
        {
            // The caller's observer gets the value first, then it is pushed to the shared subject
            // behind ZoneComboDataLoadingStateChanged.
            observer.OnNext(l);
            _ZoneComboDataLoadingStateChanged.LazyOnNext(l);
        }

        public List<EntityChance> EntityCommercialProbabilities { get; set; } = new List<EntityChance>();

        /// <summary>
        /// User confirmation action for overwriting an existing Monte Carlo 
        /// </summary>
        public Interaction<(ITrialDataStorage previousSim, IProspect prospect), string> ConfirmDump { get; }
            = new Interaction<(ITrialDataStorage previousSim, IProspect prospect), string>();

        /// <summary>
        /// Only creates commands and fills data; none of the commands are executed here.
        /// </summary>
        public ResultsViewModel(ITrialDataStorage storage, IProspect prospect)
        {
            // A null prospect throws ArgumentNullException, but storage is not checked, so a null
            // storage fails with a NullReferenceException when CreationTime is read.
            Prospect = prospect ?? throw new ArgumentNullException();
           
            UnfilteredTrialDataStorage = storage;
            CreationTime = storage.CreationTime;
            TrialData = new TrialDataViewer(storage);
            // UnfilteredTrialDataStorage keeps every trial, and only this viewer is given the
            // ProspectOutcome.IsSuccessful filter.
            TrialData.PreFilterSource(Prospect, p => p.Results, r => r.ProspectOutcome.IsSuccessful);

            PreFetchResults = ReactiveCommand.CreateFromObservable(preFetchResultsAsync);

            Zoom = 1;
            // Uses the trial count of the unfiltered storage, so failed trials count toward the
            // gambler's ruin figure.
            NumberOfGamblersRuinTrials = ZenmeTixApp.GetCurrent<Volumetrics.App>().Calculator.ChanceCalculator.GetAnalyticNumberOfGamblersRuin(UnfilteredTrialDataStorage.TrialCount);
            SaveAppraData = ReactiveCommand.CreateFromObservable(saveAppraDataAsync);
            ExportEntityData = ReactiveCommand.CreateFromObservable(exportEntityDataAsync);
            DumpMonteCarlo = ReactiveCommand.CreateFromObservable(dumpMonteCarloAsync);
            // In ReactiveUI, an exception on a command's ThrownExceptions with no subscriber goes
            // to the default exception handler. This empty subscriber absorbs dump failures
            // instead; the other commands have no such subscriber.
            DumpMonteCarlo.ThrownExceptions.Subscribe(x => { });

            Activate = ReactiveCommand.Create(RxUiHelpers.NoOp);
            // A new id for each instance, so two view models over the same storage still differ.
            Uid = Guid.NewGuid();

            // Skip(1) drops the first stored record. Because the Notes check is compared to true,
            // a trial with null Notes gives null, then !null is null, then null == true is false,
            // so it is excluded. Only non-null Notes without "LocFail" pass. ToList evaluates the
            // query once, and every setter below reads the same list.
            var successfulResults = UnfilteredTrialDataStorage.GetTrialData(Prospect, x => x.Results).Skip(1).Where(x => x.GeologicOutcome.IsSuccessful && !x.GeologicOutcome.Notes?.Contains("LocFail") == true).ToList();


            // With the flag off, PortfolioRAData is left untouched.
            if (Prospect.Config.GeneratePortfolioRAData)
            {
                

                Prospect.Data.PortfolioRAData.SetTotalResourcesString(successfulResults.Select(r => r.Resources.HCEquivalentEUR).ToList());
                Prospect.Data.PortfolioRAData.SetTotalOilEquivString(successfulResults.Select(r => r.Resources.OilEquivalentEUR).ToList());
                Prospect.Data.PortfolioRAData.SetTotalGasEquivString(successfulResults.Select(r => r.Resources.GasEquivalentEUR).ToList());
                Prospect.Data.PortfolioRAData.SetTotalGasString(successfulResults.Select(r => r.Resources.TotalGas).ToList());
                Prospect.Data.PortfolioRAData.SetTotalLiquidsString(successfulResults.Select(r => r.Resources.TotalLiquids).ToList());
                Prospect.Data.PortfolioRAData.SetTotalInPlaceLiquidsString(successfulResults.Select(r => r.Resources.InPlaceOilEUR).ToList());
                Prospect.Data.PortfolioRAData.SetTotalInPlaceGasString(successfulResults.Select(r => r.Resources.InPlaceGasRawEUR).ToList());


                // Any EquivalentResource setting other than Oil takes the gas-equivalent in-place
                // series.
                if (Prospect.Config.ProspectUnits.EquivalentResource == Options.ProspectUnitsTypes.EquivalentResource.Oil)
                {
                    Prospect.Data.PortfolioRAData.SetTotalInPlaceResourceString(successfulResults.Select(r => r.Resources.InPlaceOilEquivalent).ToList());
                }
                else
                {
                    Prospect.Data.PortfolioRAData.SetTotalInPlaceResourceString(successfulResults.Select(r => r.Resources.InPlaceGasEquivalent).ToList());
                }

                // With no active CO2 zone, the CO2 mass setter is not called and the RA data keeps
                // whatever it held.
                if (Prospect.Data.Zones.Where(x => x.IsActive)
                    .Any(y => y.ProductIdentification.Products.HasCO2()))
                {
                    Prospect.Data.PortfolioRAData.SetTotalCO2MassString(successfulResults.Select(r => r.Resources.CO2StorageCapacity).ToList());
                }

                // Only the first well's inputs are read; other wells are ignored.
                if (Prospect.Data.Wells.Count > 0)
                {
                    string temp = Prospect.Data.Wells.FirstOrDefault().TextInputs.SpudDate.ToString();
                    // An empty spud date becomes today's date in the current culture's format. The
                    // other inputs below fall back to "0".
                    Prospect.Data.PortfolioRAData.SpudDate = temp == "" ? DateTime.Today.ToString() : temp;

                    temp = Prospect.Data.Wells.FirstOrDefault().TextInputs.ExpectedDaysToDrill.ToString();
                    Prospect.Data.PortfolioRAData.DaysToDrill = temp == "" ? "0" : temp;

                    temp = Prospect.Data.Wells.FirstOrDefault().TextInputs.CostInterest.ToString();
                    Prospect.Data.PortfolioRAData.CostInterest = temp == "" ? "0" : temp;

                    temp = Prospect.Data.Wells.FirstOrDefault().TextInputs.DryHoleCost.ToString();
                    Prospect.Data.PortfolioRAData.DryHoleCost = temp == "" ? "0" : temp;
                }

                // Both series come from the same list in the same trial order, so the two values
                // at each index belong to one trial.
                Prospect.Data.PortfolioRAData.SetOilToGasCorrelation(
                    successfulResults.Select(r => r.Resources.TotalLiquids).ToList(),
                    successfulResults.Select(r => r.Resources.TotalGas).ToList());
            }

            // Runs whether or not portfolio RA data was generated.
            SetEntityCommercialProbabilities();
        }

    }
}
