namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Defines the different views for distribution parameters.
    /// </summary>
    public enum DistributionParameterViewType
    {
        /// <summary>
        /// This view shows a single value (usually the mean) with a corresponding 
        /// unit of measurement (UOM) and some expander/collapsing functionality
        /// to show more details about this parameter.
        /// </summary>
        Condensed,

        /// <summary>
        /// This view shows all value from the 
        /// <see cref="ZenmeTix.Wpf.Controls.DistributionParameterViewModel&lt;TDistributionParameters, TParameterView&gt;"/> (NewWorkingViewModel).
        /// </summary>
        Expanded
    }
}
