/*
 * Holds the lookup key, notes owner and context label for one notes item as change-notifying
 * properties, plus an Invalidate command. The command only returns Unit; the execution itself is
 * the signal, which NotesDumpItemView subscribes to so that it reruns the note lookup.
 */
using ReactiveUI;
using System.Reactive;
using Newtonsoft.Json;
using System.Reactive.Linq;
using System.Collections.Immutable;

#pragma warning disable

namespace ZenmeTix.Wpf.Controls
{
    public class NotesDumpItemViewModel : ReactiveObject
    {
        IHasNotes _NotesHaver;
        public IHasNotes NotesHaver
        {
            get { return _NotesHaver; }
            set { this.RaiseAndSetIfChanged(ref _NotesHaver, value); }
        }

        string _Lookup;
        public string Lookup
        {
            get { return _Lookup; }
            set { this.RaiseAndSetIfChanged(ref _Lookup, value); }
        }

        string _DisplayString;
        public string Context
        {
            get { return _DisplayString; }
            set { this.RaiseAndSetIfChanged(ref _DisplayString, value); }
        }

        public ReactiveCommand<Unit, Unit> Invalidate { get; }

        public NotesDumpItemViewModel(string lookup, IHasNotes notesHaver, string context)
        {
            Lookup = lookup;
            NotesHaver = notesHaver;
            Context = context;

            Invalidate = ReactiveCommand.Create(() => Unit.Default);
        }
    }
}
