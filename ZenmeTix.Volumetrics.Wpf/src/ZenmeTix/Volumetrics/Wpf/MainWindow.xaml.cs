/*
 * Main shell window that ties a ReactiveUI view model to workflow navigation, prospect tabs, Monte
 * Carlo results windows and the close prompt. The constructor gets the view model from the Splat
 * locator. Inside WhenActivated it binds commands, builds the menu through getWorkflowMenuItems
 * and subscribes to the app's prospect collection and active-prospect stream, so menu items and
 * tab visibility follow the active prospect. Results reach the user by two paths:
 * viewCurrentSimulationResults snapshots live simulator storage into a new window, while the
 * LoadDump handler rebuilds a prospect and its chance calculator from a loaded trial-data file.
 * Both paths cache the results view model in ViewModel.ResultsViewModels, keyed by prospect, and
 * the results menu item's enabled state depends on the activeProspectHasResultsWindow subject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ReactiveUI;
using Splat;
using ZenmeTix.Volumetrics.Wpf.Views;
using ZenmeTix.Volumetrics.Wpf.Views.Chance;
using ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds;
using ZenmeTix.Volumetrics.Wpf.Views.Pwell;
using ZenmeTix.Volumetrics.Wpf.Views.Setup;
using ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs;
using ZenmeTix.Volumetrics.Wpf.Views.Yield;
using Microsoft.AppCenter;
using Microsoft.Win32;
using Xceed.Wpf.DataGrid;

using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace ZenmeTix.Volumetrics.Wpf
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
        : MetroWindow, IViewFor<MainViewModel>
    {
        /// <summary>
        /// Public and not readonly, so any code can read or replace this name string.
        /// </summary>
        public static string DialogOverlay = "MainWindowDialogOverlay";

        /// <summary>
        ///     The view model dependency property
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof(MainViewModel),
                typeof(MainWindow),
                new PropertyMetadata(default(MainViewModel)));

        /// <summary>
        /// Tells whether a results view model is cached. As a BehaviorSubject it starts at false
        /// and replays its latest value, so the CombineLatest in getWorkflowMenuItems has a value
        /// on this side at once. viewCurrentSimulationResults pushes true when it caches a results
        /// view and false when it drops a stale one.
        /// </summary>
        private readonly ISubject<bool> activeProspectHasResultsWindow =
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> activeProspectHasMultpleZones =
            new BehaviorSubject<bool>(false);

        /// <summary>
        /// Set only when the user picks the affirmative answer in Window_Closing; once true, a
        /// later Closing event passes through without a second prompt.
        /// </summary>
        private bool _shutdown;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            // Must run first, so that named XAML elements such as FileTabList and the buttons
            // exist before the activation block uses them.
            InitializeComponent();

            // The view model comes from the Splat service locator rather than a constructor
            // argument, so it has to be registered before this window is built.
            this.ViewModel = Locator.Current.GetService<MainViewModel>();

            // Everything below is attached on each activation and collected in disposables, so
            // subscriptions, command bindings and interaction handlers are released when the view
            // deactivates.
            this.WhenActivated(
                disposables =>
                {
                    // Copies ViewModel into DataContext, so plain XAML bindings resolve against
                    // the same object that the ReactiveUI bindings use.
                    this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(disposables);

                    this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.Title)
                        .DisposeWith(disposables);

                    // BindCommand links each button to its command, so the button's enabled state
                    // follows the command's CanExecute.
                    this.BindCommand(this.ViewModel, vm => vm.SaveAs, v => v.SaveAsButton)
                       .DisposeWith(disposables);

                    this.BindCommand(this.ViewModel, vm => vm.Save, v => v.SaveButton)
                       .DisposeWith(disposables);

                    // Menu items must be assigned here, before the active-prospect subscription
                    // below, because that handler looks items up in MenuItems by title.
                    this.ViewModel.MenuItems = this.getWorkflowMenuItems(disposables);
                    
                    // Whenever a ConfirmLoadDump interaction appears, getFilePath is registered as
                    // its handler, so the view model receives either a chosen path or null.
                    this.WhenAnyValue(x => x.ViewModel.ConfirmLoadDump)
                        .WhereNotNull()
                        .Subscribe(
                            interaction => interaction
                                .RegisterHandler(this.getFilePath)
                                .DisposeWith(disposables))
                        .DisposeWith(disposables);

                    // Runs on the UI thread for each non-null active prospect and turns on or off
                    // the workflow items that need more than one zone or at least one well.
                    ZenmeTixApp.GetCurrent<Volumetrics.App>()
                          .Prospects.ActiveChanged.WhereNotNull()
                          .ObserveOn(RxApp.MainThreadScheduler)
                          .Subscribe(
                              Prospect =>
                              {
                                  // Zone dependence needs two or more active zones. With one
                                  // active zone the item is disabled and the prospect's dependence
                                  // is forced back to FullyIndependent, so no earlier dependence
                                  // setting stays in effect.
                                  if (Prospect.Data.Zones.Count(y => y.IsActive) < 2)
                                  {
                                      // The lookup is by title, so renaming "Model Zone
                                      // Dependence" in getWorkflowMenuItems would make First throw
                                      // InvalidOperationException here.
                                      this.ViewModel.MenuItems.First(x => x.Title == "Model Zone Dependence")
                                          .IsEnabled = false;
                                      Prospect.Data.ProspectChanceDependence = Volumetrics.Models.Options.ProductTypes.ChanceDependence.FullyIndependent;
                                  }
                                  else
                                  {
                                      this.ViewModel.MenuItems.First(x => x.Title == "Model Zone Dependence")
                                          .IsEnabled = true;
                                  }

                                  // With no active wells the Pwell screen is disabled and every
                                  // Pwell on every well is marked inactive. With at least one
                                  // active well the screen is enabled and the Pwell flags are left
                                  // as they are.
                                  if (Prospect.Data.Wells.Count(x => x.IsActive) > 0)
                                  {
                                      // Relies on the first title containing "Pwell" being the
                                      // Pwell matrix item, which holds for the list built in
                                      // getWorkflowMenuItems.
                                      this.ViewModel.MenuItems.First(x => x.Title.Contains("Pwell")).IsEnabled =
                                          true;
                                  }
                                  else
                                  {
                                      this.ViewModel.MenuItems.First(x => x.Title.Contains("Pwell"))
                                          .IsEnabled = false;
                                      Prospect.Data.Wells.ForEach(w =>
                                      {
                                          w.Pwells.ForEach(pw => { pw.IsActive = false; });
                                      });
                                  }
                              }
                          )
                          .DisposeWith(disposables);

                    // Opens a mailto URI through the shell, so the system's default mail handler
                    // composes the message; the subject carries the current app version.
                    this.ShowFeedbackForm.Events().Click.Subscribe(
                        x =>
                        {
                            Process.Start(new ProcessStartInfo($"mailto://support@vendor.example?subject=CyleDex%20{ZenmeTixApp.Current.AppVersion}%20Feedback") { UseShellExecute = true });
                        })
                        .DisposeWith(disposables);

                    // Each simulator request creates a fresh MonteCarloControlView in its own
                    // window.
                    this.WhenAnyObservable(x => x.ViewModel.OpenSimulationWindow)
                        .Do(
                            _ =>
                                this.ShowViewInNewWindow(
                                    new MonteCarloControlView(),
                                    "Monte Carlo Simulator"))
                        .Subscribe()
                        .DisposeWith(disposables);

                    // Opens or reactivates the current results through
                    // viewCurrentSimulationResults, the same path the Current Simulation menu
                    // button takes.
                    this.WhenAnyObservable(x => x.ViewModel.OpenCurrentResults)
                        .Do(_ => this.viewCurrentSimulationResults())
                        .Subscribe()
                        .DisposeWith(disposables);

                    // The LoadDump result is a tuple: Item1 marks success, Item2 is the loaded
                    // prospect, Item3 is the trial-data storage handed to the results view, and
                    // Item4 is the exception when loading failed.
                    this.WhenAnyObservable(x => x.ViewModel.LoadDump)
                        .Do(
                            async tuple =>
                            {
                                if (tuple.Item1 == true)
                                {
                                    // A MahApps progress dialog tracks the import; each stage
                                    // below waits one second, then updates the message and the
                                    // progress value.
                                    var controller = await this.ShowProgressAsync("Please wait...", "We are importing a lot of data from the file...");

                                    await Task.Delay(1000);
                                    // Setting the range to 0–100 makes the SetProgress values
                                    // below read as percentages: 20, 40, 50, 60, 80 and 90.
                                    controller.Maximum = 100;
                                    controller.Minimum = 0;
                                    controller.SetMessage("Loading Prospect data...");

                                    await Task.Delay(1000);
                                    // Order matters here. The prospect is added to the collection
                                    // before Activate makes it the active one, and activation also
                                    // fires the ActiveChanged handler above, which updates the
                                    // menu items.
                                    ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Load.FromObject(tuple.Item2);
                                    controller.SetProgress(20.0);

                                    await Task.Delay(1000);
                                    controller.SetMessage("Activating and configuring Prospect...");

                                    ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(tuple.Item2);
                                    controller.SetProgress(40.0);

                                    await Task.Delay(1000);
                                    controller.SetMessage("Rebuilding Zone Combinations...");

                                    // The shared chance calculator is pointed at the loaded
                                    // prospect and reset before CreateZoneCombinations, so
                                    // combinations and completion counts from an earlier prospect
                                    // are cleared rather than mixed in.
                                    var calculator = ZenmeTixApp.GetCurrent<Volumetrics.App>().Calculator.ChanceCalculator;
                                    calculator.Prospect = tuple.Item2;
                                    // Component implied chances are recalculated on the prospect
                                    // before the zone combinations are rebuilt from it.
                                    ChanceCalculator.RecalculateComponentImpliedChances(tuple.Item2);
                                    calculator.IsInitialized = false;
                                    calculator.ZoneCombinationProbabilities.Clear();
                                    calculator.ZonesCombosCompleted = 0;
                                    calculator.CreateZoneCombinations();
                                    controller.SetProgress(50.0);

                                    await Task.Delay(1000);
                                    controller.SetMessage("Loading Monte Carlo Simulation results...");

                                    // The results view is built from the loaded storage and the
                                    // loaded prospect object itself, whereas
                                    // viewCurrentSimulationResults passes a Copy().
                                    var view = new ResultsWindowShellView(
                                        tuple.Item3,
                                        tuple.Item2);
                                    controller.SetProgress(60.0);

                                    await Task.Delay(1000);
                                    controller.SetMessage("Organizing and sorting results...");

                                    // Caching under the prospect lets viewCurrentSimulationResults
                                    // find this view model while the prospect is active, and
                                    // reactivate it unless the engine is in the Initialized or
                                    // EndSimulation state.
                                    this.ViewModel.ResultsViewModels[tuple.Item2] = view.ViewModel;
                                    controller.SetProgress(80.0);

                                    await Task.Delay(1000);
                                    controller.SetMessage("Passing data to Results Viewer...");
                                    controller.SetProgress(90.0);

                                    await Task.Delay(1000);
                                    // The progress dialog closes before the results window opens;
                                    // that window's title shows the prospect name and its stored
                                    // last simulation date.
                                    await controller.CloseAsync();

                                    this.ShowViewInNewWindow(
                                        view,
                                        $"Results [{tuple.Item2.Data.Metadata.Name}] - Last Run {tuple.Item2.Config.LastSimulationDate}",
                                        ResultsWindowShellView.DialogSettings);
                                }
                                else if (tuple.Item4?.Message.Contains("Unterminated string") == true)
                                {
                                    // An exception message containing "Unterminated string" is
                                    // treated as a truncated or corrupted results file and gets a
                                    // fixed explanation.
                                    MessageBox.Show(
                                        "Incomplete or corrupted results file. Load Prospect and re-run simulation to view results.",
                                        "Unable to Load Results File",
                                        MessageBoxButton.OK);
                                }
                                else
                                {
                                    // Any other failure shows the exception's own message; with no
                                    // exception in Item4, the null-conditional access passes null
                                    // as the text.
                                    MessageBox.Show(
                                        tuple.Item4?.Message,
                                        "Unable to Load Results File",
                                        MessageBoxButton.OK);
                                }
                            })
                        .Subscribe()
                        .DisposeWith(disposables);

                    // Any exception thrown by LoadProspect produces one generic message box; the
                    // exception's details are not shown.
                    this.WhenAnyObservable(x => x.ViewModel.LoadProspect.ThrownExceptions)
                        .Subscribe(
                            x =>
                            {
                                MessageBox.Show(
                                    "There was an error loading the selected file.\nAny files created before 1 October 2019 will not load");
                            })
                        .DisposeWith(disposables);

                    // The tab strip lists the app's prospect collection directly, one tab per open
                    // prospect.
                    this.FileTabList.ItemsSource = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects;

                    ZenmeTixApp.GetCurrent<Volumetrics.App>()
                        .Prospects.WhenCollectionChanged()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Select(
                            x =>
                            {
                                // Hidden rather than Collapsed keeps the tab strip's layout space.
                                // For example, closing the last prospect gives Count 0 and hides
                                // the strip.
                                return x.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                            })
                        .BindTo(
                            this,
                            x => x.FileTabList.Visibility)
                        .DisposeWith(disposables);

                    this.FileTabList.Events()
                        .SelectionChanged
                        .Select(
                            args =>
                            {
                                // Only the first newly selected item is used. When a selection is
                                // cleared, AddedItems is empty and null flows to ActivateProspect;
                                // an item that is not an IProspect also yields null.
                                if (args.AddedItems.Count > 0)
                                {
                                    return args.AddedItems[0] as IProspect;
                                }

                                return null;
                            })
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .InvokeCommand(
                            this,
                            x => x.ViewModel.ActivateProspect)
                        .DisposeWith(disposables);

                    // After each prospect load, its tab is selected, and the SelectionChanged
                    // pipeline above then activates it.
                    ZenmeTixApp.GetCurrent<Volumetrics.App>()
                        .Prospects.Load.PostLoadActions.Add(
                            p => { this.FileTabList.SelectedItem = p; });

                    this.WhenAnyObservable(x => x.ViewModel.GoHome)
                        .Do(
                            _ =>
                            {
                                // Going home clears the active prospect, then clears the tab
                                // selection so that no tab stays highlighted.
                                ZenmeTixApp.GetCurrent<Volumetrics.App>()
                                      .Prospects.Activate(null);
                                this.FileTabList.SelectedItem = null;
                            }
                        )
                        .Subscribe()
                        .DisposeWith(disposables);

                    // The workflow button panel is hidden while the home screen shows and is
                    // visible otherwise.
                    this.OneWayBind(
                            this.ViewModel,
                            vm => vm.ShouldShowHome,
                            view => view.ButtonPanel.Visibility,
                            x => x ? Visibility.Hidden : Visibility.Visible)
                        .DisposeWith(disposables);

                    // Home, Monte Carlo and Results buttons run the same commands whose
                    // observables are handled above, so a click takes the same path as any other
                    // invocation.
                    this.BindCommand(this.ViewModel, vm => vm.GoHome, view => view.HomeButton)
                        .DisposeWith(disposables);

                    this.BindCommand(this.ViewModel, vm => vm.OpenSimulationWindow, view => view.MonteCarloButton)
                        .DisposeWith(disposables);

                    this.BindCommand(this.ViewModel, vm => vm.OpenCurrentResults, view => view.ResultsButton)
                        .DisposeWith(disposables);

                    // Closing a prospect shows a four-choice alert on the highest-level dialog
                    // host; the handler returns the prospect together with the chosen answer to
                    // the view model.
                    this.ViewModel.ConfirmClosePortfolio.RegisterHandler(
                            async context =>
                            {
                                var result = await this.DisplayAlert(
                                    $"Closing {context.Input.Data.Metadata.Name}",
                                    $"Would you like to save {context.Input.Data.Metadata.Name}?",
                                    DialogHelpers.DialogIdentifierSearchStrategy.HighestLevel,
                                    "Save, then close",
                                    "Save as copy, then close",
                                    "Do not save, then close",
                                    "Cancel"
                                );

                                context.SetOutput((context.Input, result));
                            })
                        .DisposeWith(disposables);
                });
        }

        /// <summary>
        /// Typed wrapper over ViewModelProperty, so the value is stored in the dependency property
        /// system.
        /// </summary>
        public MainViewModel ViewModel
        {
            get => (MainViewModel)this.GetValue(ViewModelProperty);
            set => this.SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Untyped accessor needed by ReactiveUI's IViewFor. The setter casts, so assigning any
        /// object that is not a MainViewModel (null aside) throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => this.ViewModel;
            set => this.ViewModel = (MainViewModel)value;
        }

        private Task<ProgressDialogController> ProgressController { get; set; }

        /// <summary>
        /// Builds the workflow menu: section headers, screens created lazily through
        /// ContentFactory, and buttons that run ButtonAction. The zone-based screens share one
        /// zones stream, and the results button's enabled state comes from a mutator that is
        /// registered into the supplied disposables.
        /// </summary>
        private IEnumerable<WorkflowMenuItem> getWorkflowMenuItems(CompositeDisposable disposables)
        {
            // Maps each active-prospect change to that prospect's zones, or to an empty sequence
            // when no prospect or data is present, so zone hosts get an empty list rather than
            // null.
            var zones = ZenmeTixApp.GetCurrent<Volumetrics.App>()
                              .Prospects.ActiveChanged.Select(
                                  p => p?.Data?.Zones ?? Enumerable.Empty<IBook>())
                              .ObserveOn(RxApp.MainThreadScheduler);

            var activeProspect = ZenmeTixApp.GetCurrent<Volumetrics.App>()
                                       .Prospects.ActiveChanged.Select(p => p)
                                       .ObserveOn(
                                           RxApp.MainThreadScheduler);

            // Kept in a local so it can be placed in the list below; the constructor's
            // active-prospect handler finds it again by this exact title.
            var modelZoneDependence = new WorkflowMenuItem
            {
                Title = "Model Zone Dependence",
                Type = WorkflowMenuItemType.Screen,
                ContentFactory = () => new ZoneChanceDependenceView()
            };

            var pwell = new WorkflowMenuItem
            {
                Title = "Pwell - Drilling Downdip",
                Type = WorkflowMenuItemType.Screen,
                ContentFactory = () => new PwellMatrixView()
            };
            // The Current Simulation button opens results the same way as the OpenCurrentResults
            // command and ties the returned subscription to disposables.
            var results = new WorkflowMenuItem
            {
                Title = "Current Simulation",
                Type = WorkflowMenuItemType.Button,
                ButtonAction = new Action(
                    () => { this.viewCurrentSimulationResults().DisposeWith(disposables); })
            };

            // Enables the results button when a results view model is cached or the simulator is
            // done and has results. CombineLatest emits only after both sources have produced a
            // value, and the BehaviorSubject supplies its false value at once.
            results.RegisterMutator(
                       this.activeProspectHasResultsWindow.CombineLatest(
                               ZenmeTixApp.CurrentMonteCarlo.Simulator.IsDoneAndHasResults(
                                   RxApp.MainThreadScheduler),
                               (a, b) => a || b
                           ),
                       (isReady, wmi) =>
                       {
                           wmi.IsEnabled = isReady;
                       }
                   )
                   .DisposeWith(disposables);

            return new List<WorkflowMenuItem>
            {
                new WorkflowMenuItem
                {
                    // Section headers set no ContentFactory; they group the items that follow
                    // them.
                    Title = "PROSPECT WORKFLOW",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem { Title = "Setup", ContentFactory = () => new SetupView() },
                new WorkflowMenuItem
                {
                    Title = "Prospect Text Input",
                    ContentFactory = () => new ProspectTextInputs()
                },
                new WorkflowMenuItem
                {
                    Title = "Identify Products",
                    ContentFactory = () =>
                    {
                        // Each zone-based screen gets a BookCollectionViewHost over the shared
                        // zones stream. The host is given the view model type to use for each
                        // zone, and only Title, Namespace and the view model type differ between
                        // screens.
                        var host = new BookCollectionViewHost
                        {
                            Items = zones,
                            ItemViewModelType = typeof(IdentifyProductsViewModel),
                            Title = "Identify Products",
                            Namespace = "IdentifyProducts"
                        };

                        return host;
                    }
                },
                new WorkflowMenuItem
                {
                    Title = "ZONE WORKFLOW",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem
                {
                    Title = "Zone Text Input",
                    ContentFactory = () =>
                    {
                        // Same host pattern as the other zone screens, except that card width is
                        // capped at 475.
                        var host = new BookCollectionViewHost
                        {
                            CardMaxWidth = 475,
                            Items = zones,
                            ItemViewModelType = typeof(ZoneTextInputsViewModel),
                            Title = "Zone Input",
                            Namespace = "ZoneTextInput"
                        };

                        return host;
                    }
                },
                new WorkflowMenuItem
                {
                    Title = "Rock Volume",
                    ContentFactory = () =>
                    {
                        var host = new BookCollectionViewHost
                        {
                            Items = zones,
                            ItemViewModelType = typeof(RockVolumeShellViewModel),
                            Title = "Rock Volume",
                            Namespace = "RockVolume"
                        };

                        return host;
                    }
                },
                new WorkflowMenuItem
                {
                    Title = "Yield",
                    ContentFactory = () =>
                    {
                        var host = new BookCollectionViewHost
                        {
                            Items = zones,
                            ItemViewModelType = typeof(YieldViewModel),
                            Title = "Yield",
                            Namespace = "Yield"
                        };

                        return host;
                    }
                },
                new WorkflowMenuItem
                {
                    Title = "CHANCE",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem
                {
                    Title = "Zone Total Chance",
                    ContentFactory = () =>
                    {
                        var host = new BookCollectionViewHost
                        {
                            Items = zones,
                            ItemViewModelType = typeof(ZoneChanceViewModel),
                            Title = "Zone Chance",
                            Namespace = "ZoneChance"
                        };

                        return host;
                    }
                },
                modelZoneDependence,
                new WorkflowMenuItem
                {
                    Title = "OPTIONAL AGGREGATE ENTITIES",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem
                {
                    Title = "Stratigraphic Level Text Input",
                    ContentFactory = () => new CustomAggregateListView(ZoneGroupingType.StratigraphicLevel)
                },
                new WorkflowMenuItem
                {
                    Title = "Prospect Segment Text Input",
                    ContentFactory = () => new CustomAggregateListView(ZoneGroupingType.ProspectSegment)
                },
                new WorkflowMenuItem
                {
                    Title = "OPTIONAL BUSINESS DECISIONS",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem
                {
                    Title = "Commercial Thresholds",
                    ContentFactory = () => new ThresholdsView()
                },
                new WorkflowMenuItem
                {
                    Title = "Well Text Input",
                    ContentFactory = () => new CustomAggregateListView(ZoneGroupingType.Well)
                },
                pwell,
                new WorkflowMenuItem
                {
                    Title = "NOTES",
                    Type = WorkflowMenuItemType.SpecialScreen,
                    Content = new NotesView()
                },
                new WorkflowMenuItem
                {
                    Title = "RESULTS",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem
                {
                    Title = "Run MC Simulation",
                    Type = WorkflowMenuItemType.Button,
                    ButtonAction = new Action(
                        () =>
                            this.ShowViewInNewWindow(
                                new MonteCarloControlView(),
                                "Monte Carlo Simulator"))
                },
                results
            };
        }

        /// <summary>
        ///     View the current monte carlo simulation results
        /// </summary>
        private IDisposable viewCurrentSimulationResults()
        {
            // Everything below acts on the app's currently active prospect.
            var activeProspect = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active;

            // update to the current time until mc sim results get a current date object
            activeProspect.Config.LastSimulationDate = DateTime.UtcNow.ToLocalTime();

            // force a change notification on the name
            activeProspect.Data.Metadata.Name += " ";
            // Appending a space and then trimming changes Name twice, so observers see a change.
            // The name ends up trimmed, so leading or trailing whitespace in the original is
            // removed too.
            activeProspect.Data.Metadata.Name = activeProspect.Data.Metadata.Name.Trim();

            // A cached results view model is reused only while the engine is in a state other than
            // Initialized or EndSimulation. In those two states the cache entry is dropped, the
            // subject goes false, and the method goes on to build a new view from current storage.
            if (this.ViewModel.ResultsViewModels.TryGetValue(activeProspect, out ResultsViewModel currentCached))
            {
                var simulationEvent = ZenmeTixApp.CurrentMonteCarlo.Simulator.Engine.CurrentState.Event;

                if (simulationEvent == SimulationEvents.Initialized || simulationEvent == SimulationEvents.EndSimulation)
                {
                    this.ViewModel.ResultsViewModels.Remove(activeProspect);
                    this.activeProspectHasResultsWindow.OnNext(false);
                }
                else
                {
                    // Returns the subscription to the cached view model's Activate command; this
                    // is the one path here that returns something other than Disposable.Empty.
                    return currentCached.Activate.Execute(Unit.Default).Subscribe();
                }
            }

            // With no trials stored there is nothing to show, so no window opens. For example, a
            // TrialCount of 0 returns at once.
            if (ZenmeTixApp.CurrentMonteCarlo.Simulator.Storage.TrialCount < 1)
            {
                return Disposable.Empty;
            }

            // The view receives this copy, while the cache key below stays the live activeProspect
            // object that later lookups use.
            var prospectCopy = activeProspect.Copy();

            var view = new ResultsWindowShellView(
                ZenmeTixApp.CurrentMonteCarlo.Simulator.Storage,
                prospectCopy);

            this.ViewModel.ResultsViewModels[activeProspect] = view.ViewModel;
            this.activeProspectHasResultsWindow.OnNext(true);

            // replace storage with fresh storage and clear
            ZenmeTixApp.CurrentMonteCarlo.Simulator.Storage = ZenmeTixApp.GetCurrent<Volumetrics.App>().GetTrialDataStorage();
            // After the swap, the simulator holds new storage from the app and ClearAndReset runs,
            // while the view keeps the storage object it was handed above.
            ZenmeTixApp.CurrentMonteCarlo.Simulator.ClearAndReset();

            // The window title is an observable over the copy's Name changes, so renaming the copy
            // updates the title, which also shows its app version and last simulation date.
            this.ShowViewInNewWindow(
                view,
                prospectCopy.Data.Metadata.Changed(x => x.Name)
                            .Select(
                                name =>
                                    $"ZenmeTix CyleDex {prospectCopy.Data.Metadata.AppVersion} - Results - {name} - Last Run: {prospectCopy.Config.LastSimulationDate}"),
                ResultsWindowShellView.DialogSettings);

            return Disposable.Empty;
        }

        /// <summary>
        /// Runs the LoadDump command once and returns its subscription; the results flow into the
        /// LoadDump handler set up in the constructor.
        /// </summary>
        private IDisposable loadTrialDataAndOpen()
        {
            return this.ViewModel.LoadDump.Execute(Unit.Default).Subscribe();
        }

        /// <summary>
        /// Handler for the ConfirmLoadDump interaction; every branch calls SetOutput once, with
        /// either the chosen path or null.
        /// </summary>
        private void getFilePath(IInteractionContext<Unit, string> context)
        {
            var dialog = new OpenFileDialog();

            // Zip is the default extension; the second filter accepts trial-data files.
            dialog.Filter = "ZenmeTix CyleDex Trial Data Zip|*.zip|ZenmeTix CyleDex trial data files|*.cyledex-trial-data";
            dialog.DefaultExt = ".zip";

            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.FileName))
            {
                string file = dialog.FileName;

                Modernizer.ModernizerApp app = new Modernizer.ModernizerApp();
                // The file's status is read before the path is accepted: an Outdated file is
                // rejected with a message and a null output, and any other status passes the path
                // back.
                Modernizer.Models.FileData data = Modernizer.Files.GetFileData(file);

                if (data.Status == Modernizer.Models.UpdateStatus.Outdated)
                {
                    MessageBox.Show("This results file was created under a previous version of CyleDex. You must open Results Files in the CyleDex version they were created in.",
                                    "Unable", MessageBoxButton.OK);
                    context.SetOutput(null);
                    return;
                }
                else
                {
                    context.SetOutput(dialog.FileName);
                    return;
                }  
            }
            else
            {
                // Cancelling the dialog, or a blank file name, also yields null.
                context.SetOutput(null);
            }
        }

        /// <summary>
        /// As an async void event handler, this returns to WPF at its first await, so e.Cancel has
        /// to be decided before the dialog is awaited.
        /// </summary>
        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The count picks the prompt wording: 1 gives "There is 1 Prospect open." and 3 gives
            // "There are 3 Prospects open."; with 0 the app shuts down without any prompt.
            int prospectCount = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Count();
            string prospectWarning = "";
            if (prospectCount == 1)
            {
                prospectWarning = "There is 1 Prospect open.";
            }
            else
            {
                prospectWarning = $"There are {prospectCount} Prospects open.";
            }
            if (prospectCount != 0)
            {
                // On the first close request _shutdown is false, so the close is cancelled and the
                // prompt follows; once _shutdown is true, the close proceeds and the handler
                // returns.
                e.Cancel = !_shutdown;

                if (_shutdown)
                {
                    return;
                }

                // Affirmative closes without saving, negative returns to the window, and the first
                // auxiliary button saves and then closes.
                var dialogSettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Close CyleDex without Saving",
                    NegativeButtonText = "Return to CyleDex",
                    FirstAuxiliaryButtonText = "Save & Close CyleDex",
                    AnimateShow = true,
                    AnimateHide = false
                };

                var result = await DialogManager.ShowMessageAsync(
                    this,
                    prospectWarning,
                    "Are you sure that you want to close CyleDex? All unsaved changes will be lost.",
                    MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary,
                    dialogSettings);

                // Only "Close CyleDex without Saving" sets _shutdown. "Return to CyleDex" sets
                // neither flag, and because the close was already cancelled above, the window
                // simply stays open.
                this._shutdown = result == MessageDialogResult.Affirmative;
                bool saveAndclose = result == MessageDialogResult.FirstAuxiliary;

                if (_shutdown)
                {
                    // Application shutdown closes the app's windows; if Closing reaches this
                    // handler again, _shutdown is already true, so it passes straight through.
                    Application.Current.Shutdown();
                }
                if (saveAndclose)
                {
                    // Each open prospect is saved. One with no path goes through the view model's
                    // SaveAsProspect; the others are written to their existing path with the app
                    // serializer. After that the app shuts down.
                    foreach (var p in ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects)
                    {
                        if (p.Path == null)
                            ViewModel.SaveAsProspect(p);
                        else
                            p.TrySaveToDisk(p.Path, ZenmeTixApp.Current.Serializer);
                    }
                    ZenmeTixApp.Shutdown();
                }
            }
            else
            {
                // With no prospects open there is nothing to save, so the app shuts down without
                // asking.
                ZenmeTixApp.Shutdown();
            }
        }
    }
}
