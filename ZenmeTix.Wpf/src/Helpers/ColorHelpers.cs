/*
 * Colour utilities: an alpha replacement, a fixed named palette exposed both as hex strings and as
 * colour-picker items, and a black-or-white choice for text over a background. The picker items
 * are built once, lazily, by reading the hex strings by position. The two lists must therefore
 * keep the same order and length.
 */
namespace ZenmeTix.Wpf.Helpers
{
	using ColorPickerLib.Models;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows.Media;
	
	public static class ColorHelpers
	{
		/// <summary>
		/// Keeps R, G and B and replaces only alpha. For example, alpha 68 gives 68/255 ≈ 26.7%
		/// opacity, which is the value the brush helpers use.
		/// </summary>
		public static Color AdjustAlpha(this Color color, byte alpha)
		{
			return new Color()
			{
				A = alpha,
				R = color.R,
				G = color.G,
				B = color.B,
			};
		}
		
		public static ObservableCollection<ColorItem> DefaultColorPickerColors
		{
			get { return _DefaultColorPickerColors.Value; }
		}
		/// <summary>
		/// Lazy defers the parsing until the first read. Each entry pairs the string at index i
		/// with a display name, so index 17 needs at least 18 strings. ConvertFromString returns
		/// object, hence the cast to Color.
		/// </summary>
		private static readonly Lazy<ObservableCollection<ColorItem>> _DefaultColorPickerColors = new Lazy<ObservableCollection<ColorItem>>(() => new ObservableCollection<ColorItem>()
		{
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[0]), "Red"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[1]), "Green"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[2]), "Yellow"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[3]), "Blue"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[4]), "Orange"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[5]), "Purple"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[6]), "Cyan"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[7]), "Magenta"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[8]), "Lime"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[9]), "Pink"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[10]), "Teal"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[11]), "Lavender"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[12]), "Brown"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[13]), "Maroon"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[14]), "Mint"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[15]), "Olive"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[16]), "Apricot"),
			new ColorItem((Color)ColorConverter.ConvertFromString(_DefaultColors.Value[17]), "Navy"),
		});
		public static List<string> DefaultColors { get { return _DefaultColors.Value; } }
		/// <summary>
		/// The order here decides which display name each colour receives in the picker list above.
		/// </summary>
		private static Lazy<List<string>> _DefaultColors => new Lazy<List<string>>(() => new List<string>()
		{
			"#e6194b", // Red
			"#3cb44b", // Green
			"#ffe119", // Yellow
			"#4363d8", // Blue
			"#f58231", // Orange
			"#911eb4", // Purple
			"#42d4f4", // Cyan
			"#f032e6", // Magenta
			"#bfef45", // Lime
			"#fabed4", // Pink
			"#469990", // Teal
			"#dcbeff", // Lavender
			"#9a6324", // Brown
			"#800000", // Maroon
			"#aaffc3", // Mint
			"#808000", // Olive
			"#ffd8b1", // Apricot
			"#000075", // Navy
		});
		
		/// <summary>
		/// Weights the channels by perceived brightness and returns opaque black over light colours
		/// or opaque white over dark ones; the input alpha is ignored. Pure green (0,255,0) gives
		/// 0.587 &gt; 0.55, so black. Pure red gives 0.299, so white.
		/// </summary>
		public static Color GetContrastingColor(this Color color)
		{
			var d = 0.0;
			
			// Counting the perceptive luminance - human eye favors green color...
			var luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
			// Luminance lies in 0..1, and a value of exactly 0.55 counts as dark and gets white.
			if (luminance > 0.55)
			{
				d = 0; // bright colors - black font
			}
			else
			{
				d = 255; // dark colors - white font
			}
			
			// d is only ever 0 or 255, so the byte cast never truncates.
			return Color.FromArgb(255, (byte)d, (byte)d, (byte)d);
		}
	}
}
