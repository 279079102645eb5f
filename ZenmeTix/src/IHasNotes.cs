namespace ZenmeTix
{
    /// <summary>
    /// Anything that carries a collection of notes, keyed by lookup (a prospect's data, a zone).
    /// </summary>
    public interface IHasNotes
    {
        INoteCollection Notes { get; }
    }
}
