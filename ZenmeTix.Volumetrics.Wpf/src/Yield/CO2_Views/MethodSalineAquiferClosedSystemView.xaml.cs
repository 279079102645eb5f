/*
 * Non-generic base that closes ReactiveUserControl over the closed-system view model, so that
 * XAML, which cannot name a generic base type, can use it as the control's root.
 */
using System.Windows;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;
using System.Reactive.Linq;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Charting;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// Base class for MethodSalineAquiferClosedSystemView.xaml
    /// </summary>
    public class MethodSalineAquiferClosedSystemViewBase : ReactiveUserControl<global::ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.MethodSalineAquiferClosedSystemViewModel>
    {
        public MethodSalineAquiferClosedSystemViewBase()
        {
       
        }
    }
}
