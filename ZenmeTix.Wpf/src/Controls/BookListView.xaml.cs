using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Controls.BookList;
using ReactiveUI;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member.

namespace ZenmeTix.Wpf.Controls
{
    public partial class BookListView : BookListViewBase
    {
        /// <summary>
        /// Shown by HandleImportError when ImportErrorMessageOverride is null or empty.
        /// </summary>
        public static String DefaultImportErrorMessage =
            "There was an error in the import process." +
            Environment.NewLine +
            "The file is either an unsupported format or corrupted.";

        /// <summary>
        /// DependencyProperty for PortfolioAggregateAlias
        /// </summary>
        public static readonly DependencyProperty PortfolioAggregateAliasProperty =
            DependencyProperty.Register(
                nameof(PortfolioAggregateAlias),
                typeof(String),
                typeof(BookListView),
                new PropertyMetadata("***Portfolio Aggregate***")
            );

        /// <summary>
        /// Gets or sets the PortfolioAggregateAlias.
        /// </summary>
        public String PortfolioAggregateAlias
        {
            get => (String)GetValue(PortfolioAggregateAliasProperty);
            set => SetValue(PortfolioAggregateAliasProperty, value);
        }

        /// <summary>
        /// DependencyProperty for BookAlias
        /// </summary>
        public static readonly DependencyProperty BookAliasProperty =
            DependencyProperty.Register(
                nameof(BookAlias),
                typeof(String),
                typeof(BookListView),
                new PropertyMetadata("***BOOK***")
            );

        /// <summary>
        /// Gets or sets the BookAlias.
        /// </summary>
        public String BookAlias
        {
            get => (String)GetValue(BookAliasProperty);
            set => SetValue(BookAliasProperty, value);
        }

