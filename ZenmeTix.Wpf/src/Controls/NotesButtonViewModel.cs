/*
 * Holds the note found in an IHasNotes collection under a Lookup key, with commands to load, edit
 * and remove it, all guarded by one shared condition.
 */
namespace ZenmeTix.Wpf.Controls {
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using ReactiveUI;

    public class NotesButtonViewModel : ReactiveObject {

        private IHasNotes _NotesHaver;
        public IHasNotes NotesHaver {
            get { return this._NotesHaver; }
            set { this.RaiseAndSetIfChanged(ref this._NotesHaver, value); }
        }

        private string _Lookup;
        public string Lookup {
            get { return this._Lookup; }
            set { this.RaiseAndSetIfChanged(ref this._Lookup, value); }
        }

        private INote _Note;
        public INote Note {
            get { return _Note; }
            set {
                this.RaiseAndSetIfChanged(ref _Note, value);
            }
        }

        public NotesButtonViewModel() {
            // All three commands share this guard: Lookup must be non-blank and NotesHaver must be
            // set with a non-null Notes collection.
            var canDoStuff = this
                .WhenAnyValue(x => x.Lookup, x => x.NotesHaver)
                .Select(x => {
                    return !string.IsNullOrWhiteSpace(x.Item1) && x.Item2?.Notes != null;
                });
            
            this.DoNoteLookup = ReactiveCommand.CreateFromObservable(this.doNoteLookup, canDoStuff);
            // Each lookup result replaces Note, including a null result.
            this.DoNoteLookup.Subscribe(x => this.Note = x);

            // Does nothing itself; the view subscribes to its executions to open the editor.
            this.EditNote = ReactiveCommand.Create(RxUiHelpers.NoOp, canExecute: canDoStuff);

            this.RemoveNote = ReactiveCommand.CreateFromObservable(this.removeNote, canExecute: canDoStuff);
            this.RemoveNote.Subscribe(_ => this.Note = null);
        }

        public ReactiveCommand<Unit, Unit> EditNote { get; }

        public ReactiveCommand<Unit, INote> DoNoteLookup { get; }
        private IObservable<INote> doNoteLookup() {
            // The indexer is evaluated when the command executes, so the key and collection in use
            // at that moment decide the result.
            return Observable.Return(this.NotesHaver.Notes[this.Lookup]);
        }

        public ReactiveCommand<Unit, Unit> RemoveNote { get; }
        private IObservable<Unit> removeNote() {
            // Removes the currently held note, which may be null if no lookup has run, then the
            // subscription above clears Note.
            this.NotesHaver.Notes.Remove(this.Note);
            return Observable.Return(Unit.Default);
        }
    }
}
