/*
 * Declares a view model exposing distribution parameters, their distribution view model, and a
 * ParametersChanged observable of property-changed event patterns.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using ZenmeTix.MonteCarlo.Distributions;

namespace ZenmeTix.Wpf.Controls
{
    public interface IDistributionParameterViewModel
    {
        IDistributionParameters DistributionParameters { get; }
        IDistributionViewModel DistributionViewModel { get; }
        IObservable<EventPattern<PropertyChangedEventArgs>> ParametersChanged { get; }
    }
}
