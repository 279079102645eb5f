#region Using Directives

using ReactiveUI;                                   // For ReactiveUserControl

#endregion
namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Base class for a UserControl that Represents a Distribution View for an object.
    /// </summary>
    public class ExpandedModeAndPercentilesViewBase : ReactiveUserControl<ModeAndPercentilesViewModel>
    {

    }
}
