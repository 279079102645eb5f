namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// An enumeration of possible selection modes for <see cref="ISelectorViewModel"/>s. 
    /// </summary>
    public enum SelectorMode
    {
        /// <summary>
        /// Multiple items may be selected. The view of this members owner should display all items in a manner that
        /// allows for multiple selection.
        /// </summary>
        MultipleSelection,

        /// <summary>
        /// A single item may be selected. The view of this members owner should display all items in a manner that
        /// allows for single selection only.
        /// </summary>
        SingleSelection,

        /// <summary>
        /// The owner of this member has implemented its own selection logic, and should be ignored or default to
        /// some sensible behavior.
        /// </summary>
        None
    }
}
