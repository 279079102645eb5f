/*
 * Provides a non-generic ReactiveUI user-control base class typed to ModeAndPercentilesViewModel,
 * adding nothing of its own.
 */
using System.Windows.Controls;

using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class CondensedModeAndPercentilesViewBase : ReactiveUserControl<ModeAndPercentilesViewModel>
    {
        public CondensedModeAndPercentilesViewBase()
        {

        }
    }
}
