/*
 * Group box that adds two bindable dependency properties, an icon of any type and an outline
 * brush, for its style or template to display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenmeTix.Wpf.Controls
{
    public class Callout : GroupBox
    {
        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// Typed as object so the icon can be any content or element; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon",
            typeof(object),
            typeof(Callout),
            new PropertyMetadata(null));

        public Brush OutlineBrush
        {
            get { return (Brush) GetValue(OutlineBrushProperty); }
            set { SetValue(OutlineBrushProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the brush defaults to null until set.
        /// </summary>
        public static readonly DependencyProperty OutlineBrushProperty = DependencyProperty.Register(
            "OutlineBrush",
            typeof(Brush),
            typeof(Callout));
    }
}
