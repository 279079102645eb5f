// Stand-in for OxyPlot.Wpf's CanvasRenderContext (not served by NuGet): draws OxyPlot primitives into
// a WPF Canvas (through one drawing element added to the canvas).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class CanvasRenderContext : ClippingRenderContext
    {
        private readonly DrawingGroup drawing = new DrawingGroup();
        private OxyRect? clip;

        public CanvasRenderContext(Canvas canvas)
        {
            Canvas = canvas;
            RendersToScreen = true;
            // Unlike OxyPlot's CanvasRenderContext, which adds a separate WPF shape or text
            // element to the canvas for each primitive, this stub adds only this one element, so
            // clearing canvas.Children also hides everything this context draws afterwards.
            canvas.Children.Add(new DrawingElement(drawing));
        }

        public Canvas Canvas { get; }

        /// <summary>Draws a marker of the given type centred at p, clipped to the given rectangle.</summary>
        public void DrawMarker(OxyRect clippingRectangle, ScreenPoint p, MarkerType type, IList<ScreenPoint> outline,
            double size, OxyColor fill, OxyColor stroke, double strokeThickness)
        {
            PushClip(clippingRectangle);
            RenderingExtensions.DrawMarker(this, p, type, outline, size, fill, stroke, strokeThickness, EdgeRenderingMode.Automatic);
            PopClip();
        }

        private void draw(Action<DrawingContextRenderContext> action)
        {
            using (var dc = drawing.Append())
            {
                if (clip.HasValue)
                    dc.PushClip(new RectangleGeometry(new Rect(clip.Value.Left, clip.Value.Top, clip.Value.Width, clip.Value.Height)));
                action(new DrawingContextRenderContext(dc));
                if (clip.HasValue)
                    dc.Pop();
            }
        }

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray = null, LineJoin lineJoin = LineJoin.Miter) =>
            draw(rc => rc.DrawLine(points, stroke, thickness, edgeRenderingMode, dashArray, lineJoin));

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray = null, LineJoin lineJoin = LineJoin.Miter) =>
            draw(rc => rc.DrawPolygon(points, fill, stroke, thickness, edgeRenderingMode, dashArray, lineJoin));

        public override void DrawRectangle(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode) =>
            draw(rc => rc.DrawRectangle(rect, fill, stroke, thickness, edgeRenderingMode));

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode) =>
            draw(rc => rc.DrawEllipse(rect, fill, stroke, thickness, edgeRenderingMode));

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily = null, double fontSize = 10, double fontWeight = 500, double rotation = 0, HorizontalAlignment halign = HorizontalAlignment.Left, VerticalAlignment valign = VerticalAlignment.Top, OxySize? maxSize = null) =>
            draw(rc => rc.DrawText(p, text, fill, fontFamily, fontSize, fontWeight, rotation, halign, valign, maxSize));

        public override OxySize MeasureText(string text, string fontFamily = null, double fontSize = 10, double fontWeight = 500)
            => new DrawingContextRenderContext(null).MeasureText(text, fontFamily, fontSize, fontWeight);

        protected override void SetClip(OxyRect clippingRect) => clip = clippingRect;

        protected override void ResetClip() => clip = null;

        private class DrawingElement : FrameworkElement
        {
            private readonly Drawing content;

            public DrawingElement(Drawing content)
            {
                this.content = content;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext) => drawingContext.DrawDrawing(content);
        }
    }
}
