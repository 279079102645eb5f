/*
 * Describes one plottable result property. It carries a display name and unit, a delegate that
 * pulls a double out of a result object, and a numeric format string. It also records dip
 * direction, a geologic/commercial category, optional marker colour and shape, and whether the
 * property counts as a resource. FullName builds a pipe-separated label from these values, and
 * Copy returns a new instance with the same settings.
 */
using System;
using System.Windows.Media;
using OxyPlot;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    public class ResultPropertyItem
    {
        
        /// <summary>
        /// Defaults to true. The chooser row uses it to enable or disable the commercial
        /// checkboxes.
        /// </summary>
        public bool IsResource { get; set; } = true;
        /// <summary>
        /// "N1" is the standard .NET numeric format: grouped digits with one decimal place, for
        /// example 1234.56 becomes "1,234.6" under an English culture.
        /// </summary>
        public string NumberFormatString { get; set; } = "N1";
        public ResultPropertyItem() { }
        public ResultPropertyItem(string name, string unit = null, Func<object, double> propertyExpression = null, string numberFormat = "N1")
        {
            Name = name;
            Unit = unit;
            PropertyExpression = propertyExpression;
            NumberFormatString = numberFormat;
        }
        public ResultPropertyItem(string name, string unit, Func<object, double> propertyExpression, string numberFormat, Color color, MarkerType shape)
        {
            Name = name;
            Unit = unit;
            PropertyExpression = propertyExpression;
            NumberFormatString = numberFormat;
            MarkerColor = color;
            MarkerShape = shape;

        }
        public string Name { get; set; }
        public string Unit { get; set; }
        public Func<object, double> PropertyExpression { get; set; }
        public DipDirection DipDirection { get; set; }
        public GeologicOrCommercial GeologicOrCommercial { get; set; }

        /// <summary>
        /// Both marker properties are nullable, so "no marker style given" stays distinct from any
        /// real shape or colour. Only the six-argument constructor sets them.
        /// </summary>
        public MarkerType? MarkerShape { get; set; }
        public Color? MarkerColor { get; set; }
        public string FullName
        {
            get
            {
                // Any direction other than Up is labelled "Downdip".
                string dd = DipDirection == DipDirection.Up ? "Updip" : "Downdip";
                // A category that is neither Geologic nor Commercial gives an empty segment. For
                // example, Name "Area", Unit "km2", Up and Commercial yield "Area (km2) | Updip |
                // Commercial". A null Unit yields "Area () | ...".
                string gc = GeologicOrCommercial == GeologicOrCommercial.Geologic ? "Geologic" : GeologicOrCommercial == GeologicOrCommercial.Commercial ? "Commercial" : "";
                return $"{Name} ({ Unit}) | {dd} | {gc}";
            }
        }

        /// <summary>
        /// Copies every settable property. The PropertyExpression delegate is shared by reference,
        /// while the colour and the enum values are copied as value types.
        /// </summary>
        public ResultPropertyItem Copy()
        {
            return new ResultPropertyItem()
            {
                Name = Name,
                Unit = Unit,
                PropertyExpression = PropertyExpression,
                DipDirection = DipDirection,
                GeologicOrCommercial = GeologicOrCommercial,
                NumberFormatString = NumberFormatString,
                MarkerColor = MarkerColor,
                MarkerShape = MarkerShape,
                IsResource = IsResource,

            };
        }
    }
    
}
