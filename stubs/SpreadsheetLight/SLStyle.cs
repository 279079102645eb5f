// Stand-in for SpreadsheetLight (not served by NuGet): the cell style members that ExcelExporter
// sets. Each property remembers whether it was set, so column, row and cell styles can be layered.
using Color = System.Drawing.Color;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    public class SLStyle
    {
        public SLFill Fill { get; private set; } = new SLFill();
        public SLFont Font { get; private set; } = new SLFont();
        public SLBorder Border { get; private set; } = new SLBorder();
        public string FormatCode { get; set; }

        /// <summary>
        /// Horizontal alignment and wrap text are held directly on this stub's style, readable only
        /// internally and set only through SetHorizontalAlignment and SetWrapText, unlike
        /// SpreadsheetLight, whose SLStyle also exposes them through its public Alignment property.
        /// </summary>
        internal HorizontalAlignmentValues? HorizontalAlignment { get; private set; }
        internal bool? WrapText { get; private set; }

        public void SetFontColor(Color color) => Font.FontColor = color;
        public void SetHorizontalAlignment(HorizontalAlignmentValues alignment) => HorizontalAlignment = alignment;
        public void SetWrapText(bool wrapText) => WrapText = wrapText;

        /// <summary>A new style holding this one with what <paramref name="over"/> sets laid on top.</summary>
        internal SLStyle MergedWith(SLStyle over)
        {
            var result = new SLStyle
            {
                FormatCode = over?.FormatCode ?? FormatCode,
                HorizontalAlignment = over?.HorizontalAlignment ?? HorizontalAlignment,
                WrapText = over?.WrapText ?? WrapText,
            };
            result.Fill = Fill.MergedWith(over?.Fill);
            result.Font = Font.MergedWith(over?.Font);
            result.Border = Border.MergedWith(over?.Border);
            return result;
        }

        internal string Signature =>
            $"{Fill.Signature}|{Font.Signature}|{Border.Signature}|{FormatCode}|{HorizontalAlignment}|{WrapText}";
    }

    public class SLFill
    {
        internal PatternValues? PatternType { get; private set; }
        internal Color? ForegroundColor { get; private set; }

        public void SetPatternType(PatternValues patternType) => PatternType = patternType;
        public void SetPatternForegroundColor(Color color) => ForegroundColor = color;

        internal SLFill MergedWith(SLFill over) => new SLFill
        {
            PatternType = over?.PatternType ?? PatternType,
            ForegroundColor = over?.ForegroundColor ?? ForegroundColor,
        };

        internal string Signature => $"{PatternType}:{SLColor.ToHex(ForegroundColor)}";
    }

    public class SLFont
    {
        private Color? _FontColor;
        private bool? _Bold;

        public Color FontColor { get => _FontColor ?? Color.Black; set => _FontColor = value; }
        public bool Bold { get => _Bold ?? false; set => _Bold = value; }

        internal Color? FontColorIfSet => _FontColor;
        internal bool? BoldIfSet => _Bold;

        internal SLFont MergedWith(SLFont over) => new SLFont
        {
            _FontColor = over?._FontColor ?? _FontColor,
            _Bold = over?._Bold ?? _Bold,
        };

        internal string Signature => $"{SLColor.ToHex(_FontColor)}:{_Bold}";
    }

    public class SLBorder
    {
        public SLBorderProperties LeftBorder { get; private set; } = new SLBorderProperties();
        public SLBorderProperties RightBorder { get; private set; } = new SLBorderProperties();
        public SLBorderProperties TopBorder { get; private set; } = new SLBorderProperties();
        public SLBorderProperties BottomBorder { get; private set; } = new SLBorderProperties();

        internal SLBorder MergedWith(SLBorder over) => new SLBorder
        {
            LeftBorder = LeftBorder.MergedWith(over?.LeftBorder),
            RightBorder = RightBorder.MergedWith(over?.RightBorder),
            TopBorder = TopBorder.MergedWith(over?.TopBorder),
            BottomBorder = BottomBorder.MergedWith(over?.BottomBorder),
        };

        internal bool IsEmpty => LeftBorder.IsEmpty && RightBorder.IsEmpty && TopBorder.IsEmpty && BottomBorder.IsEmpty;

        internal string Signature =>
            $"{LeftBorder.Signature}/{RightBorder.Signature}/{TopBorder.Signature}/{BottomBorder.Signature}";
    }

    public class SLBorderProperties
    {
        private BorderStyleValues? _BorderStyle;
        private Color? _Color;

        public BorderStyleValues BorderStyle { get => _BorderStyle ?? BorderStyleValues.None; set => _BorderStyle = value; }
        public Color Color { get => _Color ?? Color.Black; set => _Color = value; }

        internal BorderStyleValues? BorderStyleIfSet => _BorderStyle;
        internal Color? ColorIfSet => _Color;
        internal bool IsEmpty => _BorderStyle == null;

        internal SLBorderProperties MergedWith(SLBorderProperties over) => new SLBorderProperties
        {
            _BorderStyle = over?._BorderStyle ?? _BorderStyle,
            _Color = over?._Color ?? _Color,
        };

        internal string Signature => $"{_BorderStyle}:{SLColor.ToHex(_Color)}";
    }

    internal static class SLColor
    {
        public static string ToHex(Color? color) =>
            color is Color c ? $"{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}" : "";
    }
}
