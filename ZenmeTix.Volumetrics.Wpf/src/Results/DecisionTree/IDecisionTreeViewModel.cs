/*
 * Contract for decision tree nodes: read-only title and value, settable probability.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    public interface IDecisionTreeViewModel
    {
        string Title { get; }

        double Probability { get; set; }

        double Value { get; }
    }
}
