/*
 * Displays a three-branch statistics tree: upper, middle and lower values plus a trunk value, each
 * beside a label built from the view model's calculation methods. On activation the view sets its
 * DataContext, binds the four numbers through InstanceToViewConversion and binds the four labels
 * through the label builders. It also invokes DoCalculations automatically once the command first
 * becomes executable. The view model is stored in a dependency property and exposed both typed and
 * through IViewFor.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using MathNet.Numerics.Statistics;
using ReactiveUI;

using static ZenmeTix.Extensions.ObservableExtensions;


namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ThreeArmStatisticsTreeView.xaml
    /// </summary>
    public partial class ThreeArmStatisticsTreeView : UserControl, IViewFor<ThreeArmStatisticsTreeViewModel>
    {
        #region ViewModel

        /// <summary>
        /// The <see cref="ViewModel" /> property's name.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(ThreeArmStatisticsTreeViewModel),
            typeof(ThreeArmStatisticsTreeView),
            new PropertyMetadata(default(ThreeArmStatisticsTreeViewModel)));

        #endregion


        /// <summary>
        /// Formats each statistic for display. The default N0 rounds to a whole number with the
        /// current culture's group separators, so 1234.6 shows as 1,235 under en-US. The property
        /// is read on every binding update, so a replacement applies to later values but does not
        /// redraw text already shown.
        /// </summary>
        public Func<double, string> InstanceToViewConversion { get; set; } = x => x.ToString("N0");

        public ThreeArmStatisticsTreeView()
        {
            InitializeComponent();

            this.WhenActivated
            (
                d =>
                {
                    d
                    (
                        this.WhenAnyValue(v => v.ViewModel)
                            .BindTo
                            (
                                this,
                                v => v.DataContext
                            )
                    );
                    // The numbers are bound one way: the view model computes them and the view
                    // only shows them.
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.UpperStat,
                            v => v.UpperStatValue.Text,
                            x => InstanceToViewConversion(x)
                        )
                    );
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.MiddleStat,
                            v => v.MiddleStatValue.Text,
                            x => InstanceToViewConversion(x)
                        )
                    );
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.LowerStat,
                            v => v.LowerStatValue.Text,
                            x => InstanceToViewConversion(x)
                        )
                    );
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.TrunkStat,
                            v => v.TrunkStatValue.Text,
                            x => InstanceToViewConversion(x)
                        )
                    );
                    // All three branch labels come from the same BranchCalculationMethod. The
                    // level argument 0, 1 or 2 picks the upper, middle or lower label.
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.BranchCalculationMethod,
                            v => v.UpperStatLabel.Text,
                            x => buildBranchLabel(0, x)
                        )
                    );
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.BranchCalculationMethod,
                            v => v.MiddleStatLabel.Text,
                            x => buildBranchLabel(1, x)
                        )
                    );
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.BranchCalculationMethod,
                            v => v.LowerStatLabel.Text,
                            x => buildBranchLabel(2, x)
                        )
                    );
                    d
                    (
                        this.OneWayBind
                        (
                            ViewModel,
                            vm => vm.TrunkCalculationMethod,
                            v => v.TrunkStatLabel.Text,
                            x => buildTrunkLabel(x)
                        )
                    );

                    #region Recalculation

                    // Runs the calculation without a user action. CanExecute values are filtered
                    // to true and throttled by UiConstants.Debouce on the main-thread scheduler.
                    // Because only true values remain, DistinctUntilChanged passes just the first,
                    // so DoCalculations is invoked once per activation after the data becomes
                    // non-empty.
                    d
                    (
                        this
                            .WhenAnyObservable
                            (
                                x => x.ViewModel.DoCalculations.CanExecute
                            )
                            .Where(x => x)
                            .Throttle(UiConstants.Debouce, RxApp.MainThreadScheduler)
                            .DistinctUntilChanged()
                            .ToUnit()
                            .InvokeCommand
                            (
                                this,
                                x => x.ViewModel.DoCalculations
                            )
                    );

                    #endregion
                }
            );
        }

        /// <summary>
        /// Only Swansons has a label; every other trunk method shows N/A.
        /// </summary>
        private string buildTrunkLabel(ThreeArmTrunkCalculationMethod method)
        {
            switch (method)
            {
                case ThreeArmTrunkCalculationMethod.Swansons:
                    return "Swanson's Mean";
                default:
                    return "N/A";
            }
        }

        /// <summary>
        /// For TenFiftyNinety, levels 0, 1 and 2 map to the percentile strings of 0.1, 0.5 and 0.9,
        /// each with the format "00". Any other method or level falls through to the fixed string
        /// after the switch.
        /// </summary>
        private string buildBranchLabel(int level, ThreeArmBranchStatisticsCalculationMethod branchCalculationMethod)
        {
            switch (branchCalculationMethod)
            {
                case ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety:
                    switch (level)
                    {
                        case 0:
                            return UnitService.GetPercentileString(0.1, "00");
                        case 1:
                            return UnitService.GetPercentileString(0.5, "00");
                        case 2:
                            return UnitService.GetPercentileString(0.9, "00");
                    }
                    break;
            }

            return "blah";
        }

        /// <summary>
        /// Backed by ViewModelProperty, so the value lives in WPF's dependency property system.
        /// </summary>
        public ThreeArmStatisticsTreeViewModel ViewModel
        {
            get => (ThreeArmStatisticsTreeViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Explicit IViewFor implementation. Assigning an object that is not a
        /// ThreeArmStatisticsTreeViewModel throws InvalidCastException, while null is accepted.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ThreeArmStatisticsTreeViewModel) value;
        }
    }
}
