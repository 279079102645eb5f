using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    /**<summary>
     * Provides a ViewModel representation of the outcome stage of a
     * decision tree.
     *</summary>
     */
    public class DecisionTreeOutcomeViewModel : ReactiveObject, IDecisionTreeViewModel
    {
        /**<summary>
         * Associates the Title property with its backing field.
         *</summary>
         */
        private string _Title;

        /**<summary>
         * Associates the Value property with its backing field.
         *</summary>
         */
        private double _Value;

        /**<summary>
         * Associates the Probability property with its backing field.
         *</summary>
         */
        private double _Probability;

        /**<summary>
         * Gets or sets the title of the stage.
         *</summary>
         */
        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        /**<summary>
         * Gets or sets the value of the stage.
         *</summary>
         */
        public double Value
        {
            get => _Value;
            // The outcome view does not show this; a parent DecisionTreeViewModel copies it when
            // the outcome is added and uses it in its weighted sum.
            set => this.RaiseAndSetIfChanged(ref _Value, value);
        }

        /**<summary>
         * Gets or sets the probability of the stage.
         *</summary>
         */
        public double Probability
        {
            get => _Probability;
            // A fraction from 0 to 1. A parent stage may rescale it in place while normalising its
            // children, so it can differ from the value set.
            set => this.RaiseAndSetIfChanged(ref _Probability, value);
        }
    }
}
