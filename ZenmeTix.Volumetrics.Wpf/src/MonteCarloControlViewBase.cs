/*
 * Gives the Monte Carlo control a non-generic base over ReactiveUserControl, so XAML can derive
 * from it with a typed ViewModel.
 */
using ZenmeTix.Wpf;

using Newtonsoft.Json;

using ReactiveUI;

using System;

using static System.Math;
using static System.ObservableExtensions;

using Newtonsoft.Json.Linq;
using ZenmeTix.Wpf.Controls;
using Serilog;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class MonteCarloControlViewBase :
            ReactiveUserControl<MonteCarloControlViewModel>
    {
        public MonteCarloControlViewBase()
        {
        }
    }

}
