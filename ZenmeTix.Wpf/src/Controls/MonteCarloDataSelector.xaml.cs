/*
 * Shows a composite selection panel built from a portfolio/book selector, a property selector and
 * a product selector. Each child gets its own view model, taken from the
 * IMonteCarloDataSelectorViewModel held in ViewModel. Dependency properties that the host sets
 * (modes, visibility, title, aliases) are pushed down into the child controls. The portfolio/book
 * data source picks the prompt text and decides whether it is shown. All bindings are created
 * inside WhenActivated and handed to its disposal callback, so they exist only while the control
 * is activated and are rebuilt on each activation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Extensions;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for MonteCarloDataSelector.xaml
    /// </summary>
    public partial class MonteCarloDataSelector :
        UserControl,
        IViewFor<IMonteCarloDataSelectorViewModel>
    {
        /// <summary>
        /// Defaults to Visible and reaches SegmentSelectorContainer only through the activation
        /// binding.
        /// </summary>
        public static readonly DependencyProperty SegmentSelectorVisibilityProperty =
            DependencyProperty.Register(nameof(SegmentSelectorVisibility), typeof(Visibility), typeof(MonteCarloDataSelector),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Registered under the name ParameterSelectorTitle, which its wrapper property uses. The
        /// default prompt text shows until a host sets another.
        /// </summary>
        public static readonly DependencyProperty ParameterSelectorTextProperty = DependencyProperty.Register(
            nameof(ParameterSelectorTitle), typeof(string), typeof(MonteCarloDataSelector),
            new PropertyMetadata("Choose one or more Parameters"));

        /// <summary>
        /// All three selector modes default to MultipleSelection and reach their child controls
        /// only through the activation bindings.
        /// </summary>
        public static readonly DependencyProperty PortfolioAndBookSelectorModeProperty =
            DependencyProperty.Register(nameof(PortfolioAndBookSelectorMode), typeof(SelectorMode),
                typeof(MonteCarloDataSelector), new PropertyMetadata(SelectorMode.MultipleSelection));

        public static readonly DependencyProperty PropertySelectorModeProperty = DependencyProperty.Register(
            nameof(PropertySelectorMode), typeof(SelectorMode), typeof(MonteCarloDataSelector),
            new PropertyMetadata(SelectorMode.MultipleSelection));

        public static readonly DependencyProperty ProductSelectorModeProperty = DependencyProperty.Register(
            nameof(ProductSelectorMode), typeof(SelectorMode), typeof(MonteCarloDataSelector),
            new PropertyMetadata(SelectorMode.MultipleSelection));
            
        /// <summary>
        /// Neither alias property gives a default value, so both start as null and the prompt text
        /// falls back to the configured alias.
        /// </summary>
        public static readonly DependencyProperty BooksAliasProperty = DependencyProperty.Register(
            nameof(BooksAlias), typeof(string), typeof(MonteCarloDataSelector),
            new PropertyMetadata(default(PropertyChangedCallback)));

        public static readonly DependencyProperty PortfolioAliasProperty = DependencyProperty.Register(
            nameof(PortfolioAlias), typeof(string), typeof(MonteCarloDataSelector),
            new PropertyMetadata(default(PropertyChangedCallback)));
        
        /// <summary>
        /// A dependency property backs ViewModel, so it can be set by WPF binding as well as by
        /// ReactiveUI.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(IMonteCarloDataSelectorViewModel), typeof(MonteCarloDataSelector),
            new PropertyMetadata(default(PropertyChangedCallback)));

        public MonteCarloDataSelector()
        {
            this.InitializeComponent();

            // Each subscription handed to d is disposed when the control deactivates.
            this.WhenActivated(d =>
            {
                // Mirroring the view model into DataContext lets plain XAML bindings in the markup
                // reach the same object.
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));
                d(this.WhenAnyValue(x => x.SegmentSelectorVisibility)
                            .BindTo(this, x => x.SegmentSelectorContainer.Visibility));
                
                // PortfolioAndBookSelector passes this mode on into its own view model's
                // SelectionMode.
                d(this.WhenAnyValue(x => x.PortfolioAndBookSelectorMode)
                    .BindTo(this, x => x.PortfolioAndBookSelector.SelectionMode));

                d(this.OneWayBind(this.ViewModel, vm => vm.PortfolioAndBookSelectorVM,
                    v => v.PortfolioAndBookSelector.ViewModel));

                // Example: with DataSource Both, PortfolioAlias null, a configured portfolio alias
                // "Fund" and BooksAlias "Desks", the text is "Choose Fund Aggregate and/or Desks".
                // Any other source gives "Choose one or more Desks".
                d(this.OneWayBind(ViewModel, vm => vm.PortfolioAndBookSelectorVM.DataSource, v => v.PortfolioAndBookSelectorText.Text,
                    x =>
                    {
                        // Each alias is looked up on the local property first, then in app
                        // configuration, then falls back to a marker string, so an unset alias
                        // shows on screen rather than leaving a blank in the prompt.
                        var booksAlias = BooksAlias ?? ZenmeTixApp.UiConfig.Aliases.Books ??
                                "*** BOOKS ALIAS UNSET ***";
                        var portfolioAlias = PortfolioAlias ?? ZenmeTixApp.UiConfig.Aliases.Portfolio ??
                                 "*** PORTFOLIO ALIAS UNSET ***";
                        
                        return x == PortfolioOrBookDataSource.Both
                            ? $"Choose {portfolioAlias} Aggregate and/or {booksAlias}"
                            : $"Choose one or more {booksAlias}";
                    }));
                
                // Only the Portfolio source hides the prompt; Both and every other value show it.
                d(this.OneWayBind(ViewModel, vm => vm.PortfolioAndBookSelectorVM.DataSource, v => v.PortfolioAndBookSelectorText.Visibility,
                    x => x == PortfolioOrBookDataSource.Portfolio ? Visibility.Collapsed : Visibility.Visible));

                // Null child view models are filtered out, so this binding never hands
                // PropertySelector a null view model.
                d(this.WhenAnyValue(v => v.ViewModel.PropertySelectorVm)
                    .WhereNotNull()
                    .BindTo(this, x => x.PropertySelector.ViewModel));

                d(this.WhenAnyValue(x => x.PropertySelectorMode).BindTo(this, x => x.PropertySelector.Mode));

                d(this.OneWayBind(this.ViewModel, vm => vm.ProductSelectorVM,
                    v => v.ProductSelector.ViewModel));

                d(this.WhenAnyValue(x => x.ProductSelectorMode)
                    .BindTo(this, x => x.ProductSelector.Mode));

                // Collapses the whole product area when the product view model reports
                // SelectorMode.None. The check reads the view model's Mode, not
                // ProductSelectorMode.
                d(this.OneWayBind(ViewModel, vm => vm.ProductSelectorVM.Mode, v => v.ProductContainer.Visibility,
                    x => x == SelectorMode.None ? Visibility.Collapsed : Visibility.Visible));

                // BindCommand also ties Deselector's enabled state to the command's CanExecute.
                d(this.BindCommand(this.ViewModel,
                    vm => vm.DeselectAll,
                    view => view.Deselector));
                
                d(this.WhenAnyValue(x => x.ParameterSelectorTitle).BindTo(this, x => x.ParameterSelectorText.Text));
                
                // PreviewMouseDown tunnels, so DeselectAll is invoked as soon as the mouse goes
                // down on Deselector, before the control itself handles the press. ToUnit turns
                // each event into a Unit for InvokeCommand.
                d(this.Deselector.Events().PreviewMouseDown.ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.DeselectAll));
            });
        }

        public Visibility SegmentSelectorVisibility
        {
            get => (Visibility)GetValue(SegmentSelectorVisibilityProperty);
            set => SetValue(SegmentSelectorVisibilityProperty, value);
        }

        public string ParameterSelectorTitle
        {
            get => (string)GetValue(ParameterSelectorTextProperty);
            set => SetValue(ParameterSelectorTextProperty, value);
        }

        public SelectorMode PortfolioAndBookSelectorMode
        {
            get => (SelectorMode)GetValue(PortfolioAndBookSelectorModeProperty);
            set => SetValue(PortfolioAndBookSelectorModeProperty, value);
        }

        public SelectorMode PropertySelectorMode
        {
            get => (SelectorMode)GetValue(PropertySelectorModeProperty);
            set => SetValue(PropertySelectorModeProperty, value);
        }

        public SelectorMode ProductSelectorMode
        {
            get => (SelectorMode)GetValue(ProductSelectorModeProperty);
            set => SetValue(ProductSelectorModeProperty, value);
        }

        public string BooksAlias
        {
            get => (string)GetValue(BooksAliasProperty);
            set => SetValue(BooksAliasProperty, value);
        }

        public string PortfolioAlias
        {
            get => (string)GetValue(PortfolioAliasProperty);
            set => SetValue(PortfolioAliasProperty, value);
        }

        public IMonteCarloDataSelectorViewModel ViewModel
        {
            get => (IMonteCarloDataSelectorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// ReactiveUI uses this untyped access. A value of any other type makes the cast throw
        /// InvalidCastException, while null passes through.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (IMonteCarloDataSelectorViewModel)value;
        }
    }
}