        /// <summary>
        /// DependencyProperty for the override for Import Button Text
        /// </summary>
        public static readonly DependencyProperty ImportButtonTextOverrideProperty =
            DependencyProperty.Register(
                nameof(ImportButtonTextOverride),
                typeof(String),
                typeof(BookListView),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Gets or sets the override for Import Button Text
        /// </summary>
        public String ImportButtonTextOverride
        {
            get => (String)GetValue(ImportButtonTextOverrideProperty);
            set => SetValue(ImportButtonTextOverrideProperty, value);
        }

        /// <summary>
        /// DependencyProperty for the override for Import Error Message
        /// </summary>
        public static readonly DependencyProperty ImportErrorMessageOverrideProperty =
            DependencyProperty.Register(
                nameof(ImportErrorMessageOverride),
                typeof(String),
                typeof(BookListView),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Gets or sets the override for Import Error Message
        /// </summary>
        public String ImportErrorMessageOverride
        {
            get => (String)GetValue(ImportErrorMessageOverrideProperty);
            set => SetValue(ImportErrorMessageOverrideProperty, value);
        }

        /// <summary>
        /// DependencyProperty for Import Special Button Text
        /// </summary>
        public static readonly DependencyProperty ImportSpecialButtonTextProperty =
            DependencyProperty.Register(
                nameof(ImportSpecialButtonText),
                typeof(String),
                typeof(BookListView),
                new PropertyMetadata("")
            );

        /// <summary>
        /// Gets or sets the Import Special Button Text
        /// </summary>
        public String ImportSpecialButtonText
        {
            get => (String)GetValue(ImportSpecialButtonTextProperty);
            set => SetValue(ImportSpecialButtonTextProperty, value);
        }

        /// <summary>
        /// DependencyProperty for MaxBooks
        /// </summary>
        public static readonly DependencyProperty MaxBooksProperty =
            DependencyProperty.Register(
                nameof(MaxBooks),
                typeof(Int32),
                typeof(BookListView),
                new PropertyMetadata(52)
            );

        /// <summary>
        /// Gets or sets the MaxBooks.
        /// </summary>
        public Int32 MaxBooks
        {
            // Defaults to 52 and is bound two-way to the view model's MaxBooks when activated.
            get => (Int32)GetValue(MaxBooksProperty);
            set => SetValue(MaxBooksProperty, value);
        }

        /// <summary>
        /// DependencyProperty for ActiveBooks
        /// </summary>
        public static readonly DependencyProperty ActiveBooksProperty =
            DependencyProperty.Register(
                nameof(ActiveBooks),
                typeof(Int32),
                typeof(BookListView),
                new PropertyMetadata(0)
            );

        /// <summary>
        /// Gets or sets the number of active Books.
        /// </summary>
        public Int32 ActiveBooks
        {
            get => (Int32)GetValue(ActiveBooksProperty);
            set => SetValue(ActiveBooksProperty, value);
        }

        /// <summary>
        /// DependencyProperty for the total number of Books.
        /// </summary>
        public static readonly DependencyProperty TotalBooksProperty =
            DependencyProperty.Register(
                nameof(TotalBooksCount),
                typeof(Int32),
                typeof(BookListView),
                new PropertyMetadata(0)
            );

        /// <summary>
        /// Gets or sets the number of Books.
        /// </summary>
        public Int32 TotalBooksCount
        {
            get => (Int32)GetValue(TotalBooksProperty);
            set => SetValue(TotalBooksProperty, value);
        }
        
        /// <summary>
        /// DependencyProperty for HideAbbreviation
        /// </summary>
        public static readonly DependencyProperty HideAbbreviationProperty =
            DependencyProperty.Register(
                nameof(HideAbbreviation),
                typeof(Boolean),
                typeof(BookListView),
                new PropertyMetadata(true)
            );

        /// <summary>
        /// Gets or sets if the abbreviations should be shown or hidden.
        /// </summary>
        public Boolean HideAbbreviation
        {
            // Defaults to true, so abbreviations are hidden unless this is set to false.
            get => (Boolean)GetValue(HideAbbreviationProperty);
            set => SetValue(HideAbbreviationProperty, value);
        }

        /// <summary>
        /// DependencyProperty for ScenarioAnalysisIsEnabled
        /// </summary>
        public static readonly DependencyProperty ScenarioAnalysisIsEnabledProperty =
            DependencyProperty.Register(
                nameof(ScenarioAnalysisIsEnabled),
                typeof(Boolean),
                typeof(BookListView),
                new PropertyMetadata(true)
            );

        /// <summary>
        /// Gets or sets if the Scenario Analysis is Enabled or not.
        /// </summary>
        public Boolean ScenarioAnalysisIsEnabled
        {
            get => (Boolean)GetValue(ScenarioAnalysisIsEnabledProperty);
            set => SetValue(ScenarioAnalysisIsEnabledProperty, value);
        }

        /// <summary>
        /// DependencyProperty for ScenarioAnalysisVisibility
        /// </summary>
        public static readonly DependencyProperty ScenarioAnalysisVisibilityProperty =
            DependencyProperty.Register(
                nameof(ScenarioAnalysisVisibility),
                typeof(Visibility),
                typeof(BookListView),
                new PropertyMetadata(Visibility.Visible)
            );

        /// <summary>
        /// Gets or sets if the Scenario Analysis is Visible or not.
        /// </summary>
        public Visibility ScenarioAnalysisVisibility
        {
            get => (Visibility)GetValue(ScenarioAnalysisVisibilityProperty);
            set => SetValue(ScenarioAnalysisVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the confirm add handler.
        /// </summary>
        public Func<IBook> ConfirmAddHandler { get; set; }

        /// <summary>
        /// DependencyProperty for the custom confirm copy handler.
        /// </summary>
        public static readonly DependencyProperty ConfirmCopyHandlerProperty =
            DependencyProperty.Register(
                nameof(ConfirmCopyHandler),
                typeof(Func<IBook, IBook>),
                typeof(BookListView),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// DependencyProperty for the custom post Copy action.
        /// </summary>
        public static readonly DependencyProperty PostCopyActionProperty =
            DependencyProperty.Register(
                nameof(PostCopyAction),
                typeof(Action<IBook, IBook>),
                typeof(BookListView),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// DependencyProperty for the custom post removal action.
        /// </summary>
        public static readonly DependencyProperty PostRemovalActionProperty =
            DependencyProperty.Register(
                nameof(PostRemovalAction),
                typeof(Action<IBook>),
                typeof(BookListView),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Gets or sets the check run on the selected file before it is imported.
        /// Returns true if this handler took over the file (e.g., converted it), which stops the import.
        /// </summary>
        public Func<String, Boolean> ImportModernizeCheckHandler { get; set; }

        /// <summary>
        /// Gets or sets the check on whether the import should proceed after selecting the Book(s).
        /// </summary>
        public Func<List<IBook>, Boolean> ImportBookCheckHandler { get; set; }

        /// <summary>
        /// Gets or sets the custom handler for copying a Book.
        /// </summary>
        public Func<IBook, IBook> ConfirmCopyHandler
        {
            get => (Func<IBook, IBook>)GetValue(ConfirmCopyHandlerProperty);
            set => SetValue(ConfirmCopyHandlerProperty, value);
        }

        /// <summary>
        /// Gets or sets the custom post copy action.
        /// </summary>
        public Action<IBook, IBook> PostCopyAction
        {
            get => (Action<IBook, IBook>)GetValue(PostCopyActionProperty);
            set => SetValue(PostCopyActionProperty, value);
        }

        /// <summary>
        /// Gets or sets the custom post removal action.
        /// </summary>
        public Action<IBook> PostRemovalAction
        {
            get => (Action<IBook>)GetValue(PostRemovalActionProperty);
            set => SetValue(PostRemovalActionProperty, value);
        }

        public BookListView()
        {
            // The view model is filled with design-time data only in the designer; at run time it
            // is assigned from outside.
            if (ZenmeTixApp.IsInDesignMode)
            {
                ViewModel = BookListViewModel.Create<DesignTime.DesignTimeBook>(
                    DesignTime.BookCollection,
                    DesignTime.PortfolioConfig
                );
            }

            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // view model
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                // item list
                this.OneWayBind(ViewModel, vm => vm.ItemViewModels, view => view.BookList.ItemsSource)
                    .DisposeWith(disposables);

                // max books
                this.Bind(ViewModel, vm => vm.MaxBooks, v => v.MaxBooks).DisposeWith(disposables);
                // The Max run displays the view's MaxBooks, which is bound two-way to the view
                // model, so setting either side updates the label.
                this.WhenAnyValue(x => x.MaxBooks).BindTo(this, x => x.MaxBooksRun.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActiveBooksCount, view => view.ActiveBooks).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TotalBooksCount, view => view.TotalBooksCount)
                    .DisposeWith(disposables);

                // add new book
                this.BindCommand(ViewModel, vm => vm.AddNewBook, view => view.AddBookButton).DisposeWith(disposables);
                // ImportSpecialButton's text comes from ImportSpecialButtonText through the XAML
                // binding, which defaults to an empty string.
                this.BindCommand(ViewModel, vm => vm.ImportSpecial, view => view.ImportSpecialButton)
                    .DisposeWith(disposables);

                // SelectNone and SelectAll Buttons
                SelectNoneButton.Events().Click
                    .Subscribe(isSelected =>
                    {
                        // Clearing every book's IsActive flag raises the no-active-books callout
                        // and disables the scenario options through ActiveBooksCount. The two
                        // buttons then swap, so only one of them is visible at a time.
                        foreach (var bookVM in ViewModel.ItemViewModels)
                        {
                            bookVM.Item.IsActive = false;
                        }

                        SelectAllButton.Visibility = Visibility.Visible;
                        SelectNoneButton.Visibility = Visibility.Collapsed;
                    })
                    .DisposeWith(disposables);
                SelectAllButton.Events().Click
                    .Subscribe(isSelected =>
                    {
                        // Mirrors Select None: activates every book and swaps back to showing
                        // Select None.
                        foreach (var bookVM in ViewModel.ItemViewModels)
                        {
                            bookVM.Item.IsActive = true;
                        }

                        SelectNoneButton.Visibility = Visibility.Visible;
                        SelectAllButton.Visibility = Visibility.Collapsed;
                    })
                    .DisposeWith(disposables);

                // import button text
                // (special case: DO NOT bind this to 'Content',
                //   because the button content can also be an image)
                this.WhenAnyValue(x => x.ImportButtonTextOverride)
                    .Where(x => !String.IsNullOrWhiteSpace(x))
                    .BindTo(this, x => x.ImportButton.Content)
                    .DisposeWith(disposables);

                // import command
                this.BindCommand(ViewModel, vm => vm.Import, view => view.ImportButton).DisposeWith(disposables);

                // hook into the import selection dialog
                var importInteractionDisposable = new SerialDisposable();
                // SerialDisposable keeps at most one handler registered. Assigning the handler for
                // a new view model disposes the one on the previous view model, and Finally clears
                // it when the subscription ends.
                this.WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .Do(vm => importInteractionDisposable.Disposable =
                        vm.ConfirmImportBooks.RegisterHandler(HandleConfirmImportBooks))
                    .Finally(importInteractionDisposable.Dispose)
                    .Subscribe().DisposeWith(disposables);

                // handle any error the import command throws
                this.WhenAnyObservable(x => x.ViewModel.Import.ThrownExceptions)
                    .Subscribe(HandleImportError)
                    .DisposeWith(disposables);

                // when a 'new book' is needed, handle the custom creation process.
                this.WhenAnyValue(x => x.ViewModel, x => x.ConfirmAddHandler,
                        (viewModel, handler) => new { viewModel, handler })
                    .Where(x => x.viewModel != null)
                    .Do(x =>
                    {
                        // A new handler registers each time the view model or ConfirmAddHandler
                        // changes, and older ones are not removed until deactivation. The filter
                        // only requires a view model; the book limit is not checked here.
                        x.viewModel.ConfirmNewBook
                            .RegisterHandler(context =>
                            {
                                // explicit handler
                                var result = ConfirmAddHandler?.Invoke();

                                // global handler
                                if (result == null)
                                {
                                    // Fallback when no ConfirmAddHandler is set or it returns
                                    // null. If the container gives back null too, adding a book
                                    // throws instead of adding a null book.
                                    result = ZenmeTixApp.Current.Container.Resolve<IBook>()
                                             ?? throw new InvalidOperationException(
                                                 "Need to define a ConfirmAddHandler or register an " +
                                                 "IBook constructor for this app.");
                                }

                                // just add it.
                                context.SetOutput(result);
                            })
                            .DisposeWith(disposables);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                // Shared by the scenario-mode push below and both column headers; Replay(1) with
                // RefCount gives every subscriber the current option right away, so a late
                // subscriber never misses it.
                var isSingleScenario = this.WhenAnyValue(x => x.ViewModel.Config.AggregationOption)
                    .Select(x => x == AggregationOptions.TreatSegmentsAsScenarios)
                    .Replay(1)
                    .RefCount();
                var isMultipleBooks = this.WhenAnyValue(x => x.ViewModel.ItemViewModels.Count)
                    .Select(x => x > 0)
                    .Replay(1)
                    .RefCount();
                // The selector ignores the book-count flag. That stream only makes the push to
                // each item view model run again when the item count changes, so newly added items
                // also get the current scenario mode.
                Observable.CombineLatest(isSingleScenario, isMultipleBooks, (a, b) => a)
                    .Do(x => { ViewModel.ItemViewModels.ForEach(vm => { vm.IsInScenarioMode = x; }); })
                    .Subscribe().DisposeWith(disposables);

                // handle setting up the format of the view.
                isSingleScenario
                    .Select(x => x ? Visibility.Visible : Visibility.Hidden)
                    .BindTo(this, x => x.ScenarioWeightingColumnHeader.Visibility)
                    .DisposeWith(disposables);
                isSingleScenario
                    .Select(x => x ? Visibility.Visible : Visibility.Hidden)
                    .BindTo(this, x => x.NormalizedProbabilityColumnHeader.Visibility)
                    .DisposeWith(disposables);

                // if we aren't allowing 2+ books for scenarios, prevent the Aggregation Options.
                var shouldAllowScenarios = this.WhenAnyValue(x => x.ScenarioAnalysisIsEnabled,
                                              x => x.ViewModel.ActiveBooksCount,
                                              (a, b) => a && b > 1)
                    .Replay(1).RefCount();
                // Runs each time a view model is assigned. When shouldAllowScenarios is false, any
                // non-Aggregate option in its Config is reset to Aggregate.
                this.WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .WithLatestFromFixed(shouldAllowScenarios, (vm, enabled) => new {vm, enabled})
                    .Do(x =>
                    {
                        // only reset it to 'Aggregate' if we're currently in another mode.
                        if (!x.enabled && x.vm.Config != null && x.vm.Config.AggregationOption != AggregationOptions.Aggregate)
                        {
                            x.vm.Config.AggregationOption = AggregationOptions.Aggregate;
                        }
                    })
                    .Subscribe()
                    .DisposeWith(disposables);
                shouldAllowScenarios
                    .BindTo(this, x => x.TreatSegmentsAsScenariosOption.IsEnabled)
                    .DisposeWith(disposables);
                shouldAllowScenarios
                    .BindTo(this, x => x.TreatSegmentsAsSensitivitiesOption.IsEnabled)
                    .DisposeWith(disposables);
                // When scenarios are not allowed, the callout stays visible but dims to 0.26
                // opacity instead of being hidden.
                shouldAllowScenarios
                    .Select(x => x ? 1 : 0.26)
                    .BindTo(this, x => x.ScenariosCallout.Opacity)
                    .DisposeWith(disposables);

                // if not enabled, set the option back to "Aggregate".
                shouldAllowScenarios
                    .WhereFalse()
                    .Do(a => { CalculateAggregateOption.IsChecked = true; })
                    .Subscribe().DisposeWith(disposables);

                // the scenario options follow the scenario analysis visibility.
                var scenarioVisibility = this.WhenAnyValue(x => x.ScenarioAnalysisVisibility)
                    .Replay(1).RefCount();

                scenarioVisibility
                    .BindTo(this, x => x.TreatSegmentsAsScenariosOption.Visibility)
                    .DisposeWith(disposables);
                scenarioVisibility
                    .BindTo(this, x => x.TreatSegmentsAsSensitivitiesOption.Visibility)
                    .DisposeWith(disposables);
                scenarioVisibility
                    .BindTo(this, x => x.ScenariosCallout.Visibility)
                    .DisposeWith(disposables);

                // configuration
                this.WhenAnyValue(x => x.ViewModel.Config)
                    .WhereNotNull()
                    .Subscribe(config =>
                    {
                        // A new helper is built each time Config changes. Its binding goes into
                        // the activation disposables, so bindings for earlier configs stay alive
                        // until the view deactivates.
                        var helper = new RadioButtonHelper<AggregationOptions>();
                        helper.Register(CalculateAggregateOption, AggregationOptions.Aggregate);
                        helper.Register(TreatSegmentsAsSensitivitiesOption, AggregationOptions.TreatSegmentsAsSensitivities);
                        helper.Register(TreatSegmentsAsScenariosOption, AggregationOptions.TreatSegmentsAsScenarios);

                        // Two-way: changes to config.AggregationOption check the matching radio
                        // button, and checking a button writes its option back to config.
                        helper.Bind(config.Changed(x => x.AggregationOption), 
                            opt => config.AggregationOption = opt)
                            .DisposeWith(disposables);
                    })
                    .DisposeWith(disposables);

                // The warning shows when zero books are active and collapses once at least one is.
                this.OneWayBind(ViewModel, vm => vm.ActiveBooksCount, view => view.NoActiveBooksErrorCallout.Visibility,
                        x => x < 1 ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // invalidate the computations, if that command is
                //   available.
                this.WhenAnyValue(x => x.ViewModel.InvalidateWeights)
                    .WhereNotNull()
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.InvalidateWeights)
                    .DisposeWith(disposables);
            });
        }

        private IObservable<Unit> HandleConfirmImportBooks(
            IInteractionContext<Unit, IEnumerable<IBook>> context)
        {
            // first get the path.
        	var importPath = ZenmeTixApp.GetLoadFilePath();
            // A cancelled or empty path gives an empty sequence, so the import finishes with no
            // books instead of erroring.
            if (String.IsNullOrWhiteSpace(importPath))
            {
                // invalid path
                context.SetOutput(Enumerable.Empty<IBook>());
                return Observable.Return(Unit.Default);
            }

            // ImportModernizeCheckHandler is called with no null check, so it must be set before
            // Import is used. If it returns true, no output is set on the interaction.
            var converted = ImportModernizeCheckHandler(importPath);
            if (converted)
            {
                // stop the process. the import handler will take care of any reloading.
                return Observable.Return(Unit.Default);
            }

            // load the file and any book inside it.
            var portfolio = ZenmeTixApp.Current.Portfolios.Load.FromFile(importPath);
            // A file with exactly one book skips the selection dialog and imports that book with
            // no ImportBookCheckHandler call. Zero books or more than one opens the dialog.
            if (portfolio.Data.Books.Count() == 1)
            {
                // single. assume we take it and run.
                context.SetOutput(portfolio.Data.Books.Select(x => x));
                return Observable.Return(Unit.Default);
            }

            // multiple books. let the user pick the ones to import.
            var view = new ImportDialogView(portfolio.Data.Books.Select(x => x));

            return DialogHelpers.ShowViewInModal<ImportDialogViewModel, IEnumerable<IBook>>(
                    this, view, DialogHelpers.DialogIdentifierSearchStrategy.LowestLevel, x => x.Cancel, x => x.Import)
                .Do(x =>
                {
                    // still need to validate the individual books.
                    var itemsList = x.ToList();
                    // ImportBookCheckHandler must be set when the dialog returns books. If it
                    // returns false, no output is set, so nothing from the dialog is imported.
                    if(ImportBookCheckHandler(itemsList))
                    {
                        context.SetOutput(x);
                    }
                })
                .Select(_ => Unit.Default);
        }

        /// <summary>
        /// Handles every exception from the Import command with one generic message; the exception
        /// itself is not shown to the user.
        /// </summary>
        private void HandleImportError(Exception exception)
        {
            MessageBox.Show(
                String.IsNullOrEmpty(ImportErrorMessageOverride) ? DefaultImportErrorMessage : ImportErrorMessageOverride,
                "Import Error");
        }
    }
}
