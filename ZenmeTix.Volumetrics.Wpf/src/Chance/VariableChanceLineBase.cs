using MaterialDesignThemes.Wpf;
using OxyPlot;
using OxyPlot.Wpf;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <summary>
    /// Base class for VariableChanceLine
    /// <para>VMD1: VariableChanceLineViewModel</para>
    /// </summary>
    public class VariableChanceLineBase : ReactiveUI.ReactiveUserControl<VariableChanceLineViewModel>
    { 
    }
}
