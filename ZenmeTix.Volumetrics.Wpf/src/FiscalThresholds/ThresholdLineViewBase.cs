/*
 * Fixes the view's ViewModel type to ThresholdLineViewModel by deriving from ReactiveUserControl;
 * ThresholdLineView inherits from it, and the empty constructor adds no behavior.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Extensions;
using MathNet.Numerics.Distributions;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds;

namespace ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds
{
    public class ThresholdLineViewBase : ReactiveUserControl<ThresholdLineViewModel>
    {
        public ThresholdLineViewBase()
        {
        }
    }
}
