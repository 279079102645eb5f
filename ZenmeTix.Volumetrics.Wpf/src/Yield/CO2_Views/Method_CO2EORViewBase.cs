/*
 * Non-generic base for the CO2 EOR method view, closing ReactiveUserControl over
 * Method_CO2EORViewModel so the partial XAML class can derive from it.
 */
using System.Reactive.Linq;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using R = ZenmeTix.Volumetrics.Wpf.Properties.Resources;
using System.Reactive.Disposables;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class Method_CO2EORViewBase : ReactiveUserControl<Method_CO2EORViewModel> { }
}
