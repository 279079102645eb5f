/*
 * Gives the units view a ReactiveUserControl base with a typed UnitsViewModel property.
 */
using ZenmeTix.Volumetrics.Wpf;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Units
{
    public class UnitsViewBase : ReactiveUserControl<UnitsViewModel> { }
}
