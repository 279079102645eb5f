/*
 * Builds one item view model per notes definition and refreshes all of them when the owner's notes
 * change. Changes to Notes are throttled and then run Invalidate, which executes each item's
 * Invalidate command and, through the item views, reloads every displayed note.
 */
using System;
using ReactiveUI;
using System.Linq;
using System.Collections.Generic;
using ReactiveUI.Legacy;
using System.Reactive;
using System.Reactive.Linq;
using ZenmeTix.Extensions;

namespace ZenmeTix.Wpf.Controls
{
    public class NotesDumpViewModel : ReactiveObject
    {
        IHasNotes _NotesHaver;
        public IHasNotes NotesHaver
        {
            get { return _NotesHaver; }
            set { this.RaiseAndSetIfChanged(ref _NotesHaver, value); }
        }

        string _EntityName;
        public string EntityName { get => _EntityName; set => this.RaiseAndSetIfChanged(ref _EntityName, value); }

        readonly ReactiveUI.Legacy.ReactiveList<NotesDumpItemDefinition> Definitions;

        public IReactiveDerivedList<NotesDumpItemViewModel> ItemVms { get; }

        public ReactiveCommand<Unit, Unit> Invalidate { get; }

        public NotesDumpViewModel(IHasNotes notesHaver, IEnumerable<NotesDumpItemDefinition> definitions = null)
        {
            NotesHaver = notesHaver;

            // A ReactiveList passed in is kept rather than copied, so later adds and removes on it
            // show up in ItemVms through the derived collection.
            if (definitions is ReactiveUI.Legacy.ReactiveList<NotesDumpItemDefinition> rDefs)
                Definitions = rDefs;
            else
                Definitions = new ReactiveUI.Legacy.ReactiveList<NotesDumpItemDefinition>(definitions);

            ItemVms = Definitions.CreateDerivedCollection(x =>
            {
                // Uses the constructor's notesHaver, so setting the NotesHaver property later does
                // not change the owner of existing items.
                return new NotesDumpItemViewModel(x.Lookup, notesHaver, x.Context);
            });

            Invalidate = ReactiveCommand.Create(() =>
            {
                ItemVms.ForEach(x => x.Invalidate.Execute(Unit.Default).Subscribe());
            });

            this
                .WhenAnyValue(x => x.NotesHaver)
                .WhereNotNull()
                .Subscribe(x =>
                {
                    x
                        .Notes
                        .Changed
                        .Throttle(UiConstants.InputDelay, RxApp.MainThreadScheduler)
                        .ToUnit()
                        .InvokeCommand(Invalidate);
                });
        }
    }
}
