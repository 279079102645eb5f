/*
 * Names the kinds of change event raised for a probabilistic input.
 */
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Controls
{
    public enum ProbabilisticInputChangedEventType
    {
        CurrentValueChanged,
        IsDeterministicChanged,
        ParameterValueChanged
    }
}
