/*
 * Links uniform min/max parameters to the statistics of a computed distribution. Two commands copy
 * the P99 and P01 statistics into Minimum and Maximum, and they are enabled only while the
 * statistics differ from DistributionStatistics.NaN. The file also defines a struct describing a
 * change to a probabilistic input.
 */
using System;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class UniformViewModel : ReactiveObject, IDistributionParameterViewModel
    {
        public UniformViewModel(ZenmeTix.MonteCarlo.Distributions.UniformParameters.WithMinMax parameters, IDistributionViewModel distributionViewModel)
        {
            DistributionParameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            DistributionViewModel = distributionViewModel ?? throw new ArgumentNullException(nameof(distributionViewModel));


            // This chain re-fires whenever Statistics changes, which drives the can-execute state
            // of both commands.
            IObservable<bool> isStatisticsSet = this.WhenAnyValue(x => x.DistributionViewModel.Statistics).Select(x => x != DistributionStatistics.NaN);
            // The assignment expression yields the assigned double, which becomes the command's
            // result value.
            SetMinimumToP99 = ReactiveCommand.Create(() => DistributionParameters.Minimum = DistributionViewModel.Statistics!.P99, isStatisticsSet);
            SetMaximumToP01 = ReactiveCommand.Create(() => DistributionParameters.Maximum = DistributionViewModel.Statistics!.P01, isStatisticsSet);
        }

        public ZenmeTix.MonteCarlo.Distributions.UniformParameters.WithMinMax DistributionParameters { get; }

        /// <summary>
        /// The explicit interface member exposes the same instance under the general parameter
        /// interface.
        /// </summary>
        ZenmeTix.MonteCarlo.Distributions.IDistributionParameters IDistributionParameterViewModel.DistributionParameters => DistributionParameters;

        public IDistributionViewModel DistributionViewModel { get; }

        public ReactiveCommand<System.Reactive.Unit, double> SetMinimumToP99 { get; }
        public ReactiveCommand<System.Reactive.Unit, double> SetMaximumToP01 { get; }

        /// <summary>
        /// Each access calls Changed() again on the parameters object.
        /// </summary>
        public IObservable<System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>> ParametersChanged => DistributionParameters.Changed();
    }

    public struct ProbabilisticInputChangedEventAgs
    {
        public ProbabilisticInputChangedEventAgs(ProbabilisticInputChangedEventType eventType, ProbabilisticInputChangeSource source, double value, bool isDeterministic, string propertyName)
        {
            EventType = eventType;
            Source = source;
            Value = value;
            IsDeterministic = isDeterministic;
            PropertyName = propertyName;
        }
        public ProbabilisticInputChangedEventType EventType { get; }
        /// <summary>
        /// Source and Value are private. Value can only be read through ToString, and Source is
        /// never shown there.
        /// </summary>
        private ProbabilisticInputChangeSource Source { get; }
        private double Value { get; }
        public bool IsDeterministic { get; }
        public string PropertyName { get; }
        public override string ToString()
            => $"{EventType} | {PropertyName} | New Value: {Value} | IsDeterministic {IsDeterministic}";
    }
}
