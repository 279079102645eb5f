/*
 * Builds an 8x8 repeating checkerboard of one colour, with two diagonal 4x4 squares at alpha 68
 * and the other two fully opaque. The pattern comes either as a frozen DrawingBrush, optionally
 * scaled, or as an unfrozen VisualBrush over a Canvas of Rectangle shapes. The string overloads
 * substitute a default for blank hex text and then parse it before building.
 */
namespace ZenmeTix.Wpf.Themes
{
	using ZenmeTix.Wpf.Helpers;
	using System.Windows;
	using System.Windows.Media;
	
	public static class CheckerboardBrushHelper
	{
		public static DrawingBrush CreateDrawingBrush(string colorHex, double scale = 1)
		{
			// Null, empty or whitespace text takes the default, so ConvertFromString never sees
			// it. Any other text that cannot be parsed makes ConvertFromString throw.
			colorHex = string.IsNullOrWhiteSpace(colorHex) ? "#FF000000" : colorHex;
			
			return CreateDrawingBrush((Color)ColorConverter.ConvertFromString(colorHex), scale);
		}
		
		public static DrawingBrush CreateDrawingBrush(Color color, double scale = 1)
		{
			var solidBrush = new SolidColorBrush(color);
			var rectangleBrush = new SolidColorBrush(color.AdjustAlpha(68)); // 68 is ~ 26.5% = suggested "30% opacity" for Striped/Checkerboard overlay to a solid color
			
			// The top-left and bottom-right squares form the translucent half of the tile.
			var rectangle1 = new RectangleGeometry(new Rect(0, 0, 4, 4));
			var rectangle2 = new RectangleGeometry(new Rect(4, 4, 4, 4));
			var checkerboardRectangleGeometryGroup = new GeometryGroup();
			checkerboardRectangleGeometryGroup.Children.Add(rectangle1);
			checkerboardRectangleGeometryGroup.Children.Add(rectangle2);
			var checkerboardRectangleGeometry = new GeometryDrawing()
			{
				Brush = rectangleBrush,
				Geometry = checkerboardRectangleGeometryGroup,
			};
			
			// The top-right and bottom-left squares fill the rest of the 8x8 tile with the solid
			// colour, so no gap shows through.
			var rectangle3 = new RectangleGeometry(new Rect(4, 0, 4, 4));
			var rectangle4 = new RectangleGeometry(new Rect(0, 4, 4, 4));
			var optionalRectangleGeometryGroup = new GeometryGroup();
			optionalRectangleGeometryGroup.Children.Add(rectangle3);
			optionalRectangleGeometryGroup.Children.Add(rectangle4);
			var optionalRectangleGeometry = new GeometryDrawing()
			{
				Brush = solidBrush,
				Geometry = optionalRectangleGeometryGroup,
			};
			
			var groupDrawing = new DrawingGroup();
			groupDrawing.Children.Add(checkerboardRectangleGeometry);
			groupDrawing.Children.Add(optionalRectangleGeometry);
			
			// The absolute 8x8 viewport matches the drawing's bounds, and Stretch None keeps the
			// squares at 4 units. Tile repeats the pattern across any area. The ScaleTransform
			// enlarges it; for example, scale 2 gives 8-unit squares in a 16-unit period.
			var drawingBrush = new DrawingBrush(groupDrawing)
			{
				TileMode = TileMode.Tile,
				Stretch = Stretch.None,
				ViewportUnits = BrushMappingMode.Absolute,
				Viewport = new Rect(0, 0, 8, 8),
				RelativeTransform = new ScaleTransform(scale, scale),
			};
			// Freezing makes the brush read-only and usable from any thread, so a single instance
			// can be shared.
			drawingBrush.Freeze();
			
			return drawingBrush;
		}
		
		/// <summary>
		/// Builds the same tile as the DrawingBrush, but from shapes. This brush is neither frozen
		/// nor scaled, so each call returns a separate, modifiable instance.
		/// </summary>
		public static VisualBrush CreateVisualBrush(string colorHex)
		{
			colorHex = string.IsNullOrWhiteSpace(colorHex) ? "#FF000000" : colorHex;
			var color = (Color)ColorConverter.ConvertFromString(colorHex);
			var solidBrush = new SolidColorBrush(color);
			var rectangleBrush = new SolidColorBrush(color.AdjustAlpha(68)); // 68 is ~ 26.5% = suggested "30% opacity" for Striped/Checkerboard overlay to a solid color
			
			var rectangle1 = new System.Windows.Shapes.Rectangle()
			{
				Width = 4,
				Height = 4,
				Fill = rectangleBrush,
			};
			// Canvas positions come from attached properties; without them all four squares would
			// sit at 0,0.
			System.Windows.Controls.Canvas.SetTop(rectangle1, 0);
			System.Windows.Controls.Canvas.SetLeft(rectangle1, 0);
			
			var rectangle2 = new System.Windows.Shapes.Rectangle()
			{
				Width = 4,
				Height = 4,
				Fill = rectangleBrush,
			};
			System.Windows.Controls.Canvas.SetTop(rectangle2, 4);
			System.Windows.Controls.Canvas.SetLeft(rectangle2, 4);
			
			var rectangle3 = new System.Windows.Shapes.Rectangle()
			{
				Width = 4,
				Height = 4,
				Fill = solidBrush,
			};
			// rectangle3 and rectangle4 are the opaque pair, at bottom-left and top-right.
			System.Windows.Controls.Canvas.SetTop(rectangle3, 4);
			System.Windows.Controls.Canvas.SetLeft(rectangle3, 0);
			
			var rectangle4 = new System.Windows.Shapes.Rectangle()
			{
				Width = 4,
				Height = 4,
				Fill = solidBrush,
			};
			System.Windows.Controls.Canvas.SetTop(rectangle4, 0);
			System.Windows.Controls.Canvas.SetLeft(rectangle4, 4);
			
			var canvas = new System.Windows.Controls.Canvas();
			canvas.Children.Add(rectangle1);
			canvas.Children.Add(rectangle2);
			canvas.Children.Add(rectangle3);
			canvas.Children.Add(rectangle4);
			
			var drawingBrush = new VisualBrush(canvas)
			{
				TileMode = TileMode.Tile,
				Stretch = Stretch.None,
				ViewportUnits = BrushMappingMode.Absolute,
				Viewport = new Rect(0, 0, 8, 8),
			};
			
			return drawingBrush;
		}
	}
}
