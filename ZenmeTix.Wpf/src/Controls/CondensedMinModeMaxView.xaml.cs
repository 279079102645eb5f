/*
 * Hosts a compact editor for a WithMinModeMaxViewModel's minimum, mode and maximum, each bound to
 * its own text box. The constructor assigns the view model at once, but every binding is made only
 * when the control activates and is disposed with that activation's disposables, so bindings are
 * rebuilt on each activation. All three inputs share the same signals, conversion hint and
 * converter overrides. Only the validator differs: the outer two inputs get it wrapped by
 * ReplaceNanWith with the parameters' absolute bounds.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZenmeTix.Utility;
using static ZenmeTix.Utility.ValidationExt;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for CondensedMinModeMaxView.xaml
    /// </summary>
    public partial class CondensedMinModeMaxView : CondensedMinModeMaxViewBase, IDistributionParameterView
    {
        public CondensedMinModeMaxView
            ( WithMinModeMaxViewModel viewModel
            , IObservable<Unit>? propagateToSourceSignal = null
            , IObservable<bool>? blockViewUpdatesSignal = null
            , object? conversionHint = null
            , IBindingTypeConverter? vmToViewConverterOverride = null
            , IBindingTypeConverter? viewToVmConverterOverride = null
            , Validator<double>? validator = null
            )
        {
            // Creates the named text boxes (MinimumInput, ModeInput, MaximumInput) that the
            // activation bindings target.
            InitializeComponent();
            ViewModel = viewModel;
            this.WhenActivated(disposables =>{
                // Keeps DataContext equal to ViewModel, so XAML bindings follow any later
                // replacement of the view model.
                this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);

                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                // The bound handed to ReplaceNanWith is read from the parameters each time the
                // view activates, not once at construction.
                this.BindTextInput
                    ( ViewModel, vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text
                    , propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride
                    , validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum)
                    )
                    .DisposeWith(disposables);

                // The mode input takes the validator unchanged, with no bound substituted.
                this.BindTextInput
                    ( ViewModel, vm => vm.DistributionParameters.Likeliest, view => view.ModeInput.Text
                    , propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride
                    , validator
                    )
                    .DisposeWith(disposables);

                this.BindTextInput
                    ( ViewModel, vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text
                    , propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride
                    , validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum)
                    )
                    .DisposeWith(disposables);
            });
        }
    }
}
