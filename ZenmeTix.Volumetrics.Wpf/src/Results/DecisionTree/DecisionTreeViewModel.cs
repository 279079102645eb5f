using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ReactiveUI;
using ReactiveUI.Legacy;
using Splat;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    /**<summary>
     * Provides a ViewModel representation of a decision tree.
     *</summary>
     */
    public class DecisionTreeViewModel : ReactiveObject, IDecisionTreeViewModel
    {
        /**<summary>
         * Gets a value describing the sum of the Probabilities of the
         * Outcomes.
         *</summary>
         */
        public double OutcomeProbabilitySum { get; private set; }

        /**<summary>
         * Gets the collection of children contained in the decision
         * tree.
         *</summary>
         *<remarks>
         * <para>
         * The values of this collection are used for populating a
         * <see cref="DecisionTreeView"/>.
         * </para>
         *</remarks>
         */
        public ReactiveList<IDecisionTreeViewModel> Children { get; } = new ReactiveList<IDecisionTreeViewModel>();

        /**<summary>
         * Holds each child's probability as it was before normalising.
         *</summary>
         */
        private readonly Dictionary<IDecisionTreeViewModel, double> _RawProbabilities = new Dictionary<IDecisionTreeViewModel, double>();

        /**<summary>
         * Initializes an instance of the <see cref="DecisionTreeViewModel"/> class.
         *</summary>
         */
        public DecisionTreeViewModel()
        {
            // Each child is read once, when it is added, and nulls are skipped; removing a child
            // or later changes to one do not update this stage.
            Children.ItemsAdded.Where(item => item != null).Subscribe((item) =>
            {
                // An outcome copies its Value and Probability onto this stage, so with several
                // outcomes the last one added wins while the sum keeps all: 0.3 then 0.2 gives
                // Probability 0.2 and a sum of 0.5.
                if (item is DecisionTreeOutcomeViewModel outcomeViewModel)
                {
                    Value = outcomeViewModel.Value;
                    OutcomeProbabilitySum += outcomeViewModel.Probability;
                    Probability = outcomeViewModel.Probability;
                }

                if (item is DecisionTreeViewModel treeViewModel)
                {
                    // A subtree counts with its own total, so the sum covers every outcome below
                    // this stage.
                    OutcomeProbabilitySum += treeViewModel.OutcomeProbabilitySum;

                    // Normalising and weighting run only once a second child is present; a lone
                    // subtree child leaves Value and Probability unchanged.
                    if (Children.Count > 1)
                    {
                        Children.Where(child => child != null).ForEach((child) =>
                        {
                            // A zero sum sets every child to 0 instead of dividing by zero. With
                            // probabilities 0.3 and 0.1 and a sum of 0.4 they become 0.75 and
                            // 0.25.
                            if (!_RawProbabilities.ContainsKey(child))
                            {
                                _RawProbabilities[child] = child.Probability;
                            }

                            child.Probability = OutcomeProbabilitySum == 0 ? 0 : _RawProbabilities[child] / OutcomeProbabilitySum;
                        });

                        // Values 100 and 40 at 0.75 and 0.25 give 85.
                        Value = Children.Sum(child => child.Value * child.Probability);
                        // Left unnormalised so a parent stage can normalise it against its
                        // siblings.
                        Probability = OutcomeProbabilitySum;
                    }
                }
            });
        }

        /**<summary>
         * Associates the IsRoot property with its backing field.
         *</summary>
         */
        private bool _IsRoot;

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
         * Gets or sets a value indicating whether the instance is the
         * tree's root node.
         *</summary>
         */
        public bool IsRoot
        {
            get => _IsRoot;
            set => this.RaiseAndSetIfChanged(ref _IsRoot, value);
        }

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
            set => this.RaiseAndSetIfChanged(ref _Value, value);
        }

        /**<summary>
         * Gets or sets the probability of the stage.
         *</summary>
         */
        public double Probability
        {
            get => _Probability;
            set => this.RaiseAndSetIfChanged(ref _Probability, value);
        }
    }
}
