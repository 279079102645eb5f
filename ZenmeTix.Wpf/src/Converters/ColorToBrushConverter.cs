using System;
using System.Windows.Media;

namespace ZenmeTix.Wpf.Converters
{
    /// <summary>
    /// Converts colors between brush and varieties color types.
    /// </summary>
    public class ColorToBrushConverter : ConverterBase
    {
        /// <summary>
        /// Gets the instance of this converter.
        /// </summary>
        public static ColorToBrushConverter Instance => _instance.Value;
        /// <summary>
        /// Lazy gives one shared instance created on first use.
        /// </summary>
        private static readonly Lazy<ColorToBrushConverter> _instance = new Lazy<ColorToBrushConverter>();

        /// <summary>
        /// Gets the affinity for these values.
        /// </summary>
        /// <param name="fromType">The type from which we're converting.</param>
        /// <param name="toType">The type to which we're converting.</param>
        /// <returns>
        /// The affinity level.
        /// </returns>
        public override int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Negative affinity keeps ReactiveUI from choosing this converter automatically, so it
            // must be passed explicitly.
            return -1;
        }

        /// <summary>
        /// Tries to convert.
        /// </summary>
        /// <param name="value">The color to convert.</param>
        /// <param name="toType">The type to which we're converting.</param>
        /// <param name="conversionHint">The hint indicating where the conversion came from.</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// True.
        /// </returns>
        public override bool TryConvert(object value, Type toType, object conversionHint, out object result)
        {
            if (value is Color)
            {
                var color = (Color)value;
                result = new SolidColorBrush(color);
                return true;
            }
            else if (value is SolidColorBrush)
            {
                var brush = value as SolidColorBrush;
                result = brush.Color;
                return true;
            }
            else if(value is string)
            {
                var str = value as string;

                // BrushConverter throws on text it cannot parse, and the cast assumes the parsed
                // brush is solid.
                result = (SolidColorBrush)new BrushConverter().ConvertFrom(str);
                return true;
            }

            // Any other input, including null, still reports success and yields the default
            // transparent-black colour.
            result = default(Color); return true;
        }
    }
}
