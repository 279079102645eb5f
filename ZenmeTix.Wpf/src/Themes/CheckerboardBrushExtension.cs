/*
 * A XAML markup extension that turns its ColorHex attribute into a tiled checkerboard VisualBrush.
 * If ColorHex is unset, the helper falls back to its default colour.
 */
namespace ZenmeTix.Wpf.Themes
{
	using System;
	using System.Windows.Markup;
	
	// See https://stackoverflow.com/questions/1595180/markupextension-into-converter
	public class CheckerboardBrushExtension : MarkupExtension
	{
		public string ColorHex { get; set; }
		
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return CheckerboardBrushHelper.CreateVisualBrush(this.ColorHex);
		}
	}
}
