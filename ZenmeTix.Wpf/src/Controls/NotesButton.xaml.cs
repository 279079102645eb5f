/*
 * Shows a button whose icon tells whether a note is attached, and opens a note-editing dialog when
 * it is clicked. The control creates its own NotesButtonViewModel and, while active, copies its
 * Lookup and NotesHaver dependency properties into that view model. Clicking runs the view model's
 * EditNote command. This control reacts to that command by showing a NoteEditViewModel dialog and
 * wiring the dialog's Commit and Remove commands back to DoNoteLookup and RemoveNote. DoNoteLookup
 * also runs once by itself, the first time its guard allows, so the note loads as soon as both
 * inputs are set.
 */
namespace ZenmeTix.Wpf.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Reactive.Linq;
    using ReactiveUI;
    using System.Reactive;
    using ZenmeTix.Extensions;

    public partial class NotesButton : UserControl, IViewFor<NotesButtonViewModel>
    {
        public static readonly DependencyProperty LookupProperty = DependencyProperty.Register(nameof(Lookup), typeof(string), typeof(NotesButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty NotesHaverProperty = DependencyProperty.Register(nameof(NotesHaver), typeof(IHasNotes), typeof(NotesButton), new PropertyMetadata(null));

        /// <summary>
        /// NotesHaverName and Context are read only by buildDisplayString when the dialog opens;
        /// unlike Lookup and NotesHaver they are never copied into the view model.
        /// </summary>
        public static readonly DependencyProperty NotesHaverNameProperty = DependencyProperty.Register(nameof(NotesHaverName), typeof(string), typeof(NotesButton), new PropertyMetadata(null));

        public static readonly DependencyProperty ContextProperty = DependencyProperty.Register(nameof(Context), typeof(string), typeof(NotesButton), new PropertyMetadata(null));

        public static readonly DependencyProperty ButtonForegroundProperty = DependencyProperty.Register(nameof(ButtonForeground), typeof(Brush), typeof(NotesButton), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NotesButtonViewModel), typeof(NotesButton), new PropertyMetadata(null));

        public NotesButton() {
            InitializeComponent();
            // Each control owns a fresh view model, so all command guards and the loaded Note are
            // per button.
            this.ViewModel = new NotesButtonViewModel();

            this.WhenActivated(d => {
                // A null Note shows the outline attachment icon and any loaded note shows the
                // filled one, so the icon changes each time DoNoteLookup or RemoveNote sets Note.
                d(this.OneWayBind(this.ViewModel, vm => vm.Note, v => v.TheIcon.Kind, x => x == null ? MaterialDesignThemes.Wpf.PackIconKind.AttachmentOutline : MaterialDesignThemes.Wpf.PackIconKind.Attachment));

                d(CommandBinder.BindCommand(this, this.ViewModel, vm => vm.EditNote, v => v.TheButton));
                // EditNote is a no-op in the view model; its only effect is this subscription,
                // which opens the dialog on every execution.
                d(this.WhenAnyObservable(x => x.ViewModel.EditNote).Subscribe(_ => {
                    // The dialog title text is built at the moment of opening, so later changes to
                    // NotesHaverName or Context do not reach a dialog already shown.
                    var vm = new NoteEditViewModel(this.ViewModel.Lookup, this.ViewModel.NotesHaver, this.buildDisplayString());

                    DialogHelpers.ShowWindowedDialog<NoteEditViewModel, INote, INote, Unit>(
                        this,
                        vm,
                        "Edit Notes",
                        x => x.Cancel,
                        x => x.Commit,
                        x => x.Remove,
                        new WindowedDialogSettings {
                            ResizeMode = ResizeMode.CanResizeWithGrip, MinHeight = 300, MinWidth = 300
                        });
                    // The committed INote is discarded by ToUnit; instead the note is looked up
                    // again through the collection, so Note always reflects what NotesHaver.Notes
                    // holds under Lookup.
                    d(vm.Commit.ToUnit().InvokeCommand(this, x => x.ViewModel.DoNoteLookup));
                    // These subscriptions go into the activation's disposables, so they live until
                    // the control deactivates rather than until the dialog closes.
                    d(vm.Remove.ToUnit().InvokeCommand(this, x => x.ViewModel.RemoveNote));
                }));

                // FirstAsync waits for the first true CanExecute value, runs the lookup once and
                // then completes, loading the initial note as soon as Lookup is non-blank and
                // NotesHaver has a Notes collection.
                d(this.WhenAnyObservable(x => x.ViewModel.DoNoteLookup.CanExecute)
                    .FirstAsync(x => x)
                    .ToUnit()
                    .InvokeCommand(
                    this,
                    x => x.ViewModel.DoNoteLookup));
                
                // Dependency-property changes flow one way into the view model; changes made on
                // the view model side never update these properties.
                d(this.WhenAnyValue(x => x.Lookup)
                    .BindTo(this, x => x.ViewModel.Lookup));
                d(this.WhenAnyValue(x => x.NotesHaver)
                    .BindTo(this, x => x.ViewModel.NotesHaver));
            });
        }
        
        public string Lookup {
            get { return (string)GetValue(LookupProperty); }
            set { SetValue(LookupProperty, value); }
        }

        public IHasNotes NotesHaver {
            get { return (IHasNotes)GetValue(NotesHaverProperty); }
            set { SetValue(NotesHaverProperty, value); }
        }

        public string NotesHaverName {
            get { return (string)GetValue(NotesHaverNameProperty); }
            set { SetValue(NotesHaverNameProperty, value); }
        }

        public string Context {
            get { return (string)GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }

        public Brush ButtonForeground {
            get { return (Brush)GetValue(ButtonForegroundProperty); }
            set { SetValue(ButtonForegroundProperty, value); }
        }

        /// <summary>
        /// Null when no view model is set, otherwise whatever the last lookup or removal left.
        /// </summary>
        public INote Note => ViewModel?.Note;
        public NotesButtonViewModel ViewModel {
            get { return (NotesButtonViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        object IViewFor.ViewModel {
            get { return this.ViewModel; }
            // Assigning any object that is not a NotesButtonViewModel throws on the cast; null is
            // accepted.
            set { this.ViewModel = (NotesButtonViewModel)value; }
        }

        /// <summary>
        /// Whitespace-only values count as missing; for example name "Pump A" with context "Inlet"
        /// gives "Pump A: Inlet", name alone gives "Pump A", and neither gives an empty string.
        /// </summary>
        private string buildDisplayString() {
            var hasHaverName = !string.IsNullOrWhiteSpace(this.NotesHaverName);
            var hasContext = !string.IsNullOrWhiteSpace(this.Context);

            string displayString;
            if(hasHaverName && hasContext) {
                displayString = this.NotesHaverName + ": " + this.Context;
            }
            else if(hasHaverName && !hasContext) {
                displayString = this.NotesHaverName;
            }
            else if(!hasHaverName && hasContext) {
                displayString = this.Context;
            }
            else {
                displayString = string.Empty;
            }

            return displayString;
        }

    }
}
