/*
 * A reactive list of notes that can be addressed by Context: reading returns the first match or
 * null, and writing replaces that note in place or appends a new one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZenmeTix.ReactiveList;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix
{
  /// <summary>
  /// Each item is serialized with its type name so that concrete INote types survive
  /// deserialization.
  /// </summary>
  [JsonArray(ItemTypeNameHandling = TypeNameHandling.Objects)]
  [DebuggerTypeProxy(typeof(NoteCollectionDebugView))]
  public class NoteCollection : ZenmetixReactiveList<INote>, INoteCollection
  {
    public NoteCollection() {}
    public NoteCollection(IEnumerable<INote> initialContents) : base(initialContents) {}

    public INote this[string context]
    {
      // The comparison is ordinal and case-sensitive, and a null key matches a note whose Context
      // is null.
      get => this.FirstOrDefault(x => string.Equals(x.Context, context));
      set
      {
        var existing = this[context];
        if (existing != null)
        {
          replaceItem(existing, value);
        }
        else
        {
          Add(value);
        }
      }
    }

    void replaceItem(INote toRemove, INote toInsert)
    {
      // The index is taken before Remove shifts the later items, so the replacement keeps the old
      // position.
      int index = IndexOf(toRemove);

      Remove(toRemove);
      Insert(index, toInsert);
    }

    public INoteCollection Copy()
    {
      return new NoteCollection(this.Select(x => x.Copy()));
    }

    internal class NoteCollectionDebugView
    {
      public NoteCollectionDebugView(NoteCollection noteCollection)
      {
        this.noteCollection = noteCollection;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
      public List<INote> Items => noteCollection.ToList();

      readonly NoteCollection noteCollection;
    }
  }
}
