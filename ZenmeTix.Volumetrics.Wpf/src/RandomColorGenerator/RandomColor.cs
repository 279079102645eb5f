// Stand-in: the random colour generator's RandomColor class is not in the tree nor served; this
// small replacement picks a colour from the scheme's hue range and the luminosity's brightness range.
using System;
using System.Windows.Media;

namespace RandomColorGenerator
{
    public static class RandomColor
    {
        static Random _Random = new Random();

        /// <summary>
        /// Restarts the sequence so the same seed gives the same colours in the same order.
        /// </summary>
        public static void Seed(int seed)
        {
            _Random = new Random(seed);
        }

        public static Color GetColor(ColorScheme scheme, Luminosity luminosity)
        {
            double hue;
            double saturation;
            switch (scheme)
            {
                case ColorScheme.Red: hue = Between(-26, 18); saturation = Between(0.5, 1); break;
                case ColorScheme.Green: hue = Between(63, 178); saturation = Between(0.5, 1); break;
                case ColorScheme.Blue: hue = Between(179, 257); saturation = Between(0.5, 1); break;
                default: hue = Between(0, 360); saturation = Between(0.5, 1); break;
            }

            double value;
            switch (luminosity)
            {
                case Luminosity.Dark: value = Between(0.35, 0.6); break;
                case Luminosity.Light: value = Between(0.85, 1); saturation *= 0.55; break;
                case Luminosity.Bright: value = Between(0.8, 1); saturation = Math.Max(saturation, 0.8); break;
                default: value = Between(0.5, 1); break;
            }

            return FromHsv((hue + 360) % 360, saturation, value);
        }

        static double Between(double min, double max) => min + _Random.NextDouble() * (max - min);

        static Color FromHsv(double hue, double saturation, double value)
        {
            var c = value * saturation;
            var x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            var m = value - c;
            double r, g, b;
            if (hue < 60) { r = c; g = x; b = 0; }
            else if (hue < 120) { r = x; g = c; b = 0; }
            else if (hue < 180) { r = 0; g = c; b = x; }
            else if (hue < 240) { r = 0; g = x; b = c; }
            else if (hue < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }
    }
}
