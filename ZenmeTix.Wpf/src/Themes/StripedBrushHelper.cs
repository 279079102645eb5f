/*
 * Builds a repeating two-tone stripe of one colour, a translucent band beside an opaque band,
 * rotated by angle degrees. The DrawingBrush form is frozen and optionally scaled. The VisualBrush
 * form uses Canvas shapes, a stronger alpha and no scaling. The string overloads substitute a
 * default for blank hex text before parsing.
 */
namespace ZenmeTix.Wpf.Themes
{
	using ZenmeTix.Wpf.Helpers;
	using System.Windows;
	using System.Windows.Media;
	
	public static class StripedBrushHelper
	{
		public static DrawingBrush CreateDrawingBrush(string colorHex, double angle = 0, double scale = 1)
		{
			colorHex = string.IsNullOrWhiteSpace(colorHex) ? "#FF000000" : colorHex;
			
			return CreateDrawingBrush((Color)ColorConverter.ConvertFromString(colorHex), angle, scale);
		}
		
		public static DrawingBrush CreateDrawingBrush(Color color, double angle = 0, double scale = 1)
		{
			var solidBrush = new SolidColorBrush(color);
			var rectangleBrush = new SolidColorBrush(color.AdjustAlpha(68)); // ~26.7% opacity (68 out of 255)
			
			// The two bands form a 16x16 drawing, larger than the 8x8 viewport. With Stretch None
			// and the brush's default centre alignment, each tile shows the drawing's middle, x
			// 4..12. A tile therefore holds 4 units of translucent colour followed by 4 units of
			// solid colour.
			var rectangle1 = new RectangleGeometry(new Rect(0, 0, 8, 16));
			var drawing1 = new GeometryDrawing()
			{
				Brush = rectangleBrush,
				Geometry = rectangle1,
			};
			
			var rectangle2 = new RectangleGeometry(new Rect(8, 0, 8, 16));
			var drawing2 = new GeometryDrawing()
			{
				Brush = solidBrush,
				Geometry = rectangle2,
			};
			
			var groupDrawing = new DrawingGroup();
			groupDrawing.Children.Add(drawing1);
			groupDrawing.Children.Add(drawing2);
			
			// The group applies the rotation first and then the scale; with a uniform scale the
			// order doesn't change the result. An angle of 90 turns the vertical bands horizontal.
			var rotateTransform = new RotateTransform(angle);
			var scaleTransform = new ScaleTransform(scale, scale);
			var transformGroup = new TransformGroup();
			transformGroup.Children.Add(rotateTransform);
			transformGroup.Children.Add(scaleTransform);
			
			var drawingBrush = new DrawingBrush(groupDrawing)
			{
				TileMode = TileMode.Tile,
				Stretch = Stretch.None,
				ViewportUnits = BrushMappingMode.Absolute,
				Viewport = new Rect(0, 0, 8, 8),
				RelativeTransform = transformGroup,
			};
			// Freezing makes the brush read-only and shareable across threads.
			drawingBrush.Freeze();
			
			return drawingBrush;
		}
		
		public static VisualBrush CreateVisualBrush(string colorHex, double angle = 0)
		{
			colorHex = string.IsNullOrWhiteSpace(colorHex) ? "#FF000000" : colorHex;
			var color = (Color)ColorConverter.ConvertFromString(colorHex);
			var solidBrush = new SolidColorBrush(color);
			// Alpha 120 is about 47% opacity, compared with 68 in the DrawingBrush form.
			var rectangleBrush = new SolidColorBrush(color.AdjustAlpha(120));
			
			var rectangle1 = new System.Windows.Shapes.Rectangle()
			{
				Width = 8,
				Height = 8,
				Fill = solidBrush,
			};
			System.Windows.Controls.Canvas.SetTop(rectangle1, 0);
			System.Windows.Controls.Canvas.SetLeft(rectangle1, 0);
			
			var rectangle2 = new System.Windows.Shapes.Rectangle()
			{
				Width = 8,
				Height = 8,
				Fill = rectangleBrush,
			};
			// The solid square sits at left 0 and the translucent one at left 8, forming a 16x8
			// strip.
			System.Windows.Controls.Canvas.SetTop(rectangle2, 0);
			System.Windows.Controls.Canvas.SetLeft(rectangle2, 8);
			
			var canvas = new System.Windows.Controls.Canvas();
			canvas.Children.Add(rectangle1);
			canvas.Children.Add(rectangle2);
			
			// This form applies rotation only and takes no scale.
			var rotateTransform = new RotateTransform(angle);
			
			var drawingBrush = new VisualBrush(canvas)
			{
				TileMode = TileMode.Tile,
				Stretch = Stretch.None,
				ViewportUnits = BrushMappingMode.Absolute,
				Viewport = new Rect(0, 0, 8, 8),
				RelativeTransform = rotateTransform,
			};
			return drawingBrush;
		}
	}
}
