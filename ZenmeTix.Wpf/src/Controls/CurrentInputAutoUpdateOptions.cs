namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Describes how System Model inputs should update when new relevant statistics are set on one of the derived
    /// classes of the type <see cref="ZenmeTix.Wpf.Controls.DistributionParameterViewModel&lt;TDistributionParameters,
    /// TParameterView&gt;"/> (NewWorkingViewModel).
    /// </summary>
    public enum CurrentInputAutoUpdateOptions
    {
        /// <summary>
        /// System Model Input does not update automatically based upon new statistics.
        /// </summary>
        DoNotUpdateAutomatically,
        
        /// <summary>
        /// System Model Input updates based upon the calculated Mean statistic obtained from the Distribution Viewer.
        /// </summary>
        UpdateToMeanOnStatisticsChange,
        
        /// <summary>
        /// System Model Input updates based upon the calculated Mean statistic obtained from the Distribution Viewer
        /// as soon as the distribution is changed in a manner that would result in a new mean.
        /// </summary>
        UpdateToMeanOnFirstStatisticsChange
    }
}
