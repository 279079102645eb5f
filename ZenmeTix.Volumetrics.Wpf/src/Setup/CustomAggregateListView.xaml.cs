/*
 * Code-behind for a list of custom zone aggregates: stratigraphic levels, prospect segments or
 * wells, chosen by the grouping type passed to the constructor. On each activation it creates a
 * new view model and sets the card title, namespace and add button to match the grouping type. It
 * then binds the prospect data, the item list and the text inputs. Item property changes and count
 * changes from the view model's change-tracked list refresh the two summary labels. The select-all
 * checkbox and the expand/collapse buttons push their state down into every item, and adding an
 * aggregate goes through the view model, which rebuilds the list.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public partial class CustomAggregateListView : CustomAggregateListViewBase
    {
        public CustomAggregateListView(ZoneGroupingType groupingType)
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // This runs inside WhenActivated, so each activation gets a new view model that
                // builds its list from the active prospect, and every binding below uses that
                // instance.
                ViewModel = new CustomAggregateListViewModel(groupingType);

                #region Set up card information
                // Grouping types other than these three keep the card text and button values set
                // in markup.
                if(groupingType == ZoneGroupingType.StratigraphicLevel)
                {
                    IdentifyCustomAggregateCard.Title = "Identify Stratigraphic Levels";
                    IdentifyCustomAggregateCard.Namespace = "IdentifyStratLevels";
                    NewLevelButton.Content = "Add New Stratigraphic Level";
                    NewLevelButton.Width = 230;
                }
                
                if(groupingType == ZoneGroupingType.ProspectSegment)
                {
                    IdentifyCustomAggregateCard.Title = "Identify Prospect Segments";
                    IdentifyCustomAggregateCard.Namespace = "IdentifyProspectSegments";
                    NewLevelButton.Content = "Add New Prospect Segment ";
                    NewLevelButton.Width = 230;
                }
                
                if(groupingType == ZoneGroupingType.Well)
                {
                    IdentifyCustomAggregateCard.Title = "Identify Wells";
                    IdentifyCustomAggregateCard.Namespace = "IdentifyWells";
                    NewLevelButton.Content = "Add New Well";
                    NewLevelButton.Width = 150;
                }
                #endregion

                // DataContext follows ViewModel, so plain markup bindings see the same instance as
                // the ReactiveUI bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Prospect.Data, v => v.IdentifyCustomAggregateCard.NotesHaver)
                    .DisposeWith(disposables);

                //Bind the list
                this.OneWayBind(ViewModel, vm => vm.LevelLineViewModels, v => v.LevelLines.ItemsSource)
                    .DisposeWith(disposables);

                //set all levels to the select all state
                this.WhenAnyValue(x => x.SelectAll.IsChecked)
                    .Skip(1)
                    .Subscribe(isSelected =>
                    {
                        // Skip(1) above drops the checkbox's initial value, so only later changes
                        // reach this loop, and a null (indeterminate) state counts as selected.
                        // Both the item and its model are set, so the flag is stored on the
                        // underlying data as well as on the item.
                        foreach(var levelline in ViewModel.LevelLineViewModels)
                        {
                            levelline.IsActive = isSelected ?? true;
                            levelline.Model.IsActive = isSelected ?? true;

                            if(groupingType == ZoneGroupingType.Well)
                            {
                                ((WellModel)levelline.Model).Pwells.ForEach(pw => pw.IsActive = false);
                            }
                        }
                    })
                    .DisposeWith(disposables);

                //Turn this on for text input custom aggregates
                TextInputCardsViewHost.ViewModel = ViewModel.TextInputsVM;

                #region Update the Zones Label
                // Any item whose TotalZones changes causes the used-zones label to be recomputed
                // from the whole list.
                ViewModel.LevelLineViewModels.ItemChanged
                    .Where(x => x.PropertyName == "TotalZones")
                    .Select(x => x.Sender)
                    .Subscribe(x => SetUseZonesLabel())
                    .DisposeWith(disposables);
                #endregion

                #region Update the Active Aggregate Labels
                // A change of IsActive on any group, in either direction, refreshes this count.
                ViewModel.LevelLineViewModels.ItemChanged
                    .Where(x => x.PropertyName == "IsActive")
                    .Select(x => x.Sender)
                    .Subscribe(x => SetActiveAggregatesLabel())
                    .DisposeWith(disposables);

                // A rebuild clears the list and then adds items one at a time, and each step
                // changes the count, so both labels are refreshed each time and end up matching
                // the rebuilt list.
                ViewModel.LevelLineViewModels.CountChanged
                    .Subscribe(x =>
                    {
                        SetUseZonesLabel();
                        SetActiveAggregatesLabel();
                    })
                    .DisposeWith(disposables);
                #endregion

            });

        }

        /// <summary>
        /// Sums the zones claimed across all groups and compares that with every zone in the
        /// prospect, active or not. For example, groups holding 3 and 2 zones in a 10-zone prospect
        /// show "5 of 10 Zones selected".
        /// </summary>
        private void SetUseZonesLabel()
        {
            int usedZones = 0;
            foreach(var levelLineVM in ViewModel.LevelLineViewModels)
            {
                usedZones += levelLineVM.TotalZones;
            }

            var totalZones = ViewModel.Prospect.Data.Zones.Count();
            UsedZones.Text = usedZones.ToString() + " of " + totalZones.ToString() + " Zones selected";
        }

        /// <summary>
        /// Counts the items whose IsActive is true against the list size, so 2 active items out of
        /// 3 give "2 aggregates active of 3".
        /// </summary>
        private void SetActiveAggregatesLabel()
        {
            int activeCount = ViewModel.LevelLineViewModels.Count(a => a.IsActive == true);
            int totalCount = ViewModel.LevelLineViewModels.Count();
            ActiveAggregates.Text = activeCount.ToString() + " aggregates active of " + totalCount.ToString();
        }

        private void NewLevelButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model returns false when no zone is left without a group of this type, and
            // then nothing is added. For wells it always adds.
            var aggAdded = ViewModel.AddCustomAggregate();
            if (!aggAdded)
            {
                MessageBox.Show("There are no more available Zones to choose from.", "Cannot create new aggregate", MessageBoxButton.OK);
            }
        }

        private void ExpandAllZones_Click(object sender, RoutedEventArgs e)
        {
            // Only one of the two buttons is visible at a time, and each click swaps them.
            ExpandAllZones.Visibility = Visibility.Collapsed;
            CollapseAllZones.Visibility = Visibility.Visible;

            foreach(var levelLineVM in ViewModel.LevelLineViewModels)
            {
                levelLineVM.ExpandAll = true;
            }
        }

        private void CollapseAllZones_Click(object sender, RoutedEventArgs e)
        {
            ExpandAllZones.Visibility = Visibility.Visible;
            CollapseAllZones.Visibility = Visibility.Collapsed;

            foreach (var levelLineVM in ViewModel.LevelLineViewModels)
            {
                levelLineVM.ExpandAll = false;
            }
        }
    }
}
