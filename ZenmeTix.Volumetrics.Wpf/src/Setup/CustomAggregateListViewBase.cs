/*
 * Empty, non-generic subclass of ReactiveUserControl fixed to CustomAggregateListViewModel, giving
 * views a concrete base class.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup;

public class CustomAggregateListViewBase : ReactiveUserControl<CustomAggregateListViewModel>
{
}
