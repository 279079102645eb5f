/*
 * Runs the mini-sim screen for a MiniSimViewModel, wiring it through reactive subscriptions made
 * on activation. Series view models are split into a flat list for ungrouped series and a tree for
 * series that share a GroupName, and label widths are pushed into each series' options. Running
 * the Invalidate command resets the view's formatting toggles, and the running flag swaps the
 * loading overlay with the column headers. Settings controls feed the axis format, axis scale and
 * a validated trial count back into the view model, and tab selection marks which chart view model
 * is active. The expand and collapse buttons walk the tree's generated containers.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Utility;
using DynamicData;
using ZenmeTix.Wpf.Charting;

namespace ZenmeTix.Wpf.Controls
{
    public partial class MiniSimView : UserControl, IViewFor<MiniSimViewModel>
    {
        public static readonly DependencyProperty RerunButtonTextProperty = DependencyProperty.Register(nameof(RerunButtonText),
            typeof(string), typeof(MiniSimView), new PropertyMetadata("Synchronize Mini-Sim"));

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(MiniSimViewModel), typeof(MiniSimView), new PropertyMetadata(null));
        public MiniSimView()
        {
            InitializeComponent();
            // Each subscription passed to d is disposed when the view deactivates, so none of them
            // outlive the view.
            this.WhenActivated(d =>
            {
                // Setting DataContext to the view model lets the XAML's plain bindings resolve
                // against it.
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, x => x.DataContext));
                
                // Series whose Options is null or whose GroupName is blank go to the flat list.
                // The Do step copies LabelWidth into each non-null Options before the list is
                // bound.
                d(this.WhenAnyValue(x => x.ViewModel.SeriesViewModels)
                    .WhereNotNull()
                    .Select(x => x.Where(y => string.IsNullOrWhiteSpace(y.Options?.GroupName)))
                    .Do(x => x.ForEach(y => { if (y.Options != null) y.Options.LabelWidth = ViewModel.LabelWidth; }))
                    .BindTo(this, x => x.MiniSimSeries.ItemsSource));

                d(this.WhenAnyValue(x => x.ViewModel.SeriesViewModels)
                    .WhereNotNull()
                    .Select(vmCollection =>
                    {
                        // The filter lets through only series with a non-blank GroupName, so
                        // Options is non-null when GroupBy reads it. Each group becomes one tree
                        // node.
                        return vmCollection.Where(x => !string.IsNullOrWhiteSpace(x.Options?.GroupName)).GroupBy(x => x.Options.GroupName).Select(x => new MiniSimTreeViewHeirarchyItem(x.Key, x));
                    }).Do(vmCollection =>
                    {
                        vmCollection.ForEach(x =>
                        {

                            // Grouped series get 40 less than LabelWidth: with LabelWidth 200,
                            // tree labels get 160, flat labels get 200, and the header spacer is
                            // set to 240.
                            x.ViewModels.ForEach(y => y.Options.LabelWidth = ViewModel.LabelWidth - 40);
                        });
                    }).BindTo(this, x => x.MiniSimSeriesTree.ItemsSource));

                //OneLineHeader/row width sync
                d(this.WhenAnyValue(x => x.ViewModel.LabelWidth)
                    .Subscribe(_ => HeaderSpacer.Width = ViewModel.LabelWidth + 40));

                d(this.BindCommand(ViewModel, vm => vm.Invalidate, v => v.RefreshButton));
                // WhenAnyValue emits the command as soon as a view model supplies it, and again
                // whenever it is replaced. Each emission executes Invalidate, so the mini-sim runs
                // without a button click.
                d(this.WhenAnyValue(x => x.ViewModel.Invalidate).ToUnit().InvokeCommand(this, x => x.ViewModel.Invalidate));
                

                //Loading Overlay Visibility
                d(this.OneWayBind(ViewModel, vm => vm.MiniSimIsRunning,
                    v => v.LoadingOverlay.Visibility, x => x ? Visibility.Visible : Visibility.Hidden));
                
                //One Line Header Visibility
                d(this.OneWayBind(ViewModel, vm => vm.MiniSimIsRunning,
                    v => v.OneLineHeaders.Visibility, x => x ? Visibility.Hidden : Visibility.Visible));



                d(this.WhenAnyValue(x => x.ViewModel.Title).Subscribe(_ =>
                {
                    // Until chart view models exist, a title change is ignored. Once they exist,
                    // the title goes to both the chart title and the x-axis title.
                    if (ViewModel.ChartVMs is null) return;
                    foreach (MiniSimChartViewModel i in ViewModel.ChartVMs)
                    {
                        i.ChartVM.Title = ViewModel.Title;
                        i.ChartVM.XAxisTitle = ViewModel.Title;
                    }
                }));

                // Only an explicit true shows the panel. False or an indeterminate null collapses
                // it.
                d(this.WhenAnyValue(x => x.SettingsButton.IsChecked).Select(x => (x == true) ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.SettingsPanel.Visibility));


                d(this.WhenAnyValue(x => x.FormatXAxisAsDecimals.IsChecked)
                    .Do(_ =>
                    {

                        // The checkbox emits on subscription, possibly before a view model is
                        // attached.
                        if (ViewModel == null) return;

                        // When checked, values are shown as percentages with one decimal, so
                        // 0.1234 displays as about 12.3% (the exact spacing and symbol follow the
                        // culture). When unchecked, the view model rebuilds its own formatter.
                        if (FormatXAxisAsDecimals.IsChecked == true)
                        {
                            ViewModel.FormatXAxisAsPercent = true;
                            ViewModel.ValueFormatter = f => f.ToString("P1");
                        }
                        else
                        {
                            ViewModel.FormatXAxisAsPercent = false;
                            ViewModel.SetXAxisValueFormater();
                        }
                    }).Subscribe());
                //Toggling radio buttons for logrithmic/linear axis
                RadioButtonHelper<bool> radioButtonHelper = new RadioButtonHelper<bool>(null);
                // The logarithmic button stands for true and the linear button for false.
                radioButtonHelper.Register(LogrithmicOption, true);
                radioButtonHelper.Register(LinearOption, false);

                // Bind receives the view model's XAxisIsLogarithmic stream and a callback that
                // writes the selected button's value back to the view model.
                d(radioButtonHelper.Bind(this.WhenAnyValue(x => x.ViewModel.XAxisIsLogarithmic), x =>
                {
                    ViewModel.XAxisIsLogarithmic = x;
                }));



                // Runs after each Invalidate execution. Unchecking the percent box sends the
                // formatter back through the unchecked path above. Every probit chart returns to a
                // logarithmic axis, and the tree buttons return to offering "expand".
                d(this.WhenAnyObservable(x => x.ViewModel.Invalidate).Subscribe(_ =>
                {
                    FormatXAxisAsDecimals.IsChecked = false;
                    foreach (MiniSimChartViewModel i in ViewModel.ChartVMs.Where(x => x.ChartType == MiniSimChartType.Probit))
                    {
                        (i.ChartVM as ProbitChartViewModel).XAxisIsLogarithmic = true;
                    }
                    ExpandAllZones.Visibility = Visibility.Visible;
                    CollapseAllZones.Visibility = Visibility.Hidden;

                }));

                // The trial count text converts both ways through NumericConverter, and only
                // values from 1 to 50000 inclusive pass. For example, 0 or 60000 fail, and limits
                // are formatted with "N0".
                d(RxUiHelpers.BindTextInput(this, ViewModel, vm => vm.Trials, v => v.TrialCount.Text, null, null,
                    NumericConverter.Instance, NumericConverter.Instance, new Validator<int>(x =>
                        ValidationHelper.IsLessThanOrEqualTo(ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 1, null, "N0"), 50000, null, "N0").Validate())));
                // Applies to every series view model, both those in the flat list and those in the
                // tree.
                d(SelectNoneButton.Events().Click.Subscribe((isSelected =>
                {
                    foreach (MiniSimSeriesViewModel i in ViewModel.SeriesViewModels)
                    {
                        i.IsEnabled = false;
                    }
                })));

                d(SelectAllButton.Events().Click.Subscribe((isSelected =>
                {
                    foreach (MiniSimSeriesViewModel i in ViewModel.SeriesViewModels)
                    {
                        i.IsEnabled = true;
                    }
                })));

                //For interface selection
                d(this.WhenAnyValue(x => x.ViewModel.ChartVMs).WhereNotNull().Subscribe(_ => ChartTabs.SelectedIndex = 0));
                // Compares by reference, so exactly the chart view model shown in the selected tab
                // becomes active. When ChartVMs changes, the first tab is selected, which re-runs
                // this loop.
                d(this.WhenAnyValue(x => x.ChartTabs.SelectedItem).WhereNotNull().Subscribe(_ => {

                    foreach(MiniSimChartViewModel i in ViewModel.ChartVMs)
                    {
                        if((object)i == ChartTabs.SelectedItem)
                        {
                            i.IsActive = true;
                        }
                        else
                        {
                            i.IsActive = false;
                        }
                    }
                }));

            });
        }

        /// <summary>
        /// Items without a generated container are skipped. Children are visited before their
        /// parent's IsExpanded is set, so only containers that already exist are changed.
        /// </summary>
        void expandAll(ItemsControl items, bool expand)
        {
            foreach (object obj in items.Items)
            {
                ItemsControl childControl = items.ItemContainerGenerator.ContainerFromItem(obj) as ItemsControl;
                if (childControl != null)
                    expandAll(childControl, expand);
                TreeViewItem item = childControl as TreeViewItem;
                if (item != null)
                    item.IsExpanded = expand;
            }
        }

        /// <summary>
        /// Swapping the two buttons' visibility leaves only the opposite action on offer.
        /// </summary>
        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            ExpandAllZones.Visibility = Visibility.Hidden;
            CollapseAllZones.Visibility = Visibility.Visible;
            expandAll(MiniSimSeriesTree, true);
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            ExpandAllZones.Visibility = Visibility.Visible;
            CollapseAllZones.Visibility = Visibility.Hidden;
            expandAll(MiniSimSeriesTree, false);
        }

        public string RerunButtonText
        {
            get => (string)GetValue(RerunButtonTextProperty);
            set => SetValue(RerunButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the ViewModel of this MiniSimView.
        /// </summary>
        public MiniSimViewModel ViewModel
        {
            get => (MiniSimViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Assigning anything other than a MiniSimViewModel or null through the interface throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (MiniSimViewModel)value;
        }


    }

    /// <summary>
    /// A tree node holding one GroupName and the series view models that share it. The tree's item
    /// templates bind to it.
    /// </summary>
    public class MiniSimTreeViewHeirarchyItem
    {
        public MiniSimTreeViewHeirarchyItem(string groupName, IEnumerable<MiniSimSeriesViewModel> viewModels)
        {
            GroupName = groupName;
            ViewModels  = viewModels;
        }

        public string GroupName { get; }
        public IEnumerable<MiniSimSeriesViewModel> ViewModels { get; }
    }
}
