/*
 * Chooses whether dismissing a windowed dialog closes it or only hides it.
 */
using System.Windows;

namespace ZenmeTix.Wpf
{
    public enum WindowedDialogCloseBehavior
    {
        Close,
        Hide
    }
}
