/*
 * Lists the portfolio and book choices held by its view model and lets the host set the selection
 * mode. On activation it mirrors ViewModel into DataContext, pushes the SelectionMode dependency
 * property into the view model, and feeds SelectionItems to SelectionItemsList. All three bindings
 * are disposed on deactivation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public partial class PortfolioAndBookSelector :
        PortfolioAndBookSelectorBase
    {
        /// <summary>
        /// Registered as SelectionMode, the name its wrapper property uses.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            nameof(SelectionMode), typeof(SelectorMode), typeof(PortfolioAndBookSelector),
            new PropertyMetadata(SelectorMode.MultipleSelection));

        public PortfolioAndBookSelector()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Keeps the view model's SelectionMode equal to this property, which
                // MonteCarloDataSelector sets from its PortfolioAndBookSelectorMode.
                this.WhenAnyValue(x => x.SelectionMode)
                    .BindTo(this, x => x.ViewModel.SelectionMode)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SelectionItems, v => v.SelectionItemsList.ItemsSource)
                    .DisposeWith(disposables);
            });
        }

        public SelectorMode SelectionMode
        {
            get => (SelectorMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
    }
}
