/*
 * Holds the editing state for one note identified by a lookup key inside a notes holder. The
 * lookup-or-create command reads the stored note, keeps it as the original, and publishes a copy,
 * or a new note, as the working copy. Commit writes that working copy back under the same key, and
 * Cancel emits the saved original. Text edits, after a throttle delay, stamp a modification time
 * and clear the committed flag, so Commit becomes available again. The lookup must run before
 * Commit, because Commit dereferences WorkingCopy.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Provides a view model for a note that can be acted upon by the NoteEditView
    /// </summary>
    public class NoteEditViewModel : ReactiveObject
    {

        #region Saved Note
        /// <summary>
        /// Note found at lookup time, or null if none existed; Cancel emits this value unchanged.
        /// </summary>
        private INote _original;
        #endregion Saved Note
        #region Working Note Copy
        /// <summary>
        /// Filled only from non-null results of DoNoteLookupOrCreate; stays null until that command
        /// has run.
        /// </summary>
        private readonly ObservableAsPropertyHelper<INote> _WorkingCopy;
        public INote WorkingCopy => _WorkingCopy.Value;
        #endregion Working Note Copy

        #region IsCommitted Flag
        /// <summary>
        /// Set by Commit and cleared by the next throttled text edit; while true, Commit is
        /// disabled.
        /// </summary>
        private bool _IsCommitted;
        public bool IsCommitted
        {
            get => _IsCommitted;
            set { this.RaiseAndSetIfChanged(ref _IsCommitted, value); }
        }
        #endregion IsCommitted Flag

        #region NotesHaver
        private IHasNotes _NotesHaver;
        public IHasNotes NotesHaver
        {
            get => _NotesHaver;
            set { this.RaiseAndSetIfChanged(ref _NotesHaver, value); }
        }
        #endregion

        #region Lookup
        private string _Lookup;
        public string Lookup
        {
            get => _Lookup;
            set { this.RaiseAndSetIfChanged(ref _Lookup, value); }
        }
        #endregion Lookup

        #region DisplayString
        private string _DisplayString;
        public string DisplayString
        {
            get => _DisplayString;
            set { this.RaiseAndSetIfChanged(ref _DisplayString, value); }
        }
        #endregion DisplayString

        public NoteEditViewModel(string lookup, IHasNotes notesHaver, string displayString)
        {
            Lookup = lookup;
            NotesHaver = notesHaver;
            DisplayString = displayString;
            IsCommitted = false;

            // Lookup is enabled only for a non-blank key and a holder whose Notes collection is
            // non-null; for example, Lookup "  " keeps it disabled.
            var DoNoteLookupOrCreateEnabled = this.WhenAnyValue(x => x.Lookup, x => x.NotesHaver)
                .Select(x => !string.IsNullOrWhiteSpace(x.Item1)
                          && x.Item2?.Notes != null);

            #region DoNoteLookupOrCreate
            DoNoteLookupOrCreate =
                 ReactiveCommand.CreateFromObservable(doNoteLookupOrCreate,
                     DoNoteLookupOrCreateEnabled);

            // Null results are filtered out so that WorkingCopy never reverts to null. The false
            // argument subscribes at once instead of deferring until WorkingCopy is first read.
            DoNoteLookupOrCreate.Where(x => x != null).ToProperty(this, x => x.WorkingCopy, out _WorkingCopy, initialValue: null, false);
            #endregion

            // Example: text "Hi" with IsCommitted false enables Commit; after a commit,
            // IsCommitted is true and Commit stays disabled until an edit clears the flag.
            var CommitEnabled = this.WhenAnyValue(x => x.WorkingCopy.Text, x => x.IsCommitted)
                .Select(x => !string.IsNullOrWhiteSpace(x.Item1)
                          && !x.Item2);

            #region Commit
            Commit =
                ReactiveCommand.CreateFromObservable(commit,
                    CommitEnabled);
            #endregion

            #region Cancel
            Cancel = ReactiveCommand.CreateFromObservable(cancel);
            #endregion

            #region Remove
            // Only emits Unit; removing the note is left to whoever subscribes.
            Remove = ReactiveCommand.Create(() => Unit.Default);
            #endregion

            // Skip(1) drops the first emitted text, so only later changes count as edits. Throttle
            // waits for UiConstants.InputDelay without typing, and DistinctUntilChanged ignores a
            // settled value equal to the previous one.
            this.WhenAnyValue(x=>x.WorkingCopy.Text)
                .Skip(1)
                .Throttle(UiConstants.InputDelay, RxApp.MainThreadScheduler)
                .DistinctUntilChanged()
                .Subscribe(_ =>
                {
                    WorkingCopy.LastModifiedDate = DateTime.Now;
                    IsCommitted = false;
                });
        }

        /// <summary>
        /// Determines whether an existing note was found
        /// and if not, creates a new note
        /// </summary>
        public ReactiveCommand<Unit, INote> DoNoteLookupOrCreate { get; }
        /// <summary>
        /// Works on a Copy so that edits leave the stored note untouched until Commit. If the key
        /// has no note, a new Note built from Lookup becomes the working copy.
        /// </summary>
        private IObservable<INote> doNoteLookupOrCreate()
        {
            _original = NotesHaver.Notes[Lookup];
            var result = _original?.Copy();
            if(result == null)
            {
                result = new Note(Lookup);
            }
            return Observable.Return(result);
        }

        /// <summary>
        /// Cancels edit: returns the original note
        /// sent to the view
        /// </summary>
        public ReactiveCommand<Unit, INote> Cancel { get; }
        private IObservable<INote> cancel()
        {
            // May emit null when the lookup found no existing note.
            return Observable.Return(_original);
        }

        public ReactiveCommand<Unit, Unit> Remove { get; }

        /// <summary>
        /// Commits the new value to the notes holder, 
        /// returns new value just in case
        /// </summary>
        public ReactiveCommand<Unit, INote> Commit { get; }
        private IObservable<INote> commit()
        {
            // Stores the working copy object itself under Lookup and replaces any earlier entry;
            // the committed flag then disables Commit until the next edit.
            NotesHaver.Notes[Lookup] = WorkingCopy;
            IsCommitted = true;
            return Observable.Return(WorkingCopy);
        }

    }
}
