// Stand-in for the MaterialDesignThemes.Wpf hint attached properties (not served by NuGet): a text
// box shows its hint in grey while empty, and a floating hint stays small above its text once typed.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null, onHintChanged));

        public static readonly DependencyProperty IsFloatingProperty = DependencyProperty.RegisterAttached(
            "IsFloating", typeof(bool), typeof(HintAssist), new FrameworkPropertyMetadata(false, onHintChanged));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
        public static bool GetIsFloating(DependencyObject element) => (bool)element.GetValue(IsFloatingProperty);
        public static void SetIsFloating(DependencyObject element, bool value) => element.SetValue(IsFloatingProperty, value);

        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "HintAdorner", typeof(HintAdorner), typeof(HintAssist), new PropertyMetadata(null));

        private static void onHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a TextBox gets a hint here; in the library the hint is shown by its control
            // styles, which cover other controls too, such as combo boxes and password boxes.
            if (!(d is TextBox textBox)) return;
            if (textBox.GetValue(AdornerProperty) is HintAdorner existing)
            {
                existing.InvalidateVisual();
                return;
            }

            var adorner = new HintAdorner(textBox);
            textBox.SetValue(AdornerProperty, adorner);
            textBox.TextChanged += (s, args) => adorner.InvalidateVisual();
            void attach()
            {
                var layer = AdornerLayer.GetAdornerLayer(textBox);
                if (layer != null && VisualTreeHelper.GetParent(adorner) == null) layer.Add(adorner);
            }
            textBox.Loaded += (s, args) => attach();
            if (textBox.IsLoaded) attach();
            textBox.Unloaded += (s, args) => AdornerLayer.GetAdornerLayer(textBox)?.Remove(adorner);
        }

        private class HintAdorner : Adorner
        {
            private readonly TextBox textBox;

            public HintAdorner(TextBox textBox) : base(textBox)
            {
                this.textBox = textBox;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var hint = GetHint(textBox)?.ToString();
                if (string.IsNullOrEmpty(hint)) return;
                var empty = string.IsNullOrEmpty(textBox.Text);
                if (!empty && !GetIsFloating(textBox)) return;

                // The floating hint is drawn at a fixed three quarters of the font size, where the
                // library takes that scale from a property of its own.
                var size = empty ? textBox.FontSize : textBox.FontSize * 0.75;
                var text = new FormattedText(hint, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch),
                    size, Brushes.Gray, 1.0);
                var origin = empty
                    ? new Point(textBox.Padding.Left + textBox.BorderThickness.Left + 2, (textBox.ActualHeight - text.Height) / 2)
                    : new Point(textBox.Padding.Left + textBox.BorderThickness.Left + 2, -text.Height);
                drawingContext.DrawText(text, origin);
            }
        }
    }
}
