/*
 * Closes ReactiveUserControl over WithP01AndPercentileRatioViewModel as a named base class for the
 * expanded view.
 */
using ReactiveUI;
using System.Reactive;

using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;

namespace ZenmeTix.Wpf.Controls
{
    public class ExpandedP01AndPercentileRatioViewBase : ReactiveUserControl<WithP01AndPercentileRatioViewModel> { }
}
