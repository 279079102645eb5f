namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Describes whether or not one correlation <see cref="CorrelatedPairViewModel.DataPath"/> should be
    /// considered a primary, secondary, or either input.
    /// </summary>
    public enum CorrelatedPairDataPathCardinality
    {
        /// <summary>
        /// The data path should be considered to be in its primary position.
        /// </summary>
        AsPrimary,

        /// <summary>
        /// The data path should be considered to be in its secondary position.
        /// </summary>
        AsSecondary,

        /// <summary>
        /// The data path should be considered in either position, if more efficient.
        /// </summary>
        Either
    }
}
