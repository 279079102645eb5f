namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Identifies where a probabilistic input change came from, so handlers can avoid responding to
    /// their own changes.
    /// </summary>
    public enum ProbabilisticInputChangeSource
    {
        /// <summary>
        /// The event originator was not clear.
        /// </summary>
        Indeterminate,

        /// <summary>
        /// Originated on UI rendering of a <see cref="ProbabilisticInput"/>, most likely as a result of <see
        /// cref="DistributionParameterViewModel{TDistributionParameter,TParameterView}.ParametersChanged"/>.
        /// </summary>
        View,

        /// <summary>
        /// Originated on a View Action (typically editing a property defined in an <see
        /// cref="IDistributionParameterViewModel"/>) of a <see cref="ProbabilisticInput"/>, most likely as a result
        /// of <see
        /// cref="DistributionParameterViewModel{TDistributionParameter,TParameterView}.ParametersChanged"/>.
        /// </summary>
        ViewModel
    }
}
