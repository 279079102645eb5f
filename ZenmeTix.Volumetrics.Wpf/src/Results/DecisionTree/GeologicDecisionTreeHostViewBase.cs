using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    /**<summary>
     * Serves as the base class for a <see cref="GeologicDecisionTreeHostView"/>.
     *</summary>
     */
    public class GeologicDecisionTreeHostViewBase : ReactiveUserControl<GeologicDecisionTreeHostViewModel>
    {
    }
}
