/*
 * Hosts the results window for one prospect's Monte Carlo trials. The constructor builds a
 * ResultsViewModel from the trial storage and prospect. Each activation fills the workflow menu
 * with result pages, and each page is created lazily by a ContentFactory from that shared view
 * model. Which sections appear, and which are enabled, depends on the running app's active
 * prospect: pwell pages are added only when some well has an active pwell, and the
 * zone-combination pages follow its active zones. Saving trial data goes through the view model's
 * ConfirmDump interaction, which this view answers with a save-file dialog, while Zoom is one
 * view-model value bound to a text box, a slider and a scale transform.
 */
using ZenmeTix.MonteCarlo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using Controls = System.Windows.Controls;
using Media = System.Windows.Media;
using WPF = System.Windows;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable;
using ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationTable;
using ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree;
using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell;
using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Probit;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    using ResultsContext = IInteractionContext<(ITrialDataStorage trials, IProspect prospect), string>;
    using ProspectPortfolio = IPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>;

    public partial class ResultsWindowShellView : ResultsWindowShellViewBase
    {
        #region - View Parameters -
        /// <summary>
        /// Window settings for showing this view as a dialog: it starts at 1500 by 800, resizes
        /// with a grip, does not size to content, and asks for the window to be hidden on close;
        /// the Activate handler below makes a hidden window visible again.
        /// </summary>
        public static WindowedDialogSettings DialogSettings = new WindowedDialogSettings {
            ResizeMode       = ResizeMode.CanResizeWithGrip,
            SizeToContent    = SizeToContent.Manual,
            InitialHeight    = 800,
            InitialWidth     = 1500,
            CloseBehavior    = WindowedDialogCloseBehavior.Hide,
            ShowCloseButton  = true
        };
        #endregion /View Parameters

        #region - Constructor -
        /// <summary>
        /// Passes null trial storage and a null prospect straight to the main constructor, and so
        /// on to ResultsViewModel.
        /// </summary>
        public ResultsWindowShellView() : this(null, null) {}
        public ResultsWindowShellView(ITrialDataStorage storage, IProspect prospect)
        {
            //*********** INITIALIZING COMPONENTS ***********************
            InitializeComponent();
            //***********************************************************


            //*********** BINDINGS **************************************
            ViewModel = new ResultsViewModel(storage, prospect);


            // Builds the menu from the app's active prospect at the moment it is called, so both
            // flags are recomputed each time the view activates.
            IEnumerable<WorkflowMenuItem> getWorkflowMenuItems(CompositeDisposable disposables)
            {
                // True when at least one well has an active pwell. Both flags cast the app's
                // active prospect to ProspectPortfolio, which throws if it is of another type.
                bool hasPwells           = ((ProspectPortfolio)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active).Data.Wells.Any(x => x.Pwells.Any(y => y.IsActive));
                // True when any active zone's products satisfy Products.IsCO2Only; its negation
                // sets IsEnabled on both decision trees and on the whole multiple-zones section.
                bool hasMultipleZones    = ((ProspectPortfolio)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active).Data.Zones.Where(x => x.IsActive).Where(x => Products.IsCO2Only(x.ProductIdentification.Products)).Any();

                // No page is built here: each ContentFactory creates its view only when called,
                // and every view receives the same ViewModel instance.
                var items = new List<WorkflowMenuItem> {
                    // Prob Results Section
                    new WorkflowMenuItem { Title = "PROBABILISTIC RESULTS",                Type = WorkflowMenuItemType.SectionHeader },
                    new WorkflowMenuItem { Title = "Input/Output Table",                   ContentFactory = () => new InputOutputChooserView(ViewModel) },
                    new WorkflowMenuItem { Title = "Charts",                               ContentFactory = () => new ChartBoardView(ViewModel) },
                    new WorkflowMenuItem { Title = "Geologic Decision Tree",               ContentFactory = () => new GeologicDecisionTreeHostView(ViewModel),   IsEnabled = !hasMultipleZones },
                    new WorkflowMenuItem { Title = "Commercial Decision Tree",             ContentFactory = () => new CommercialDecisionTreeHostView(ViewModel), IsEnabled = !hasMultipleZones },
                    new WorkflowMenuItem { Title = "Trial Data Table",                     ContentFactory = () => new TrialDataTableChooserView(ViewModel) },
                    new WorkflowMenuItem { Title = "Tornado Charts",                       ContentFactory = () => new TornadoChartsView(ViewModel) },

                    // Multiple Zones
                    new WorkflowMenuItem { Title = "MULTIPLE ZONES DETAIL",                Type = WorkflowMenuItemType.SectionHeader, IsEnabled = !hasMultipleZones },

                    new WorkflowMenuItem { Title = "Zone Combinations Charts",
                                           ContentFactory = () => new ZoneCombinationChartsChooserView(ViewModel),
                                           IsEnabled      = !hasMultipleZones },

                    new WorkflowMenuItem { Title = "Zone Combinations Table",
                                           ContentFactory = () => new ZoneCombinationTableChooser(ViewModel),
                                           IsEnabled      = !hasMultipleZones },

                    new WorkflowMenuItem { Title         = "Filtered Zone Combinations",
                                           ContentFactory = () => new ZC_FilteredTableChooserView(ViewModel),
                                           IsEnabled      = !hasMultipleZones },

                    // Filtered
                    new WorkflowMenuItem { Title = "FILTERED RESULTS",                     Type = WorkflowMenuItemType.SectionHeader },
                    new WorkflowMenuItem { Title = "Filtered Trial Data Table",            ContentFactory = () => new FilteredTrialTableChooser(ViewModel) },
                    new WorkflowMenuItem { Title = "Filtered Charts",                      ContentFactory = () => new FilteredChartBoardView(ViewModel) }
                };

                // Add Pwells if there are available ones
                items.Add(hasPwells ? new WorkflowMenuItem {  Title = "PWELL RESULTS", Type = WorkflowMenuItemType.SectionHeader } : null);
                // With no active pwell, each of these three Add calls appends null instead of an
                // item, so the list always ends with three entries after the filtered charts,
                // either items or nulls.
                items.Add(hasPwells ? new WorkflowMenuItem {
                                          Title = "Pwell Input/Output Table", ContentFactory = () => new PwellResultsShellView(ViewModel)
                                      } : null);
                items.Add(hasPwells ? new WorkflowMenuItem {
                                          Title = "Pwell Probit Chart", ContentFactory = () => new PwellProbitView(ViewModel)
                                      } : null);

                return items;
            }

            // Handler for the ConfirmDump interaction: it asks where to save the trial data and
            // outputs the chosen path, or null when the dialog is cancelled or the name is blank,
            // so the caller can tell a save from a cancel.
            void getFilePath(ResultsContext context)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter     = "ZenmeTix CyleDex trial data files|*.cyledex-trial-data";
                dialog.DefaultExt = ".cyledex-trial-data";
                // A prospect named "North" with 5000 trials suggests "North (5000 trials)", and
                // DefaultExt adds ".cyledex-trial-data". The cast throws if the prospect is not a
                // ProspectPortfolio.
                dialog.FileName   = $"{((ProspectPortfolio)context.Input.prospect).Data.Metadata.Name} ({context.Input.trials.TrialCount} trials)"; // Set the default filename
                // ShowDialog returns a nullable bool; the is-true pattern treats both false and
                // null as a cancel.
                if (dialog.ShowDialog() is true && !String.IsNullOrWhiteSpace(dialog.FileName))
                    context.SetOutput(dialog.FileName);
                else
                    context.SetOutput(null);
            }

            // Everything registered here is disposed when the view deactivates and registered
            // again on the next activation.
            this.WhenActivated(disposables => {
                // Bind the calculation result to the data context of the view.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Replaces the menu on every activation, so a change in the active prospect's
                // pwells or zones shows up the next time the window activates.
                WorkflowMenu.MenuItems = getWorkflowMenuItems(disposables);

                this.WhenAnyObservable(x => x.ViewModel.Activate)
                    .Do(_ => {
                        // Each Activate signal raises the host window and makes it visible; this
                        // needs the view to sit inside a Window, since GetWindow returns null
                        // otherwise.
                        Window w = Window.GetWindow(this);
                        w.Activate();
                        w.Visibility = Visibility.Visible;
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.DumpMonteCarlo, view => view.SaveTrialDataButton)
                    .DisposeWith(disposables);

                // Registers getFilePath on each non-null ConfirmDump interaction the view model
                // exposes; every such registration lasts until deactivation, even if ConfirmDump
                // is later replaced.
                this.WhenAnyValue(x => x.ViewModel.ConfirmDump).WhereNotNull()
                    .Subscribe(interaction => interaction.RegisterHandler(getFilePath)
                                                         .DisposeWith(disposables))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.ExportEntityData, view => view.ExportEntityDataButton)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.SaveAppraData, view => view.SaveAppraDataButton)
                    .DisposeWith(disposables);

                // Zoom is a fraction shown as a percentage, and PercentageConverter converts both
                // ways between it and the text box.
                this.Bind(ViewModel, vm => vm.Zoom, view => view.zoomPercentage.Text, PercentageConverter.Instance, PercentageConverter.Instance)
                    .DisposeWith(disposables);
                // The slider works in percent, so Zoom 1.25 shows as 125, and dragging the slider
                // to 80 sets Zoom to 0.8.
                this.Bind(ViewModel, vm => vm.Zoom, view => view.zoomSlider.Value, x => x * 100, x => x / 100);
                // Both scale axes take Zoom unchanged, so 1.25 draws the content at 125% size in
                // each direction.
                this.OneWayBind(ViewModel, vm => vm.Zoom, view => view.zoomTransform.ScaleX);
                this.OneWayBind(ViewModel, vm => vm.Zoom, view => view.zoomTransform.ScaleY);
            });
        }
        #endregion /Constructor

        /// <summary>
        /// Returns every zone of the app's active prospect, active or not, using the same cast to
        /// ProspectPortfolio as the menu flags.
        /// </summary>
        internal static IEnumerable<IBook> GetActiveProspectZones()
        {
            return ((ProspectPortfolio)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active).Data.Zones;
        }
    }
}
