/*
 * Five kinds of workflow menu item: screens, special screens, section headers, buttons and hidden
 * entries.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views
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
