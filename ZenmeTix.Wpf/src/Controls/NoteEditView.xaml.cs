/*
 * Edit form for a single note, driven by a NoteEditViewModel. On activation it binds the note body
 * two ways, shows the last-modified date only when one is set, and wires the save, cancel and
 * delete controls to the view model's commands. It also starts the view model's lookup-or-create
 * command automatically, so the form loads a note without any user action. Every subscription is
 * disposed on deactivation.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for NoteEditView.xaml
    /// </summary>
    public partial class NoteEditView : UserControl
        , IViewFor<NoteEditViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(NoteEditViewModel), typeof(NoteEditView));

        public NoteEditViewModel ViewModel
        {
            get { return (NoteEditViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (NoteEditViewModel)value; }
        }

        public NoteEditView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Copies the ReactiveUI view model into DataContext so that any XAML bindings see
                // the same object.
                d(this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext));

                // Two-way binding: typing in BodyInput writes straight into the working copy's
                // Text, which drives the view model's Commit enablement and its modified-date
                // stamping.
                d(this.Bind(ViewModel,
                    vm => vm.WorkingCopy.Text,
                    x => x.BodyInput.Text));

                d(this.OneWayBind(ViewModel,
                    vm => vm.WorkingCopy.LastModifiedDate,
                    v => v.LastModifiedDateLabel.Text));

                // A DateTime.MinValue date, such as a default value, collapses the container; any
                // later date makes it visible.
                d(this.OneWayBind(ViewModel,
                    vm => vm.WorkingCopy.LastModifiedDate,
                    v => v.LastModifiedContainer.Visibility,
                    x => x > DateTime.MinValue ? Visibility.Visible : Visibility.Collapsed));

                // Waits for the lookup command's CanExecute to turn true, then FirstAsync takes
                // only that first true value. The lookup therefore runs once per activation, as
                // soon as a non-blank Lookup and a notes holder with Notes are present. Later
                // CanExecute changes do not trigger it again.
                d(this.WhenAnyObservable(x => x.ViewModel.DoNoteLookupOrCreate.CanExecute)
                          .Where(x => x)
                          .FirstAsync()
                          .ToUnit()
                          .InvokeCommand(this, x => x.ViewModel.DoNoteLookupOrCreate));

                // Binds to the button's default command handling, so SaveAndCloseButton is enabled
                // only when Commit's CanExecute is true.
                d(this.BindCommand(ViewModel,
                    vm => vm.Commit,
                    v => v.SaveAndCloseButton));

                // Hyperlinks need the event named explicitly; here Click invokes Cancel.
                d(this.BindCommand(ViewModel,
                    vm => vm.Cancel,
                    v => v.CancelLink,
                    nameof(Hyperlink.Click)));

                // Delete link fires Remove, which only emits a Unit and changes no data itself.
                d(this.BindCommand(ViewModel,
                    vm => vm.Remove,
                    v => v.DeleteLink,
                    nameof(Hyperlink.Click)));

                d(this.OneWayBind(ViewModel,
                    vm => vm.DisplayString,
                    v => v.ContextHeading.Text));
            });
        }
    }
}
