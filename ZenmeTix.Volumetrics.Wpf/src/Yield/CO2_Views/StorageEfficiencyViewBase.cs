/*
 * Provides a non-generic base class: a ReactiveUserControl typed to StorageEfficiencyViewModel.
 */
using System.Windows.Controls;
using System.Reactive.Linq;
using ReactiveUI;
using System.Reactive.Disposables;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class StorageEfficiencyViewBase : ReactiveUserControl<StorageEfficiencyViewModel>
    { }        
}
