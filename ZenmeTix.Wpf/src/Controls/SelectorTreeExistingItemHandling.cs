/*
 * Chooses whether adding an existing tree item is skipped or replaces it.
 */
namespace ZenmeTix.Wpf.Controls
{
    public enum SelectorTreeExistingItemHandling
    {
        SkipAdd,
        Replace
    }
}
