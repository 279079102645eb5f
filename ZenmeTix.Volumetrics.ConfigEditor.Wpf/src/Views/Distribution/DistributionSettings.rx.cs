/*
 * Edits the application-wide distribution options by pairing groups of radio buttons with fields
 * of the configuration. On each activation the view creates a view model pointing at the app's
 * CustomConfig and mirrors it into DataContext. For every setting group it registers each button
 * with the value it stands for, then binds the group to an observable of the current config value
 * and a callback that writes the chosen value back. Most settings sit on
 * Config.DistributionSettings, while the percentile convention sits on Config itself. Two click
 * handlers open or close all eight expander sections together and swap which of the two buttons is
 * visible.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;
using ReactiveUI;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class DistributionSettingsBase : ReactiveUI.ReactiveUserControl<DistributionSettingsViewModel> { }

    /// <summary>
    /// Interaction logic for DistributionSettings.xaml
    /// </summary>
    public partial class DistributionSettings : DistributionSettingsBase
    {
        public DistributionSettings()
        {
            this.InitializeComponent();

            // Everything inside runs again on every activation, so a new view model and a fresh
            // set of radio-button helpers are built each time the control is shown; the
            // disposables end the DataContext binding on deactivation.
            this.WhenActivated(disposables =>
            {
                // Created before the bindings below because their expressions and write-back
                // callbacks dereference ViewModel.Config.
                ViewModel = new DistributionSettingsViewModel();

                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                // Boolean groups map the first button to true and the second to false, so
                // IsViewTypeExpanded = true corresponds to ExpandedDistributions.
                var expandCollapse = new RadioButtonHelper<bool>();
                expandCollapse.Register(ExpandedDistributions, true);
                expandCollapse.Register(CondensedDistributions, false);
                expandCollapse.Bind(this.WhenAnyValue(x => x.ViewModel.Config.DistributionSettings.IsViewTypeExpanded),
                    x => ViewModel.Config.DistributionSettings.IsViewTypeExpanded = x);

                // Three enum values, one button each; the callback stores the enum value on
                // DistributionSettings, not anything about the button.
                var currentInputAutoUpdateOptions = new RadioButtonHelper<CurrentInputAutoUpdateOptions>();
                currentInputAutoUpdateOptions.Register(UpdateCurrentOnMeanChangeOption, CurrentInputAutoUpdateOptions.UpdateToMeanOnStatisticsChange);
                currentInputAutoUpdateOptions.Register(UpdateCurrentOnMeanChangeForNewDistributionsOption, CurrentInputAutoUpdateOptions.UpdateToMeanOnFirstStatisticsChange);
                currentInputAutoUpdateOptions.Register(DoNotUpdateCurrentInputOption, CurrentInputAutoUpdateOptions.DoNotUpdateAutomatically);
                currentInputAutoUpdateOptions.Bind(this.WhenAnyValue(x => x.ViewModel.Config.DistributionSettings.CurrentInputAutoUpdateOption),
                    x => ViewModel.Config.DistributionSettings.CurrentInputAutoUpdateOption = x);

                var clippingStyle = new RadioButtonHelper<ClippingType>();
                 clippingStyle.Register(Spiking, ClippingType.Spiking);
                clippingStyle.Register(Resampling, ClippingType.Resampling);
                clippingStyle.Bind(this.WhenAnyValue(x => x.ViewModel.Config.DistributionSettings.ClippingType),
                        x => ViewModel.Config.DistributionSettings.ClippingType = x);

                // Four combinations of read-only versus read-write min/max and P100/P00 versus
                // P99/P01 limits, one button per enum value.
                var ableToEditClippedDistributions = new RadioButtonHelper<DistributionLimitOptions>();
                ableToEditClippedDistributions.Register(ReadWriteMinMaxAndLimitToP100andP00, DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00);
                ableToEditClippedDistributions.Register(ReadWriteMinMaxAndLimitToP99andP01, DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01);
                ableToEditClippedDistributions.Register(ReadOnlyMinMaxAndLimitToP100andP00, DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00);
                ableToEditClippedDistributions.Register(ReadOnlyMinMaxAndLimitToP99andP01, DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01);
                ableToEditClippedDistributions.Bind(this.WhenAnyValue(x => x.ViewModel.Config.DistributionSettings.DistributionLimitOption),
                    x => ViewModel.Config.DistributionSettings.DistributionLimitOption = x);

                var distributionMean = new RadioButtonHelper<DistributionMeanType>();
                distributionMean.Register(AverageOfAllTrials, DistributionMeanType.AverageOfAll);
                distributionMean.Register(AverageOfTrialsBetweenP99P01, DistributionMeanType.AverageBetweenP99_P01);
                distributionMean.Bind(this.WhenAnyValue(x=>x.ViewModel.Config.DistributionSettings.DistributionMean),
                    x=> ViewModel.Config.DistributionSettings.DistributionMean = x);

                var correlations = new RadioButtonHelper<bool>();
                correlations.Register(CorrelationsEnabled, true);
                correlations.Register(CorrelationsDisabled, false);
                correlations.Bind(this.WhenAnyValue(x => x.ViewModel.Config.DistributionSettings.CorrelationsAreEnabled),
                    x => ViewModel.Config.DistributionSettings.CorrelationsAreEnabled = x);

                // Only the sequence option enum is edited by this group; no seed value is set in
                // this view.
                var distributionSeed = new RadioButtonHelper<RandomNumberSequenceGenerationOptions>();
                distributionSeed.Register(FixedSeed, RandomNumberSequenceGenerationOptions.UseFixedSequence);
                distributionSeed.Register(RandomSeed, RandomNumberSequenceGenerationOptions.UseRandomSequence);
                distributionSeed.Bind(this.WhenAnyValue(x => x.ViewModel.Config.DistributionSettings.RandomNumberSequenceOption),
                    x => ViewModel.Config.DistributionSettings.RandomNumberSequenceOption = x);


                // Here true means P10 is the larger value, so selecting P90IsLargerValue writes
                // false to Config.P10IsLargerValue.
                var percentileConvention = new RadioButtonHelper<bool>();
                percentileConvention.Register(P10IsLargerValue, true);
                percentileConvention.Register(P90IsLargerValue, false);
                // This setting lives on Config itself rather than on DistributionSettings.
                percentileConvention.Bind(this.WhenAnyValue(x => x.ViewModel.Config.P10IsLargerValue),
                    x => ViewModel.Config.P10IsLargerValue = x);
            });
        }
        /// <summary>
        /// After a click only one of ExpandAll and CollapseAll is visible, so the visible button
        /// offers the opposite action.
        /// </summary>
        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            expandAll(true);
            ExpandAll.Visibility = Visibility.Collapsed;
            CollapseAll.Visibility = Visibility.Visible;
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            expandAll(false);
            ExpandAll.Visibility = Visibility.Visible;
            CollapseAll.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Applies the same state to all eight expander sections; a section added to the XAML takes
        /// part in expand/collapse all only if it is also set here.
        /// </summary>
        private void expandAll(bool shouldExpand)
        {
            ExpandedCondensedDistributions.IsExpanded = shouldExpand;
            CurrentCellWithMeanExpander.IsExpanded = shouldExpand;
            ClippingStyleExpander.IsExpanded = shouldExpand;
            PercentileClippingSection.IsExpanded = shouldExpand;
            DistributionMeanSection.IsExpanded = shouldExpand;
            CorrelationsAllowedSection.IsExpanded = shouldExpand;
            RandomNumberSettingsSection.IsExpanded = shouldExpand;
            PercentileConventionSection.IsExpanded = shouldExpand;
        }
    }



    /// <summary>
    /// Exposes the application's CustomConfig; the write-back callbacks in the view assign into its
    /// DistributionSettings and its P10IsLargerValue.
    /// </summary>
    public class DistributionSettingsViewModel : ReactiveObject
    {
        public DistributionSettingsViewModel()
        {
            Config = UIHelpers.CurrentApp().CustomConfig;
        }

        public AppConfig Config { get; set;  }
    }
}
