/*
 * Gives XAML a non-generic base class for the ProbabilisticInput view over
 * ProbabilisticInputViewModel.
 */
namespace ZenmeTix.Wpf.Controls {
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using ReactiveUI;
    using System.Linq.Expressions;
    using Extensions;
    using Utility;
    using OxyPlot;
    using OxyPlot.Series;
    using OxyPlot.Axes;
    using ZenmeTix.MonteCarlo;

    public class ProbabilisticInputBase : ReactiveUserControl<ProbabilisticInputViewModel> { }
}
