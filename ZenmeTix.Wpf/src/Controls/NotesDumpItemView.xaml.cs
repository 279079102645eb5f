/*
 * Shows one note entry: a heading from the item view model's Context, the note's text and
 * last-modified date read from the embedded NotesButton's view model, and visibility switches for
 * the body, a no-content message and the date area. The item view model's Lookup, NotesHaver and
 * Context are pushed into NotesButton. Each execution of the item's Invalidate command triggers
 * the button's DoNoteLookup command, so an invalidation reloads the note shown here.
 */
using System;
using ReactiveUI;
using System.Linq;
using System.Windows;
using ReactiveUI.Legacy;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for NotesDumpItemView
    /// </summary>
    public partial class NotesDumpItemView : IViewFor<NotesDumpItemViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty
            = DependencyProperty.Register(nameof(ViewModel),
                                          typeof(NotesDumpItemViewModel),
                                          typeof(NotesDumpItemView), new PropertyMetadata());

        public NotesDumpItemViewModel ViewModel { get => (NotesDumpItemViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NotesDumpItemViewModel)value; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotesDumpItemView"/> class.
        /// </summary>
        public NotesDumpItemView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Context, v => v.HeadingTextBlock.Text));

                // NotesButton.ViewModel is read once here, so these two bindings follow Note on
                // that one instance, while the visibility streams below re-track the view model
                // through WhenAnyValue.
                d(this.NotesButton.ViewModel
                    .WhenAnyValue(x => x.Note.Text)
                    .BindTo(this, x => x.BodyTextBlock.Text));
                d(this.NotesButton.ViewModel
                    .WhenAnyValue(x => x.Note.LastModifiedDate)
                    .BindTo(this, x => x.LastModifiedDateLabel.Text));

                // Switch drops the subscription to the previous note's Text whenever Note is
                // replaced. Example: a null note gives false, and text of "  " gives false, so the
                // body is collapsed and the no-content message is shown.
                var showTextObs = this.WhenAnyValue(x => x.NotesButton.ViewModel.Note)
                    .Select(note =>
                    {
                        if (note == null)
                            return Observable.Return(false);

                        return note.WhenAnyValue(x => x.Text)
                                    .Select(x => !string.IsNullOrWhiteSpace(x));
                    })
                    .Switch();

                d(showTextObs
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.BodyTextBlock.Visibility));
                d(showTextObs
                    .Select(x => x ? Visibility.Collapsed : Visibility.Visible)
                    .BindTo(this, x => x.NoContentTextBlock.Visibility));

                var showLastModifiedInfoObs = this.WhenAnyValue(x => x.NotesButton.ViewModel.Note)
                    .Select(note =>
                    {
                        if (note == null)
                            return Observable.Return(Visibility.Collapsed);

                        // An unset DateTime equals DateTime.MinValue, so a note that was never
                        // modified keeps the date area and its separator collapsed.
                        return note.WhenAnyValue(x => x.LastModifiedDate)
                            .Select(x => x > DateTime.MinValue ? Visibility.Visible : Visibility.Collapsed);
                    })
                    .Switch();

                d(showLastModifiedInfoObs
                    .BindTo(this, x => x.LastModifiedContainer.Visibility));
                d(showLastModifiedInfoObs
                    .BindTo(this, x => x.LastModifiedSeparator.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.Lookup, v => v.NotesButton.Lookup));
                d(this.OneWayBind(ViewModel, vm => vm.NotesHaver, v => v.NotesButton.NotesHaver));
                d(this.OneWayBind(ViewModel, vm => vm.Context, v => v.NotesButton.Context));

                // WhenAnyObservable follows the current ViewModel, so replacing the item view
                // model moves the subscription to the new item's Invalidate command.
                d(this.WhenAnyObservable(x => x.ViewModel.Invalidate)
                    .InvokeCommand(this, x => x.NotesButton.ViewModel.DoNoteLookup));
            });
        }
    }
}
