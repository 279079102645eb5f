/*
 * Picks the drop-down template for items rendered inside a ComboBoxItem, and the selected template
 * for the closed box's content, which has no ComboBoxItem ancestor.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf
{
	public class ComboBoxItemTemplateSelector : DataTemplateSelector
	{
		public DataTemplate SelectedTemplate { get; set; }
		public DataTemplate DropDownTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			return container.GetVisualParent<ComboBoxItem>() == null
				? this.SelectedTemplate
				: this.DropDownTemplate;
		}
	}
}
