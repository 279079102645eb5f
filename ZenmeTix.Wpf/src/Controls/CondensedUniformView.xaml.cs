/*
 * Lets a user edit a uniform distribution's minimum and maximum limits in two text boxes. The view
 * model is required up front. Each activation rebinds DataContext, aligns the floating text box
 * hints to the right, and binds each limit to its text box with the caller's optional signals,
 * converters and validator. Everything set up during activation is disposed on deactivation.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Windows;
using ZenmeTix.Utility;
using System.Reactive.Disposables;
using static OxyPlot.Axes.Axis;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// A non-generic class that closes ReactiveUserControl over UniformViewModel, so the partial
    /// view below has a concrete base type.
    /// </summary>
    public class CondensedUniformViewBase : ReactiveUserControl<UniformViewModel>
    {

    }

    /// <summary>
    /// Interaction logic for CondensedUniformView.xaml
    /// </summary>
    public partial class CondensedUniformView : CondensedUniformViewBase, IDistributionParameterView
    {
        #region CTOR
        public CondensedUniformView(UniformViewModel viewModel
            , IObservable<Unit> propagateToSourceSignal = null
            , IObservable<bool> blockViewUpdatesSignal = null
            , object conversionHint = null
            , IBindingTypeConverter vmToViewConverterOverride = null
            , IBindingTypeConverter viewToVmConverterOverride = null
            , Validator<double> validator = null
            )
        {
            InitializeComponent();
            // The null check runs before WhenActivated, so the activation block never sees a null
            // view model.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            this.WhenActivated(disposables => 
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                // ViewModel is read when the view activates, and ReplaceNanWith gets that view
                // model's absolute limit for each text box. A view model assigned later is only
                // carried through to DataContext.
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum))
                    .DisposeWith(disposables);
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum))
                    .DisposeWith(disposables);
            });
        }
        #endregion
    }
}
