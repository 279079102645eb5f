/*
 * Code-behind for the distribution chooser. It lets the user pick a region, a sub-region and a
 * parameter, then edit that parameter's ordered list of distribution names. On activation it
 * creates its view model and chains the bindings: the region text drives SubRegions, the selected
 * sub-region supplies the parameter list, and the selected parameter supplies the chosen
 * distributions. The click handlers change the selected parameter's Distributions list directly.
 * Adding skips names already present, and moving or deleting works on the chosen list's selected
 * index.
 */
using ReactiveUI;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;

using ReactiveUI.Legacy;

using ZenmeTix.Utility;
using ZenmeTix.Extensions;

using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.MonteCarlo;


namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class DistributionChooserBase : ReactiveUserControl<DistributionChooserViewModel>
    {

    }
    public partial class DistributionChooser : DistributionChooserBase
    {

        public DistributionChooser()
        {
            this.InitializeComponent();
            this.WhenActivated(disposables =>
            {
                ViewModel = new DistributionChooserViewModel();

                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Bind the ViewModel fields to the view
                this.OneWayBind(ViewModel, vm => vm.AppDistributions, v => v.AvailableDistributions.ItemsSource).DisposeWith(disposables);

                //region
                this.Bind(ViewModel, vm => vm.SelectedRegion, v => v.Region.Text).DisposeWith(disposables);

                //sub region
                this.OneWayBind(ViewModel, vm => vm.SubRegions, v => v.SubRegion.ItemsSource).DisposeWith(disposables);
                //selected sub region
                this.Bind(ViewModel, vm => vm.SelectedSubRegion, v => v.SubRegion.SelectedItem).DisposeWith(disposables);

                //dist Parameters
                this.OneWayBind(ViewModel, vm => vm.SelectedSubRegion.Distributions, v => v.Parameters.ItemsSource).DisposeWith(disposables);
                //selected parameter
                this.Bind(ViewModel, vm => vm.SelectedParameter, v => v.Parameters.SelectedItem).DisposeWith(disposables);


                // This list follows SelectedParameter, so the Up, Down and Delete handlers act on
                // whatever parameter is selected at that moment.
                this.OneWayBind(ViewModel, vm => vm.SelectedParameter.Distributions, v => v.ChosenDistributions.ItemsSource).DisposeWith(disposables);

                // Set after the bindings exist, so choosing the first entry, "Rock Volume", flows
                // through to SelectedRegion and loads its sub-regions.
                Region.SelectedIndex = 0;

            });
        }

        /// <summary>
        /// Maps an internal distribution name to a display label by exact string match. Any other
        /// input is returned unchanged, so "empirical" becomes "Custom Distribution" while
        /// "triangular" stays "triangular".
        /// </summary>
        public string ToUIString(string s)
        {
            if (s == "lognormal (P90 & P10)") return "Lognormal (P90 & P10)";
            if (s == "lognormal (Mean & P10/P90 Ratio)") return "Lognormal (Mean & P10:P90 Ratio)";
            if (s == "normal(P90 & P10)") return "Normal (P90 & P10)";
            if (s == "beta(P90 & P10)") return "Beta (P90 & P10)";
            if (s == "uniform") return "Uniform";
            if (s == "uniform (P90 & P10)") return "Uniform (P90 & P10)";
            if (s == "beta-pert (percentiles)") return "Beta Pert (P99, Mode, P01)";
            if (s == "empirical") return "Custom Distribution";
            if (s == "lognormal with p01, p10:p90") return "Lognormal (P01 & P10:P90 Ratio)";
            return s;
        }

        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            // Both a parameter and an available distribution must be selected, otherwise the click
            // does nothing.
            if (Parameters.SelectedIndex == -1 || AvailableDistributions.SelectedIndex == -1) return;

            // The name is taken from the combo box Text, and a name already in the list is not
            // added a second time.
            if (!(Parameters.SelectedItem as DistributionInfo).Distributions.Contains(AvailableDistributions.Text))
            {
                (Parameters.SelectedItem as DistributionInfo).Distributions.Add(AvailableDistributions.Text);
            }

        }

        /// <summary>
        /// Moves the selected entry one place earlier. For example, the item at index 2 moves to
        /// index 1. Clicking with no selection, or on the first item, does nothing.
        /// </summary>
        private void Up_Click(object sender, RoutedEventArgs e)
        {
            if (ChosenDistributions.SelectedIndex == -1 || ChosenDistributions.SelectedIndex == 0) return;
            var i = ChosenDistributions.SelectedIndex;
            ViewModel.SelectedParameter.Distributions.Move(i, i - 1);
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            // The last index is Items.Count - 1. With 4 items, a selection at index 3 cannot move
            // down.
            if (ChosenDistributions.SelectedIndex == -1 || ChosenDistributions.SelectedIndex == (ChosenDistributions.Items.Count - 1)) return;
            var i = ChosenDistributions.SelectedIndex;
            ViewModel.SelectedParameter.Distributions.Move(i, i + 1);
        }

        /// <summary>
        /// Removes the entry at the chosen list's selected index from the list of the selected
        /// parameter. Clicking with no selection does nothing.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            if (ChosenDistributions.SelectedIndex != -1)
            {
                i = ChosenDistributions.SelectedIndex;
                (Parameters.SelectedItem as DistributionInfo).Distributions.RemoveAt(i);
            }
        }
    }
}
