/*
 * A XAML markup extension that builds a frozen striped DrawingBrush from its ColorHex and Angle
 * attributes. Angle defaults to 0, which gives vertical stripes, and the scale stays at 1.
 */
namespace ZenmeTix.Wpf.Themes
{
	using System;
	using System.Windows.Markup;
	
	// See https://stackoverflow.com/questions/1595180/markupextension-into-converter
	public class StripedBrushExtension : MarkupExtension
	{
		public double Angle { get; set; }
		public string ColorHex { get; set; }
		
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return StripedBrushHelper.CreateDrawingBrush(this.ColorHex, this.Angle);
		}
	}
}
