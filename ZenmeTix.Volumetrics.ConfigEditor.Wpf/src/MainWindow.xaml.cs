/*
 * Main editor window, bound to a MainViewModel that it resolves from the Splat locator. On each
 * activation it points DataContext at the view model, wires the Save command to SaveButton, and
 * hands the view model the list of workflow menu items. Once the work view's menu has items, it
 * selects the first one that is not a section header. Closing is always cancelled at first. A
 * dialog then decides whether to shut down, save and shut down, or stay open.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.ConversionFactors;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Options;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Text;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Units;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using WorkflowMenuItemType = ZenmeTix.Volumetrics.Wpf.Views.WorkflowMenuItemType;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IViewFor<MainViewModel>
    {
        public static string DialogOverlay = "MainWindowDialogOverlay";

        public MainWindow()
        {
            InitializeComponent();

            // The view model is assigned before activation, so the code inside WhenActivated can
            // use ViewModel directly.
            ViewModel = Locator.Current.GetService<MainViewModel>();
            this.WhenActivated(disposables =>
            {
                // DataContext follows every change of ViewModel, so XAML bindings always see the
                // current view model.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // BindCommand ties both the execution and the enabled state of Save to SaveButton,
                // and the binding is released on deactivation.
                this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveButton)
                    .DisposeWith(disposables);

                // Each activation builds a new list of menu items.
                ViewModel.MenuItems = getWorkflowMenuItems(disposables);

                // With the current list, the first entry that is not a SectionHeader is "Home", so
                // the window opens on the home view rather than on a header.
                this.WhenAnyValue(x => x.WorkView.WorkflowMenu.MenuItems)
                    .WhereNotNull()
                    .Subscribe(_ => {
                        WorkView.WorkflowMenu.SelectedItem = WorkView.WorkflowMenu.MenuItems.Where(x => x.Type != WorkflowMenuItemType.SectionHeader).FirstOrDefault();
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// ViewModel is backed by ViewModelProperty, so it can be a binding target like any
        /// dependency property.
        /// </summary>
        public MainViewModel ViewModel
        {
            get { return (MainViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Setting this through IViewFor with anything other than a MainViewModel throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (MainViewModel)value; }
        }

        // Using a DependencyProperty as the backing store for ViewModel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(MainViewModel), typeof(MainWindow), new PropertyMetadata(null));

        /// <summary>
        /// Entries appear in list order. SectionHeader entries carry no ContentFactory and head the
        /// entries that follow them. Each ContentFactory builds its view only when it is called.
        /// </summary>
        IEnumerable<WorkflowMenuItem> getWorkflowMenuItems(CompositeDisposable disposables)
        {
            var menuItems = new List<WorkflowMenuItem>()
            {
                new WorkflowMenuItem()
                {
                    // Home comes first and is not under any section header.
                    Title = "Home",
                    ContentFactory = () => new HomeView()
                },
              
                new WorkflowMenuItem()
                {
                    Title = "DISTRIBUTION &" + Environment.NewLine + "SIMULATION" + Environment.NewLine + "SETTINGS",
                    Type = WorkflowMenuItemType.SectionHeader
                },

                new WorkflowMenuItem()
                {
                    Title = "General",
                    ContentFactory = () => new DistributionSettings()
                },

                new WorkflowMenuItem()
                {
                    Title = "Allowed Distributions",
                    ContentFactory = () => new DistributionChooser()
                },
                new WorkflowMenuItem()
                {
                    Title = "Correlations",
                    ContentFactory = () => new CorrelationSettings()
                },

                new WorkflowMenuItem()
                {
                    Title = "Allowed Prospect Units",
                    ContentFactory = () => new AllowedUnitsView()
                },
                new WorkflowMenuItem()
                {
                    Title = "Gas-Oil Conversion Factor",
                    ContentFactory = () => new ConversionFactorsView()
                },
             
                new WorkflowMenuItem()
                {
                    Title = "SPECIALTY OPTIONS",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem()
                {
                    Title = "Specialty Options",
                    ContentFactory = () => new GeneralOptionsView()
                },

                new WorkflowMenuItem()
                {
                    Title = "TEXT SETTINGS",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                new WorkflowMenuItem()
                {
                    Title = "Drop Down Lists",
                    ContentFactory = () => new TextLibraryEditor()
                },

                new WorkflowMenuItem()
                {
                    Title = "CHANCE SETTINGS",
                    Type = WorkflowMenuItemType.SectionHeader
                },
                
                new WorkflowMenuItem()
                {
                    Title = "Zone Total Chance",
                    ContentFactory = () => new AggregateChanceView()
                },
            };

            return menuItems;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
                            
        }

        /// <summary>
        /// Closing is cancelled right away because the event reads e.Cancel when the handler
        /// reaches its first await; setting it after the dialog would be too late. The window is
        /// then closed only through Application.Current.Shutdown.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            
            // The buttons map to results as follows: Affirmative closes without saving, Negative
            // returns to the editor, and FirstAuxiliary saves and closes.
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Close without Saving",
                NegativeButtonText = "Return to the Configuration Editor",
                FirstAuxiliaryButtonText = "Save the Configuration & Close",
                AnimateShow = true,
                AnimateHide = false
            };

            var result = await this.ShowMessageAsync("Exiting...", "Are you sure that you want to close the editor? All unsaved changes will be lost.", MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
            // A Negative result matches neither branch, so the window stays open.
            if (result == MessageDialogResult.Affirmative)
            {
                Application.Current.Shutdown();
            }
            if (result == MessageDialogResult.FirstAuxiliary)
            {
                // Save is awaited so that it finishes before the application shuts down.
                await ViewModel.Save.Execute();
                Application.Current.Shutdown();
            }
        }
    }
}
