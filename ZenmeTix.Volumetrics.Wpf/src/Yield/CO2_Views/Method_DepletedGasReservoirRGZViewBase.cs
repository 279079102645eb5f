/*
 * Binds ReactiveUI's generic user control to a single view model type, giving views a non-generic
 * base class.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class Method_DepletedGasReservoirRGZViewBase : ReactiveUI.ReactiveUserControl<Method_DepletedGasReservoirRGZViewModel>
    {
    }
}
