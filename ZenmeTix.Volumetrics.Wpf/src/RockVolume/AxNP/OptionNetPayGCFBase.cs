/*
 * Base class for a ReactiveUI user control typed to OptionNetPayGCFViewModel; its parameterless
 * constructor does nothing.
 */
using ZenmeTix.Volumetrics.Wpf.Views.ProbabilisticInput;
using MathNet.Numerics.LinearAlgebra;
using ReactiveUI;
using System.Reactive.Disposables;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class OptionNetPayGCFBase : ReactiveUserControl<OptionNetPayGCFViewModel>
    {
        public OptionNetPayGCFBase()
        {
        }
    }
}
