using System;
using System.Collections.Generic;
using Xunit;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Tests
{
    /// <summary>
    /// ZenmeTix.Wpf's non-visual rules: the parameter register the programs fill at start, and the
    /// property resolvers the dynamic charts and trial filters read values through.
    /// </summary>
    public class WpfTests
    {
        public class Zone : Book<Zone>
        {
            public Zone(string name) : base(name, null) { }

            public override Zone Copy()
            {
                var copy = new Zone(Name);
                copy.SyncBaseProperties(this);
                return copy;
            }

            public override ValidationResult Validate() => ValidationHelper.IsNotNullOrWhiteSpace(Name);
        }

        public class Results
        {
            public double Total { get; set; }
            public float Ratio { get; set; }
            public Dictionary<Guid, double> ByZone { get; } = new Dictionary<Guid, double>();
            public Dictionary<Product, double> ByProduct { get; } = new Dictionary<Product, double>();
        }

        public class Prospect
        {
            public Results Results { get; } = new Results();
        }

        // Hands on to a virtual-time scheduler without offering its stopwatch, so intervals are
        // scheduled tick by tick.
        private class PlainScheduler : System.Reactive.Concurrency.IScheduler
        {
            private readonly System.Reactive.Concurrency.IScheduler _inner;
            public PlainScheduler(System.Reactive.Concurrency.IScheduler inner) => _inner = inner;
            public DateTimeOffset Now => _inner.Now;
            public IDisposable Schedule<TState>(TState state, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action) => _inner.Schedule(state, (_, x) => action(this, x));
            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action) => _inner.Schedule(state, dueTime, (_, x) => action(this, x));
            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action) => _inner.Schedule(state, dueTime, (_, x) => action(this, x));
        }

        // The stopwatch of the simulation runner: a tick that was already under way when Stop is
        // pressed reaches the display after Stop has stored the shown total as the new base.
        [Fact]
        public void ElapsedTimeKeepsTheStoppedTotalWhenATickArrivesAfterStop()
        {
            var scheduler = new System.Reactive.Concurrency.HistoricalScheduler();
            var mainThreadScheduler = ReactiveUI.RxApp.MainThreadScheduler;
            ReactiveUI.RxApp.MainThreadScheduler = new PlainScheduler(scheduler);
            try
            {
                var vm = new ElapsedTimeLabelViewModel();
                vm.Start.Execute().Subscribe();
                System.Threading.Thread.Sleep(60);
                scheduler.AdvanceBy(TimeSpan.FromMilliseconds(20));
                var shown = vm.ElapsedTime;

                // The next tick and the Stop click fall due together; the tick comes first.
                System.Reactive.Concurrency.Scheduler.Schedule(scheduler, TimeSpan.FromMilliseconds(20), () => vm.Stop.Execute().Subscribe());
                scheduler.AdvanceBy(TimeSpan.FromMilliseconds(100));

                Assert.True(shown > TimeSpan.FromMilliseconds(50));
                Assert.Equal(shown, vm.ElapsedTime);
            }
            finally
            {
                ReactiveUI.RxApp.MainThreadScheduler = mainThreadScheduler;
            }
        }

        // As the volumetrics program registers its parameters at start, then reads a zone's data path.
        [Fact]
        public void RegisteredParameterResolvesToItsDataPathForAZoneIndex()
        {
            ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("WpfTests.NetPay", "Net Pay", "Net Pay", "*** DESCRIPTION ***",
                "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.NetPaySampleArray"));

            var dataPath = ParameterService.Current.GetDataPath("WpfTests.NetPay", 2);
            var (found, info) = ParameterService.Current.TryGetInfo(dataPath);

            Assert.Equal("x.Data.Zones[{2}].Volume.AreaXNetPayRockVolume.NetPaySampleArray", dataPath);
            Assert.True(found);
            Assert.Equal("WpfTests.NetPay", info.CodeName);
        }

        [Fact]
        public void ParameterLookupRules()
        {
            var service = new ParameterService();
            service.AddOrReplace(new ParameterInfo("Zone.Porosity", "Porosity", "Phi", "", "x.Data.Zones[{{{0}}}].Porosity.SampleArray"));

            // An unknown code name gives no path, and an unknown path the NotFound placeholder.
            Assert.Equal(string.Empty, service.GetDataPath("Zone.Unknown", 1));
            var (found, info) = service.TryGetInfo("x.Data.Zones[{0}].Porosity.Minimum");
            Assert.False(found);
            Assert.Equal(ParameterInfo.NotFound.CodeName, info.CodeName);

            // A data path of any zone finds the parameter it was made from: paths are matched on
            // their final property name.
            var (foundOther, other) = service.TryGetInfo(service.GetDataPath("Zone.Porosity", 7));
            Assert.True(foundOther);
            Assert.Equal("Zone.Porosity", other.CodeName);
            Assert.Equal("Zone.Porosity", service.TryGetInfo("x.Other[{1}].SampleArray").Item2.CodeName);

            // Registering the same code name again replaces the pattern.
            service.AddOrReplace(new ParameterInfo("Zone.Porosity", "Porosity", "Phi", "", "x.Data.Zones[{{{0}}}].Rock.Porosity"));
            Assert.Equal("x.Data.Zones[{1}].Rock.Porosity", service.GetDataPath("Zone.Porosity", 1));
        }

        [Fact]
        public void PropertyResolversReadTheValueOfTheirBookAndProduct()
        {
            var oil = new Product("Oil", ProductFluidType.HydrocarbonLiquid, ProductAccountingCategory.Revenue);
            var gas = new Product("Gas", ProductFluidType.Gas, ProductAccountingCategory.Revenue);
            var upper = new Zone("Upper");
            var lower = new Zone("Lower");
            var results = new Results { Total = 12.5, Ratio = 0.25f };
            results.ByZone[upper.Uid] = 100;
            results.ByZone[lower.Uid] = 40;
            results.ByProduct[oil] = 7;
            results.ByProduct[gas] = 9;

            // Portfolio-level figure (the trial filter compiles it without a book).
            var total = new DynamicPropertyResolver<Prospect, Results, Zone>(p => p.Results, r => r.Total);
            total.CompileValueFetcher();
            Assert.Equal(12.5, total.ValueFetcher(results));
            Assert.False(total.IsBookBased);

            // A float figure is read as a double.
            var ratio = new DynamicPropertyResolver<Prospect, Results, Zone>(p => p.Results, r => r.Ratio);
            ratio.CompileValueFetcher();
            Assert.Equal(0.25, ratio.ValueFetcher(results));

            // A per-zone figure compiled for one zone reads that zone's entry.
            var byZone = new DynamicPropertyResolver<Prospect, Results, Zone>(p => p.Results, (r, z) => r.ByZone[z.Uid]);
            Assert.True(byZone.IsBookBased);
            byZone.CompileValueFetcher(lower);
            Assert.Equal(40, byZone.ValueFetcher(results));
            byZone.CompileValueFetcher(upper);
            Assert.Equal(100, byZone.ValueFetcher(results));

            // A per-product figure compiled for one product reads that product's entry.
            var byProduct = new DynamicPropertyResolver<Prospect, Results, Zone>(p => p.Results, (r, p) => r.ByProduct[p]);
            Assert.True(byProduct.IsProductBased);
            byProduct.CompileValueFetcher(null, gas);
            Assert.Equal(9, byProduct.ValueFetcher(results));
        }

        private static ResamplingDistributionParameters<T> Limited<T>(T baseParameters) where T : IDistributionParameters
            => new ResamplingDistributionParameters<T>(5, 100, baseParameters);

        // Beta-PERT by percentiles shows its P10:P90 ratio, here 200 over 50.
        [Fact]
        public void ModeAndPercentilesShowsThePercentileRatio()
        {
            var vm = new ModeAndPercentilesViewModel(Limited(new BetaPertParameters.WithPercentiles(0.9, 50, 100, 0.1, 200)),
                new DistributionViewModel(null), ZenmeTix.MonteCarlo.DistributionFactory.Default);

            Assert.Equal(4, vm.PercentileRatio);
        }

        // Setting both limits in one click changes both, and listeners hear of it once; a newly
        // probabilistic input is also heard to leave that state, so its view stops re-applying
        // the limits.
        [Fact]
        public void CombinedLimitCommandsReportTheirChangesOnce()
        {
            var p01 = new WithP01AndPercentileRatioViewModel(Limited(new LognormalParameters.WithPercentileAndPercentileRatio.P01(10, 3)),
                new DistributionViewModel(null), ZenmeTix.MonteCarlo.DistributionFactory.Default);
            var pert = new ModeAndPercentilesViewModel(new ResamplingDistributionParameters<BetaPertParameters.WithPercentiles>(0, double.PositiveInfinity,
                new BetaPertParameters.WithPercentiles(0.9, 50, 100, 0.1, 200)), new DistributionViewModel(null), ZenmeTix.MonteCarlo.DistributionFactory.Default);
            var counts = new int[2];
            var pertChanges = new List<string>();
            p01.ParametersChanged.Subscribe(_ => counts[0]++);
            pert.ParametersChanged.Subscribe(_ => counts[1]++);
            pert.PropertyChanged += (_, e) => pertChanges.Add(e.PropertyName);

            p01.SetMinToP99AndMaxToP01.Execute().Subscribe();
            pert.SetMinToP90AndMaxToP10.Execute().Subscribe();

            Assert.NotEqual(100, p01.DistributionParameters.Maximum);
            Assert.Equal(50, pert.DistributionParameters.Minimum);
            Assert.Equal(new[] { 1, 1 }, counts);
            Assert.Contains(nameof(pert.IsNewlyProbabilistic), pertChanges);
        }

        // The decision tree's three-arm statistics run once there are values to run on: at once
        // for a list holding data, and on the first value added to a list that started empty.
        [Fact]
        public void ThreeArmCalculationIsAvailableOnlyWithData()
        {
            var filled = new ThreeArmStatisticsTreeViewModel(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);
            var list = new ReactiveUI.Legacy.ReactiveList<double>();
            var empty = new ThreeArmStatisticsTreeViewModel(list, ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety);
            bool filledCan = false, emptyCan = true;
            filled.DoCalculations.CanExecute.Subscribe(x => filledCan = x);
            empty.DoCalculations.CanExecute.Subscribe(x => emptyCan = x);

            Assert.True(filledCan);
            Assert.False(emptyCan);
            list.Add(4);
            Assert.True(emptyCan);
        }

        // A typed selector item copied through its untyped class keeps its current typed item.
        [Fact]
        public void SelectorItemCopyKeepsTheTypedItem()
        {
            var typed = new SelectorItemViewModel<string>("Oil", "old");
            typed.Item = "new";
            SelectorItemViewModel item = typed;

            Assert.Equal("new", Assert.IsType<SelectorItemViewModel<string>>(item.Copy()).Item);
        }
    }

    /// <summary>
    /// ZenmeTix.Wpf's correlation templates: the builder that gives a probabilistic input the
    /// correlation its code name is defined in.
    /// </summary>
    public class WpfCorrelationBuilderTests
    {
        private class TemplateSource : IReadOnlyCorrelationService
        {
            public IReadOnlyParameterService ParameterService { get; } = new ParameterService();
            public IEnumerable<ZenmeTix.MonteCarlo.CorrelationDefinition> Definitions { get; set; }
            public Func<ZenmeTix.MonteCarlo.ICorrelationOptions> OptionsProvider { get; } = () => null;
            public CorrelationViewModel Add(ZenmeTix.MonteCarlo.ICorrelation correlation, ZenmeTix.MonteCarlo.IMonteCarloPortfolio portfolio = null) => throw new NotSupportedException();
            public CorrelationViewModel GetCorrelationViewModelFor(string codeNameOrDataPath, ZenmeTix.MonteCarlo.IMonteCarloPortfolio portfolio = null) => throw new NotSupportedException();
            public CorrelationViewModel GetOrCreateCorrelationViewModelFor(string codeName, string dataPath, ZenmeTix.MonteCarlo.IMonteCarloPortfolio portfolio = null) => throw new NotSupportedException();
            public IEnumerable<CorrelatedPairViewModel> GetPairsFor(string codeNameOrDataPath, CorrelatedPairDataPathCardinality inputCardinality = CorrelatedPairDataPathCardinality.AsPrimary, ZenmeTix.MonteCarlo.IMonteCarloPortfolio portfolio = null) => throw new NotSupportedException();
            public IObservable<IReadOnlyCorrelationService> Reset => throw new NotSupportedException();
            public IDisposable SuspendNotifications(bool shouldNotifyOnDispose = false) => throw new NotSupportedException();
            public void RebuildViewModels(ZenmeTix.MonteCarlo.IMonteCarloPortfolio portfolio = null) => throw new NotSupportedException();
            public void Dispose() { }
        }

        // A correlation added to a prospect that has none yet is the one later look-ups find.
        [Fact]
        public void CorrelationAddedToAPortfolioWithoutCorrelationsIsFoundAgain()
        {
            var service = new CorrelationService<ZenmeTix.Volumetrics.Models.IProspect>(() => new List<ZenmeTix.MonteCarlo.CorrelationDefinition>(),
                new PortfolioCollection<ZenmeTix.Volumetrics.Models.IProspect>(new ZenmeTix.Volumetrics.DataLoader(null)),
                ZenmeTix.MonteCarlo.DistributionFactory.Default, optionsProvider: () => null, parameterService: new ParameterService());
            var prospect = new ZenmeTix.Volumetrics.Models.Prospect();
            const string porosity = "x.Data.Zones[{1}].Porosity.SampleArray";

            var added = service.Add(new ZenmeTix.MonteCarlo.Correlation(porosity, "x.Data.Zones[{1}].Saturation.SampleArray", 0.5), prospect);

            Assert.Same(added, service.GetCorrelationViewModelFor(porosity, prospect));
        }

        // An input gets the template of its code name with its own data path filled in; an input
        // whose code name no definition names gets none, also while its data path is still blank.
        [Fact]
        public void InputsGetOnlyTheCorrelationTheirCodeNameIsDefinedIn()
        {
            var source = new TemplateSource
            {
                Definitions = new[] { new ZenmeTix.MonteCarlo.CorrelationDefinition("Zone.Porosity", "Zone.Saturation", defaultRho: 0.5) }
            };
            var builder = new BasicCorrelationBuilder(source, () => NoAllowedCorrelationProvider.Instance);
            var porosityPath = new ZenmeTix.MonteCarlo.DataPath("x.Data.Zones[{1}].Porosity.SampleArray");

            var porosity = builder.Build(porosityPath, "Zone.Porosity");

            Assert.Equal(porosityPath, Assert.Single(porosity.Parameters, x => x.CodeName == "Zone.Porosity").DataPath);
            Assert.Null(builder.Build(new ZenmeTix.MonteCarlo.DataPath(""), "Zone.NetPay"));
        }
    }
}
