/*
 * Shows one side of a correlated pair as a chip labelled with the other parameter's short name and
 * the correlation coefficient rho. It hides itself when the pair is disabled and colours its icon
 * by whether rho is zero and whether the whole family of correlations validates. All bindings are
 * made inside WhenActivated and are disposed when the control deactivates. Every execution of the
 * view model's Edit command opens a modal editor on a copy of the view model, and a returned
 * result copies its Rho back.
 */
using DynamicData;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using ValidationResult = ZenmeTix.Utility.ValidationResult;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Closes the generic ReactiveUserControl over CorrelatedPairViewModel, giving XAML markup a
    /// non-generic base type it can name.
    /// </summary>
    public class CorrelatedPairDisplayViewBase : ReactiveUserControl<CorrelatedPairViewModel>
    { }

    /// <summary>
    /// Interaction logic for CorrelatedPairDisplayView.xaml
    /// </summary>
    public partial class CorrelatedPairDisplayView
    {
        // Using a DependencyProperty as the backing store for OwningParameterName.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OwningParameterNameProperty =
            DependencyProperty.Register(
                "OwningParameterName",
                typeof(string),
                typeof(CorrelatedPairDisplayView),
                new PropertyMetadata(String.Empty));

        /// <summary>
        /// Compared with the pair's SecondaryParameterInfo.CodeName to decide which side's name the
        /// chip shows; it defaults to an empty string.
        /// </summary>
        public string OwningParameterName
        {
            get => (string)GetValue(OwningParameterNameProperty);
            set => SetValue(OwningParameterNameProperty, value);
        }

        public CorrelatedPairDisplayView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Copies the view model into DataContext so the XAML bindings read the same object
                // the code behind binds to.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, view => view.DataContext)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.IsEnabled)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, view => view.Visibility)
                    .DisposeWith(disposables);

                // Re-renders when either the view model or Rho changes, and names the parameter
                // that is not the owner. For example, if the owner is the secondary parameter, the
                // primary name is shown. The format gives at least two and at most six decimals,
                // so 0.5 shows as "0.50" and 0.1234567 shows as "0.123457".
                this.WhenAnyValue(x => x.ViewModel, x => x.ViewModel.Rho, (vm, rho) => vm)
                    .WhereNotNull()
                    .Select(vm => vm.SecondaryParameterInfo.CodeName == OwningParameterName ?
                        $"{vm.PrimaryParameterInfo.ShortDisplayName}, r = {vm.Rho:0.00####}" :
                        $"{vm.SecondaryParameterInfo.ShortDisplayName}, r = {vm.Rho:0.00####}")
                    .BindTo(this, x => x.DisplayText.Text)
                    .DisposeWith(disposables);

                // Each UpdatePairs execution re-validates the whole correlation family. StartWith
                // supplies a successful first value so the CombineLatest streams below emit before
                // any update happens. Publish with RefCount shares one subscription among the
                // three consumers.
                IObservable<ValidationResult> correlatedPairsValidation =
                    this.WhenAnyObservable(x => x.ViewModel.CorrelationVm.UpdatePairs)
                        .Select(_ => ViewModel.CorrelationVm.Validate())
                        .StartWith(ValidationResult.Successful)
                        .Publish()
                        .RefCount();

                // A valid family adds no tooltip text; an invalid one adds a warning line.
                correlatedPairsValidation
                    .Select(x => x.Success ? "" : $"This family of correlations is not valid.{Environment.NewLine}")
                    .BindTo(this, x => x.ToolTipExtraText.Text)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Rho)
                    .CombineLatest(
                        correlatedPairsValidation,
                        (rho, validation) => (rho, validation))
                    .Select(tuple =>
                    {
                        // A rho within 1E-9 of zero counts as uncorrelated and is drawn greyed
                        // out.
                        if (MoreMath.AlmostEquals(tuple.rho, 0, 1E-9))
                        {
                            return (Brush)Brushes.Gray;
                        }
                        return findBrushOrDefault("PrimaryHueMidForegroundBrush", Brushes.White);
                    })
                    .BindTo(this, x => x.IconControl.Foreground)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Rho)
                    .CombineLatest(
                        correlatedPairsValidation,
                        (rho, validation) => (rho, validation))
                    .Select(tuple =>
                    {
                        // Zero rho gives a transparent background, a valid family gives the theme
                        // brush, and an invalid one gives the warning brush. For example, rho 0.3
                        // in an invalid family resolves to WarningBrush, or to Goldenrod if that
                        // resource is absent.
                        if (MoreMath.AlmostEquals(tuple.rho, 0, 1E-9))
                        {
                            return (Brush)Brushes.Transparent;
                        }
                        else if (tuple.validation.Success)
                        {
                            return (Brush)findBrushOrDefault("PrimaryHueMidBrush", Brushes.Black);
                        }
                        return (Brush)findBrushOrDefault("WarningBrush", Brushes.Goldenrod);
                    })
                    .BindTo(this, x => x.IconControl.Background)
                    .DisposeWith(disposables);

                // Since the actual DataContext.Edit command could be run from elsewhere (like DataTemplateForCorrelatedPairViewModelNode), we
                //   follow the command instead of the mouse click itself.
                this
                    .BindCommand(ViewModel, vm => vm.Edit, view => view.CorrelatedPairChip)
                    .DisposeWith(disposables);

                // SelectMany turns each Edit execution into the async dialog, and WhereNotNull
                // drops null results. ObserveOn moves to the UI thread before Rho, a bound
                // property, is written; only Rho is copied back.
                Observable
                    .SelectMany(this.WhenAnyObservable(view => view.ViewModel.Edit), _ => editAndReturnNewVm())
                    .WhereNotNull()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x => ViewModel.Rho = x.Rho)
                    .Subscribe()
                    .DisposeWith(disposables);

                // Whenever the UpdatePairs command property emits, including its first value on
                // activation, that command is invoked with a null argument.
                this.WhenAnyValue(x => x.ViewModel.CorrelationVm.UpdatePairs)
                    .Select(_ => default(IEnumerable<CorrelatedPairViewModel>))
                    .InvokeCommand(this, x => x.ViewModel.CorrelationVm.UpdatePairs)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Looks the name up in application resources and falls back when the key is missing or
        /// does not hold a Brush.
        /// </summary>
        Brush findBrushOrDefault(string name, Brush defaultBrush)
        {
            if (Application.Current.TryFindResource(name) is Brush brush)
            {
                return brush;
            }

            return defaultBrush;
        }

        async System.Threading.Tasks.Task<CorrelatedPairViewModel> editAndReturnNewVm()
        {
            // The editor works on ViewModel.Copy(), so the bound view model stays unchanged until
            // the constructor applies the returned Rho; the two selectors pass the editor's Cancel
            // and Commit members to the dialog helper.
            return await DialogHelpers.ShowViewInModal(
                this,
                new CorrelatedPairEditView(ViewModel.Copy()), // new editor view with a copied view model
                DialogHelpers.DialogIdentifierSearchStrategy.LowestLevel,
                x => x.Cancel,
                x => x.Commit);
        }
    }
}
