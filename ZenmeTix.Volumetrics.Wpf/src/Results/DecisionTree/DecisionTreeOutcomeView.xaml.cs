using System.Reactive.Disposables;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    /**<summary>
     * Provides a representation of a decision stage outcome in a decision tree.
     *</summary>
     */
    public class DecisionTreeOutcomeViewBase : ReactiveUserControl<DecisionTreeOutcomeViewModel>
    {

    }

    /**<summary>
     * Provides a representation of a decision stage outcome in a decision tree.
     *</summary>
     */
    public partial class DecisionTreeOutcomeView : DecisionTreeOutcomeViewBase
    {
        public DecisionTreeOutcomeView()
        {
            InitializeComponent();

            this.WhenActivated((disposables) =>
            {
                // Mirrors ViewModel into DataContext so plain XAML bindings in this view resolve
                // against the same object.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, v => v.Title.Text)
                    .DisposeWith(disposables);

                // Probability is a fraction; "P1" shows it as a percentage with one decimal, so
                // 0.253 becomes 25.3 % in the current culture's format.
                this.OneWayBind(ViewModel, vm => vm.Probability, v => v.Probability.Text, x => x.ToString("P1"))
                    .DisposeWith(disposables);
            });
        }
    }
}
