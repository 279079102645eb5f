/*
 * Hosts any view model inside a MaterialDesign dialog: ModalDialogViewModel wraps the inner view
 * model, and ModalDialog shows it through its ViewHost and closes the enclosing DialogHost
 * whenever the supplied close signal fires.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows.Controls.Primitives;
using MaterialDesignThemes.Wpf;

namespace ZenmeTix.Wpf.Dialogs
{
    public class ModalDialogViewModel : ReactiveObject
    {
        object _InnerViewModel;
        public object InnerViewModel { get => _InnerViewModel; set => this.RaiseAndSetIfChanged(ref _InnerViewModel, value); }

        public ModalDialogViewModel(object innerViewModel)
        {
            InnerViewModel = innerViewModel;
        }
    }

    /// <summary>
    /// Interaction logic for ModalDialog.xaml
    /// </summary>
    public partial class ModalDialog : UserControl, IViewFor<ModalDialogViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ModalDialogViewModel), typeof(ModalDialog), new PropertyMetadata(default(ModalDialogViewModel)));
        public ModalDialogViewModel ViewModel
        {
            get => (ModalDialogViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ModalDialogViewModel)value;
        }

        public ModalDialog(object innerViewModel, IObservable<object> closeSignal)
        {
            InitializeComponent();
            ViewModel = new ModalDialogViewModel(innerViewModel);

            // Each value from closeSignal is passed as the command parameter, which DialogHost
            // returns as the dialog's result; executing against this control routes the command up
            // to the nearest DialogHost ancestor.
            closeSignal.Subscribe(x =>
            {
                DialogHost.CloseDialogCommand.Execute(x, this);
            });

            this.WhenActivated(d =>
            {
                // Keeps DataContext in step with ViewModel so XAML bindings see the wrapper, while
                // the two-way Bind pushes InnerViewModel into the ViewHost element and reflects
                // changes made there back into the wrapper.
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, d1 => d1.DataContext));
                d(this.Bind(ViewModel, vm => vm.InnerViewModel, v => v.ViewHost.ViewModel));
            });
        }
    }
}
