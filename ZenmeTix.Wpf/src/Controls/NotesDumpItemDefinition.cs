/*
 * Immutable pair of a lookup key and a context label, from which one notes item is built.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class NotesDumpItemDefinition
    {
        public string Lookup { get; }

        public string Context { get; }

        public NotesDumpItemDefinition(string lookup, string context)
        {
            Lookup = lookup;
            Context = context;
        }
    }
}
