/*
 * Maps an IHasNotes holder to display brushes. Zones are colored from their ColorHex, background
 * directly and foreground as a contrasting color, while any other holder gets a fixed gray
 * background and white foreground.
 */
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Wpf.Helpers;
using System.Windows.Media;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public static class NotesViewModelHelpers
    {
        //////////////////////////////////////////////////
        // STATIC

        //////////////////////////////////////////////////
        // STATIC - PROPERTIES

        public static System.Func<IHasNotes, Brush> BackgroundBrushResolver { get; }
            = (haver) => (haver is Models.IZone zone)
                ? (Brush)ColorToBrushConverter.Instance.Convert(zone.ColorHex, typeof(Brush), null, null)
                : System.Windows.Media.Brushes.Gray;

        /// <summary>
        /// The converter result is cast to SolidColorBrush to read its Color, which throws if
        /// another brush type comes back; a new brush then wraps the contrasting color.
        /// </summary>
        public static System.Func<IHasNotes, Brush> ForegroundBrushResolver { get; }
            = (haver) => haver is Models.IZone zone
                ? new SolidColorBrush(
                    (((SolidColorBrush)ColorToBrushConverter
                        .Instance
                        .Convert(zone.ColorHex, typeof(SolidColorBrush), null, null))
                            .Color)
                    .GetContrastingColor())
                : System.Windows.Media.Brushes.White;
    }
}
