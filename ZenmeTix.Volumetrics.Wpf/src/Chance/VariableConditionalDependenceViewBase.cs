using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <summary>
    /// Base class for the variable conditional dependence view
    /// </summary>
    public class VariableConditionalDependenceViewBase : ReactiveUI.ReactiveUserControl<VariableConditionalDependenceViewModel>
    { 
    }
}
