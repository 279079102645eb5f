/*
 * Shows one decision-stage node of a tree and keeps it in step with its view model while the
 * control is active. Title, value, probability and the child list are pushed from the view model
 * into named elements. The border of TreeLines is worked out from the child count and
 * TreeLineWidth, which together shape the connector lines. For the root node the probability is
 * hidden and the left edge is left out.
 */
using System.Reactive.Disposables;
using System.Windows;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    /**<summary>
     * Provides a representation of a decision stage in a decision
     * tree.
     *</summary>
     */
    public class DecisionTreeViewBase : ReactiveUserControl<DecisionTreeViewModel>
    {
        
    }

    /**<summary>
     * Provides a representation of a decision stage in a decision
     * tree.
     *</summary>
     */
    public partial class DecisionTreeView : DecisionTreeViewBase
    {
        public DecisionTreeView()
        {
            InitializeComponent();

            // Bindings live only while the control is activated; disposing them on deactivation
            // stops updates to a detached view.
            this.WhenActivated((disposables) =>
            {
                // Mirroring ViewModel into DataContext lets plain XAML bindings reach the same
                // object.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, v => v.Title.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Value, v => v.Value.Text, x => x.ToString("N1"))
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Probability, v => v.Probability.Text, x => x.ToString("P1"))
                    .DisposeWith(disposables);

                // The root has no parent branch, so its probability is hidden.
                this.OneWayBind(ViewModel, vm => vm.IsRoot, v => v.Probability.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Children, v => v.Children.ItemsSource)
                    .DisposeWith(disposables);

                // IsRoot is only read when the count changes.
                this.OneWayBind(ViewModel, vm => vm.Children.Count, v => v.TreeLines.BorderThickness, (x) =>
                {
                    if (x == 1)
                    {
                        // With one child only the top edge is drawn; with width 2 this gives (0,
                        // 2, 0, 0).
                        return new Thickness(0, TreeLineWidth, 0, 0);
                    }

                    // Zero or several children: a non-root node with width 2 gets (2, 2, 2, 0),
                    // and a root node gets (0, 2, 2, 0).
                    return new Thickness(
                        ViewModel.IsRoot ? 0 : TreeLineWidth,
                        TreeLineWidth,
                        TreeLineWidth,
                        0);
                })
                    .DisposeWith(disposables);
            });
        }

        /**<summary>
         * Identifies the TreeLineWidth dependency property.
         *</summary>
         */
        public static readonly DependencyProperty TreeLineWidthProperty = DependencyProperty.Register(
            nameof(TreeLineWidth),
            typeof(int),
            typeof(DecisionTreeView),
            new PropertyMetadata(2));

        /**<summary>
         * Gets or sets the width, in pixels, of the lines connecting
         * the component to its children.
         *</summary>
         */
        public int TreeLineWidth
        {
            // Without a set value this returns the registered default of 2.
            get => (int)GetValue(TreeLineWidthProperty);
            set => SetValue(TreeLineWidthProperty, value);
        }
    }
}
