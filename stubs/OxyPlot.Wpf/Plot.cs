// Stand-in for OxyPlot.Wpf's Plot control (not served by NuGet). It holds the series and axes given
// to it (in XAML or code), builds an OxyPlot.Core PlotModel from them and draws that model with a
// plain WPF drawing context. No mouse tracking, panning or zooming.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        public static readonly DependencyProperty TitleProperty = Register("Title", (string)null);
        public static readonly DependencyProperty IsLegendVisibleProperty = Register("IsLegendVisible", true);
        public static readonly DependencyProperty LegendBackgroundProperty = Register("LegendBackground", Colors.Transparent);
        public static readonly DependencyProperty LegendPositionProperty = Register("LegendPosition", LegendPosition.RightTop);
        public static readonly DependencyProperty LegendPlacementProperty = Register("LegendPlacement", LegendPlacement.Inside);
        public static readonly DependencyProperty LegendOrientationProperty = Register("LegendOrientation", LegendOrientation.Vertical);
        public static readonly DependencyProperty TitleHorizontalAlignmentProperty = Register("TitleHorizontalAlignment", TitleHorizontalAlignment.CenteredWithinPlotArea);
        public static readonly DependencyProperty InvalidateFlagProperty = Register("InvalidateFlag", 0);

        private static DependencyProperty Register<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(Plot),
                new PropertyMetadata(defaultValue, (d, e) =>
                {
                    var plot = (Plot)d;
                    plot.applyPlotProperties();
                    plot.InvalidatePlot(e.Property == InvalidateFlagProperty);
                }));

        private readonly PlotModel model = new PlotModel();
        private readonly List<FrameworkElement> children = new List<FrameworkElement>();
        private bool updatePending;
        private bool updateData;

        public Plot()
        {
            Series = new ObservableCollection<Series>();
            Axes = new ObservableCollection<Axis>();
            Series.CollectionChanged += OnElementsChanged;
            Axes.CollectionChanged += OnElementsChanged;
            Background = Brushes.White;
            ClipToBounds = true;
            Loaded += (s, e) => InvalidatePlot(true);
        }

        /// <summary>The series shown, in drawing order.</summary>
        public ObservableCollection<Series> Series { get; }

        /// <summary>The axes; with none, OxyPlot adds default ones.</summary>
        public ObservableCollection<Axis> Axes { get; }

        /// <summary>The model built from Series and Axes (the same instance for the control's life).</summary>
        public PlotModel ActualModel => model;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public TitleHorizontalAlignment TitleHorizontalAlignment { get => (TitleHorizontalAlignment)GetValue(TitleHorizontalAlignmentProperty); set => SetValue(TitleHorizontalAlignmentProperty, value); }
        public bool IsLegendVisible { get => (bool)GetValue(IsLegendVisibleProperty); set => SetValue(IsLegendVisibleProperty, value); }
        public Color LegendBackground { get => (Color)GetValue(LegendBackgroundProperty); set => SetValue(LegendBackgroundProperty, value); }
        public LegendPosition LegendPosition { get => (LegendPosition)GetValue(LegendPositionProperty); set => SetValue(LegendPositionProperty, value); }
        public LegendPlacement LegendPlacement { get => (LegendPlacement)GetValue(LegendPlacementProperty); set => SetValue(LegendPlacementProperty, value); }
        public LegendOrientation LegendOrientation { get => (LegendOrientation)GetValue(LegendOrientationProperty); set => SetValue(LegendOrientationProperty, value); }

        /// <summary>Any change of this number redraws the plot with its data refreshed.</summary>
        public int InvalidateFlag { get => (int)GetValue(InvalidateFlagProperty); set => SetValue(InvalidateFlagProperty, value); }

        protected override IEnumerator LogicalChildren => children.ToList().GetEnumerator();

        /// <summary>Rebuilds the model from the series and axes and redraws, on the UI thread.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            lock (model)
            {
                this.updateData |= updateData;
                if (updatePending) return;
                updatePending = true;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateModel));
        }

        private void UpdateModel()
        {
            bool data;
            lock (model)
            {
                data = updateData;
                updatePending = false;
                updateData = false;
            }

            model.Series.Clear();
            model.Axes.Clear();
            foreach (var axis in Axes)
                model.Axes.Add(axis.CreateModel());
            foreach (var series in Series)
                model.Series.Add(series.CreateModel());

            applyPlotProperties();

            try
            {
                ((IPlotModel)model).Update(data);
            }
            catch (Exception)
            {
                // A model OxyPlot cannot lay out (e.g. no valid axis range yet) is left undrawn until the next change.
            }
            InvalidateVisual();
        }

        /// <summary>Copies the title and legend settings onto the model (at once, so an export sees them).</summary>
        private void applyPlotProperties()
        {
            model.Title = Title;
            model.TitleHorizontalAlignment = TitleHorizontalAlignment;
            model.IsLegendVisible = IsLegendVisible;
            var legend = model.Legends.OfType<Legends.Legend>().FirstOrDefault();
            if (legend == null)
                model.Legends.Add(legend = new Legends.Legend());
            legend.LegendPosition = (Legends.LegendPosition)Enum.Parse(typeof(Legends.LegendPosition), LegendPosition.ToString());
            legend.LegendPlacement = (Legends.LegendPlacement)Enum.Parse(typeof(Legends.LegendPlacement), LegendPlacement.ToString());
            legend.LegendOrientation = (Legends.LegendOrientation)Enum.Parse(typeof(Legends.LegendOrientation), LegendOrientation.ToString());
            legend.LegendBackground = LegendBackground.ToOxyColor();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var rect = new OxyRect(0, 0, ActualWidth, ActualHeight);
            if (Background != null)
                drawingContext.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (ActualWidth <= 0 || ActualHeight <= 0) return;
            Render(model, drawingContext, rect);
        }

        internal static void Render(IPlotModel plotModel, DrawingContext drawingContext, OxyRect rect)
        {
            var rc = new DrawingContextRenderContext(drawingContext);
            try
            {
                plotModel.Render(rc, rect);
            }
            catch (Exception)
            {
                // Nothing more is drawn for a model that fails part-way.
            }
            finally
            {
                rc.ResetAllClips();
            }
        }

        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FrameworkElement old in e.OldItems)
                {
                    if (children.Remove(old)) RemoveLogicalChild(old);
                    if (old is Series s && s.InternalSeries != null) model.Series.Remove(s.InternalSeries);
                    if (old is Axis a && a.InternalAxis != null) model.Axes.Remove(a.InternalAxis);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var child in children.ToList())
                {
                    if (Series.Contains(child as Series) || Axes.Contains(child as Axis)) continue;
                    children.Remove(child);
                    RemoveLogicalChild(child);
                }
                model.Series.Clear();
                model.Axes.Clear();
            }
            if (e.NewItems != null)
            {
                foreach (FrameworkElement added in e.NewItems)
                {
                    if (added.Parent is Plot other && other != this)
                    {
                        if (added is Series s) other.Series.Remove(s);
                        if (added is Axis a) other.Axes.Remove(a);
                    }
                    if (added.Parent == null)
                    {
                        children.Add(added);
                        AddLogicalChild(added);
                    }
                }
            }
            InvalidatePlot(true);
        }
    }

    /// <summary>Exports a plot model to a bitmap.</summary>
    public class PngExporter
    {
        public int Width { get; set; } = 600;
        public int Height { get; set; } = 400;
        public OxyColor Background { get; set; } = OxyColors.White;
        public double Resolution { get; set; } = 96;

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            var scale = Resolution / 96.0;
            var width = Width / scale;
            var height = Height / scale;
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                if (Background.IsVisible())
                    dc.DrawRectangle(new SolidColorBrush(Background.ToColor()), null, new Rect(0, 0, width, height));
                model.Update(true);
                Plot.Render(model, dc, new OxyRect(0, 0, width, height));
            }
            var bitmap = new RenderTargetBitmap(Width, Height, Resolution, Resolution, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }
    }

    internal static class ColorExtensions
    {
        public static OxyColor ToOxyColor(this Color color) => OxyColor.FromArgb(color.A, color.R, color.G, color.B);

        /// <summary>A fully transparent (unset) colour lets OxyPlot choose the colour itself.</summary>
        public static OxyColor ToOxyColorOrAutomatic(this Color color) => color.A == 0 ? OxyColors.Automatic : color.ToOxyColor();

        public static Color ToColor(this OxyColor color) => Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    /// <summary>Draws OxyPlot primitives onto a WPF DrawingContext.</summary>
    internal class DrawingContextRenderContext : ClippingRenderContext
    {
        private readonly DrawingContext dc;
        private int pushedClips;

        public DrawingContextRenderContext(DrawingContext dc)
        {
            this.dc = dc;
            RendersToScreen = true;
        }

        public void ResetAllClips()
        {
            while (pushedClips > 0) { dc.Pop(); pushedClips--; }
        }

        private static Brush BrushOf(OxyColor color) => color.IsVisible() ? new SolidColorBrush(color.ToColor()) : null;

        private static Pen PenOf(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0) return null;
            var pen = new Pen(BrushOf(stroke), thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter,
            };
            if (dashArray != null && dashArray.Length > 0)
                pen.DashStyle = new DashStyle(dashArray.Select(x => x / thickness), 0);
            return pen;
        }

        private static Geometry GeometryOf(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                ctx.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, false);
            }
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// The edgeRenderingMode argument is ignored in this stub, as it is in every Draw method
        /// here, so edges keep WPF's default anti-aliasing; OxyPlot's own WPF render context uses
        /// it to switch to sharp, aliased edges.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray = null, LineJoin lineJoin = LineJoin.Miter)
        {
            var pen = PenOf(stroke, thickness, dashArray, lineJoin);
            if (pen == null || points == null || points.Count < 2) return;
            dc.DrawGeometry(null, pen, GeometryOf(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray = null, LineJoin lineJoin = LineJoin.Miter)
        {
            if (points == null || points.Count < 2) return;
            var brush = BrushOf(fill);
            var pen = PenOf(stroke, thickness, dashArray, lineJoin);
            if (brush == null && pen == null) return;
            dc.DrawGeometry(brush, pen, GeometryOf(points, true));
        }

        public override void DrawRectangle(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode)
        {
            var brush = BrushOf(fill);
            var pen = PenOf(stroke, thickness, null, LineJoin.Miter);
            if (brush == null && pen == null) return;
            dc.DrawRectangle(brush, pen, new Rect(rect.Left, rect.Top, rect.Width, rect.Height));
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode)
        {
            var brush = BrushOf(fill);
            var pen = PenOf(stroke, thickness, null, LineJoin.Miter);
            if (brush == null && pen == null) return;
            dc.DrawEllipse(brush, pen, new Point(rect.Center.X, rect.Center.Y), rect.Width / 2, rect.Height / 2);
        }

        private static FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, Brush brush) =>
            new FormattedText(
                text ?? string.Empty,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)Math.Max(1, Math.Min(999, fontWeight))), FontStretches.Normal),
                fontSize > 0 ? fontSize : 12,
                brush ?? Brushes.Black,
                1.0);

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily = null, double fontSize = 10, double fontWeight = 500, double rotation = 0, HorizontalAlignment halign = HorizontalAlignment.Left, VerticalAlignment valign = VerticalAlignment.Top, OxySize? maxSize = null)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible()) return;
            var formatted = Format(text, fontFamily, fontSize, fontWeight, BrushOf(fill));
            if (maxSize.HasValue)
            {
                formatted.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                formatted.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
                formatted.Trimming = TextTrimming.CharacterEllipsis;
            }

            var dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            var dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;

            dc.PushTransform(new TranslateTransform(p.X, p.Y));
            if (Math.Abs(rotation) > double.Epsilon)
                dc.PushTransform(new RotateTransform(rotation));
            dc.DrawText(formatted, new Point(dx, dy));
            if (Math.Abs(rotation) > double.Epsilon)
                dc.Pop();
            dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily = null, double fontSize = 10, double fontWeight = 500)
        {
            if (string.IsNullOrEmpty(text)) return OxySize.Empty;
            var formatted = Format(text, fontFamily, fontSize, fontWeight, null);
            return new OxySize(formatted.Width, formatted.Height);
        }

        protected override void SetClip(OxyRect clippingRect)
        {
            dc.PushClip(new RectangleGeometry(new Rect(clippingRect.Left, clippingRect.Top, clippingRect.Width, clippingRect.Height)));
            pushedClips++;
        }

        protected override void ResetClip()
        {
            if (pushedClips > 0)
            {
                dc.Pop();
                pushedClips--;
            }
        }
    }
}
