/*
 * Picks a brush for a series key by matching its text against whole-word, case-insensitive
 * patterns. Every matching rule mutates one fresh black brush in list order. A fluid word sets the
 * color and "variation" lowers the opacity, so "Oil variation" gives a translucent brush in the
 * Oil resource color. Colors come from application resources named after the fluid, falling back
 * to a fixed color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ZenmeTix.Extensions;

namespace ZenmeTix.Wpf.Converters
{
    public class FuzzyKeyToBrushConverter : IValueConverter
    {
        public static FuzzyKeyToBrushConverter Instance { get => _instance.Value; }
        static readonly Lazy<FuzzyKeyToBrushConverter> _instance = new Lazy<FuzzyKeyToBrushConverter>();

        /// <summary>
        /// Order matters when a key names two fluids: the later rule wins, so "gas oil" gets the
        /// Oil color. The \b anchors keep "gasoline" from matching gas.
        /// </summary>
        private readonly List<BrushMutatorMap> map = new List<BrushMutatorMap>
        {
              new BrushMutatorMap(@"\bgas\b", b => b.Color = FindResourceOrDefault("Gas", Colors.Red))
            , new BrushMutatorMap(@"\boil\b", b => b.Color = FindResourceOrDefault("Oil", Colors.Green))
            , new BrushMutatorMap(@"\bwater\b", b => b.Color = FindResourceOrDefault("Water", Colors.Blue))
            , new BrushMutatorMap(@"\bngl\b", b => b.Color = FindResourceOrDefault("Ngl", Colors.Orange))
            , new BrushMutatorMap(@"\bcondensate\b", b => b.Color = FindResourceOrDefault("Condensate", Colors.Purple))
            , new BrushMutatorMap(@"\bvariation\b", b => b.Opacity = 0.15)
        };

        /// <summary>
        /// A new brush on each access, so mutations in one Convert call never leak into another.
        /// </summary>
        private static SolidColorBrush defaultBrush => new SolidColorBrush(Colors.Black);

        public SolidColorBrush Convert(string lookup)
        {
            // The resource lookups inside the mutators run on every call, so changed resources
            // take effect on the next conversion.
            var rules = map.Where(r => r.Regex.Match(lookup).Success);
            var brush = defaultBrush;

            rules.ForEach(x => x.BrushMutator(brush));

            return brush;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static T FindResourceOrDefault<T>(object resourceKey, T defaultValue)
        {
            var resource = Application.Current.TryFindResource(resourceKey);

            // A resource of a type other than T makes the cast throw.
            return resource is null
                ? defaultValue
                : (T)resource;
        }
    }

    internal class BrushMutatorMap
    {
        /// <summary>
        /// The pattern is compiled once here; changing Pattern later doesn't rebuild Regex.
        /// </summary>
        public BrushMutatorMap(string pattern, Action<SolidColorBrush> brushMutator)
        {
            Pattern = pattern;
            BrushMutator = brushMutator;
            Regex = new Regex(pattern, RegexOptions.IgnoreCase);
        }

        public string Pattern { get; set; }
        public Action<SolidColorBrush> BrushMutator { get; set; }
        public Regex Regex { get; }
    }
}
