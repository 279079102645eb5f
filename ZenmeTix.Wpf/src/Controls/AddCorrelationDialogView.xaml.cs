/*
 * Runs the dialog for adding a correlation to a probabilistic input by binding a view model's
 * title, choices, selection and commands to the XAML controls. All bindings are created inside
 * WhenActivated and are disposed when the view deactivates. The chooser and the no-correlations
 * warning are shown in turn, depending on whether the view model offers any allowed pairs.
 */
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for AddCorrelationDialogView.xaml
    /// </summary>
    public partial class AddCorrelationDialogView : AddCorrelationDialogViewBase
    {
        #region Constructors
        /// <summary>
        /// Wraps the input's view model in a new dialog view model; no provider is passed, so the
        /// view model falls back to NoAllowedCorrelationProvider.Instance.
        /// </summary>
        public AddCorrelationDialogView(ProbabilisticInput probabilisticInput) 
            : this(new AddCorrelationDialogViewModel(probabilisticInput.ViewModel))
        {
        }

        public AddCorrelationDialogView(AddCorrelationDialogViewModel viewModel)
        {
            this.InitializeComponent();

            // A null view model throws here, before any binding is set up.
            this.ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            this.WhenActivated(disposables =>
            {
                // Sets DataContext to the current view model so that bindings written in the XAML
                // resolve against it too.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Title holds a raw property path, so it is converted to the parameter's display
                // name; the label gets null when no info is found.
                this.OneWayBind(this.ViewModel, vm => vm.Title, v => v.PrimaryVariableText.Text, x => ParameterService.Current.TryGetInfo(x).Item2?.DisplayName)
                    .DisposeWith(disposables);

                // Maps each allowed pair to its display name in list order, so a chooser index
                // equals an AllowedPairs index, which CreateCorrelatedPair depends on.
                this.OneWayBind(this.ViewModel, 
                    vm => vm.AllowedPairs, 
                    v => v.CorrelatedVariableChooser.ItemsSource, 
                    x => x.Select(y => ParameterService.Current.TryGetInfo(y.dataPath).Item2?.DisplayName))
                    .DisposeWith(disposables);

                // This is a two-way binding: picking an item writes its index back to Selection.
                this.Bind(this.ViewModel, 
                    vm => vm.Selection, 
                    v => v.CorrelatedVariableChooser.SelectedIndex)
                    .DisposeWith(disposables);
    
                // This and the next binding use opposite tests on the same count, so exactly one
                // of the chooser and the warning is visible.
                this.OneWayBind(this.ViewModel,
                    vm => vm.AllowedPairs,
                    v => v.CorrelatedVariableChooser.Visibility,
                    x => x.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel,
                    vm => vm.AllowedPairs,
                    v => v.NoAvailableCorrelationsWarning.Visibility,
                    x => x.Count < 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel,
                    vm => vm.Commit,
                    v => v.CommitButton)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel,
                    vm => vm.Cancel,
                    v => v.CancelButton)
                    .DisposeWith(disposables);
            });
        }
        #endregion
    }
}
