/*
 * Shows the note of an associated notes button as a callout. It collapses the callout when there
 * is no note, mirrors the note's text, and sends the edit link's clicks to that button's edit
 * command. All three subscriptions exist only while the control is activated.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for NoteButtonInfobox.xaml
    /// </summary>
    public partial class NoteButtonInfobox : UserControl
        , IViewFor
    {
        public static readonly DependencyProperty NotesButtonProperty =
            DependencyProperty.Register(nameof(NotesButton), typeof(NotesButton), typeof(NoteButtonInfobox));

        public NotesButton NotesButton
        {
            get { return (NotesButton)GetValue(NotesButtonProperty); }
            set { SetValue(NotesButtonProperty, value); }
        }

        public NoteButtonInfobox()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // A null note collapses the whole callout instead of showing an empty text block.
                d(this.WhenAnyValue(x => x.NotesButton.ViewModel.Note)
                    .Select(x => x == null ? Visibility.Collapsed : Visibility.Visible)
                    .BindTo(this, v => v.NoteCallout.Visibility));

                d(this.WhenAnyValue(x => x.NotesButton.ViewModel.Note)
                    .Select(x => x?.Text)
                    .BindTo(this, v => v.NoteText.Text));

                // Each click is turned into a Unit and invokes EditNote on whatever view model
                // NotesButton holds at that moment.
                d(EditNotesLink.Events().Click.ToUnit()
                    .InvokeCommand(this, x => x.NotesButton.ViewModel.EditNote));
            });
        }

        /// <summary>
        /// Returns null and ignores assignments; all bindings here go through NotesButton instead.
        /// </summary>
        public object ViewModel { get => null; set { } }
    }
}
