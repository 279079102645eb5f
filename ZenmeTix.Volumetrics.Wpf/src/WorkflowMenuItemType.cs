/*
 * Kinds of workflow menu entries: screens, special screens, section headers, buttons and hidden
 * items.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public enum WorkflowMenuItemType
    {
        Screen,
        SpecialScreen,
        SectionHeader,
        Button,
        Hidden
    }
}
