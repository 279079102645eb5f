using System;
using System.ComponentModel;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using INPCExtensions = ZenmeTix.Extensions.INotifyPropertyChangedExtensions;

namespace ZenmeTix
{
  /// <summary>
  /// Encapsulate a note for documentation purposes.
  /// </summary>
  public class Note : INote
  {
    /// <summary>
    /// Initializes a new blank <see cref="Note"/> object.
    /// </summary>
    public Note() : this(null) {}

    /// <summary>
    /// Initializes a new <see cref="Note"/> object given the context.
    /// </summary>
    /// <param name="context">The context.</param>
    public Note(string context) : this(context, null) { }

    /// <summary>
    /// Initializes a new <see cref="Note"/> object given the context and creation date.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="creationDate">The creation date.</param>
    [JsonConstructor]
    public Note(string context, DateTime? creationDate)
    {
      Context = context;
      // A null date, including one absent from JSON, falls back to the current local time.
      CreationDate = creationDate ?? DateTime.Now;
    }

    /// <summary>
    /// Gets and sets the context of what the <see cref="Note"/> is about.
    /// </summary>
    public string Context
    {
      get => _Context;
      // Changes go through MutateAndNotify so PropertyChanged listeners are told.
      set => INPCExtensions.MutateAndNotify(this, ref _Context, value, RaisePropertyChanged);
    }

    string _Context;

    /// <summary>
    /// Gets and sets the author of the <see cref="Note"/>.
    /// </summary>
    public string Author
    {
      get => _Author;
      set => INPCExtensions.MutateAndNotify(this, ref _Author, value, RaisePropertyChanged);
    }

    string _Author;

    /// <summary>
    /// Gets the date this <see cref="Note"/> was created.
    /// </summary>
    [JsonProperty]
    public DateTime CreationDate { get; }

    /// <summary>
    /// Gets or sets the last time this <see cref="Note"/> was modified.
    /// </summary>
    public DateTime LastModifiedDate
    {
      get => _LastModifiedDate;
      set => INPCExtensions.MutateAndNotify(this, ref _LastModifiedDate, value, RaisePropertyChanged);
    }

    DateTime _LastModifiedDate;

    /// <summary>
    /// Gets or sets the text of this <see cref="Note"/>.
    /// </summary>
    public string Text
    {
      get => _Text;
      set => INPCExtensions.MutateAndNotify(this, ref _Text, value, RaisePropertyChanged);
    }

    string _Text;

    public Note CopyByValue()
    {
      // Passing CreationDate keeps the original date; without it the copy would take the current
      // time.
      return new Note(Context, CreationDate)
      {
        Text             = Text,
        LastModifiedDate = LastModifiedDate,
        Author           = Author
      };
    }

    /// <inheritdoc />
    INote ICopiesByValue<INote>.Copy()
    {
      // Explicit, so INote callers get an INote while Note callers use the typed CopyByValue.
      return CopyByValue();
    }

    #region INotifyPropertyChanged Implementation

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// PropertyChanged is read when the delegate runs, so handlers added later still fire.
    /// </summary>
    protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);

    #endregion
  }
}
