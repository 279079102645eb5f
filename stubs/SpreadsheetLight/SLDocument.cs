// Stand-in for SpreadsheetLight (not served by NuGet): the SLDocument members that ExcelExporter
// calls. The workbook is held in memory (sheets, cells, styles, merges, panes) and written with
// DocumentFormat.OpenXml on SaveAs. Every write goes to the currently selected worksheet; a new
// document starts with one sheet, and AddWorksheet selects the sheet it adds.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    public class SLDocumentProperties
    {
        public string Creator { get; set; }
    }

    public class SLDocument : IDisposable
    {
        public const string DefaultFirstSheetName = "Sheet1";

        private sealed class SLSheet
        {
            public string Name;
            public readonly SortedDictionary<(int Row, int Column), object> Values = new SortedDictionary<(int Row, int Column), object>();
            public readonly Dictionary<(int Row, int Column), SLStyle> CellStyles = new Dictionary<(int Row, int Column), SLStyle>();
            public readonly Dictionary<int, SLStyle> ColumnStyles = new Dictionary<int, SLStyle>();
            public readonly Dictionary<int, SLStyle> RowStyles = new Dictionary<int, SLStyle>();
            public readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
            public readonly HashSet<int> HiddenColumns = new HashSet<int>();
            public readonly List<(int StartRow, int StartColumn, int EndRow, int EndColumn)> Merges = new List<(int, int, int, int)>();
            public (int Rows, int Columns)? FrozenPanes;
        }

        private readonly List<SLSheet> _sheets = new List<SLSheet>();
        private SLSheet _current;

        public SLDocument()
        {
            _current = new SLSheet { Name = DefaultFirstSheetName };
            _sheets.Add(_current);
        }

        public SLDocumentProperties DocumentProperties { get; } = new SLDocumentProperties();

        public bool AddWorksheet(string worksheetName)
        {
            if (string.IsNullOrWhiteSpace(worksheetName) || findSheet(worksheetName) != null) return false;
            _current = new SLSheet { Name = worksheetName };
            _sheets.Add(_current);
            return true;
        }

        public bool RenameWorksheet(string existingWorksheetName, string newWorksheetName)
        {
            var sheet = findSheet(existingWorksheetName);
            if (sheet == null || string.IsNullOrWhiteSpace(newWorksheetName)) return false;
            var clash = findSheet(newWorksheetName);
            if (clash != null && clash != sheet) return false;
            sheet.Name = newWorksheetName;
            return true;
        }

        public bool SelectWorksheet(string worksheetName)
        {
            var sheet = findSheet(worksheetName);
            if (sheet == null) return false;
            _current = sheet;
            return true;
        }

        public SLStyle CreateStyle() => new SLStyle();

        /// <summary>
        /// Takes only a string, whereas SpreadsheetLight's SLDocument has SetCellValue overloads
        /// for numbers, dates, booleans and other types; in this stub, non-string cell values come
        /// only from ImportDataTable rows.
        /// </summary>
        public bool SetCellValue(int rowIndex, int columnIndex, string data)
        {
            if (!isValid(rowIndex, columnIndex)) return false;
            _current.Values[(rowIndex, columnIndex)] = data;
            return true;
        }

        public bool SetCellStyle(int rowIndex, int columnIndex, SLStyle style)
            => SetCellStyle(rowIndex, columnIndex, rowIndex, columnIndex, style);

        public bool SetCellStyle(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex, SLStyle style)
        {
            if (!isValid(startRowIndex, startColumnIndex) || !isValid(endRowIndex, endColumnIndex)) return false;
            for (int r = Math.Min(startRowIndex, endRowIndex); r <= Math.Max(startRowIndex, endRowIndex); r++)
                for (int c = Math.Min(startColumnIndex, endColumnIndex); c <= Math.Max(startColumnIndex, endColumnIndex); c++)
                    _current.CellStyles[(r, c)] = style.MergedWith(null);
            return true;
        }

        public bool SetColumnStyle(int columnIndex, SLStyle style)
        {
            if (!isValid(1, columnIndex)) return false;
            _current.ColumnStyles[columnIndex] = style.MergedWith(null);
            return true;
        }

        public bool SetRowStyle(int rowIndex, SLStyle style)
        {
            if (!isValid(rowIndex, 1)) return false;
            _current.RowStyles[rowIndex] = style.MergedWith(null);
            return true;
        }

        public bool MergeWorksheetCells(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex)
        {
            if (!isValid(startRowIndex, startColumnIndex) || !isValid(endRowIndex, endColumnIndex)) return false;
            if (startRowIndex == endRowIndex && startColumnIndex == endColumnIndex) return false;
            _current.Merges.Add((Math.Min(startRowIndex, endRowIndex), Math.Min(startColumnIndex, endColumnIndex),
                                 Math.Max(startRowIndex, endRowIndex), Math.Max(startColumnIndex, endColumnIndex)));
            return true;
        }

        /// <summary>Draws an outline of the given style around the range.</summary>
        public void DrawBorder(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex, BorderStyleValues borderStyle)
        {
            if (!isValid(startRowIndex, startColumnIndex) || !isValid(endRowIndex, endColumnIndex)) return;
            int r1 = Math.Min(startRowIndex, endRowIndex), r2 = Math.Max(startRowIndex, endRowIndex);
            int c1 = Math.Min(startColumnIndex, endColumnIndex), c2 = Math.Max(startColumnIndex, endColumnIndex);
            for (int r = r1; r <= r2; r++)
            {
                for (int c = c1; c <= c2; c++)
                {
                    if (r != r1 && r != r2 && c != c1 && c != c2) continue;
                    var edge = new SLStyle();
                    if (r == r1) edge.Border.TopBorder.BorderStyle = borderStyle;
                    if (r == r2) edge.Border.BottomBorder.BorderStyle = borderStyle;
                    if (c == c1) edge.Border.LeftBorder.BorderStyle = borderStyle;
                    if (c == c2) edge.Border.RightBorder.BorderStyle = borderStyle;
                    _current.CellStyles[(r, c)] = _current.CellStyles.TryGetValue((r, c), out var existing)
                        ? existing.MergedWith(edge)
                        : edge;
                }
            }
        }

        /// <summary>Keeps the top <paramref name="numberOfTopMostRows"/> rows and the left <paramref name="numberOfLeftMostColumns"/> columns in view.</summary>
        public void FreezePanes(int numberOfTopMostRows, int numberOfLeftMostColumns)
        {
            _current.FrozenPanes = (Math.Max(0, numberOfTopMostRows), Math.Max(0, numberOfLeftMostColumns));
        }

        public bool HideColumn(int columnIndex)
        {
            if (!isValid(1, columnIndex)) return false;
            _current.HiddenColumns.Add(columnIndex);
            return true;
        }

        /// <summary>Writes the table's rows starting at the given cell, with the column names as a first row if asked.</summary>
        public bool ImportDataTable(int anchorRowIndex, int anchorColumnIndex, DataTable data, bool includeHeader)
        {
            if (data == null || !isValid(anchorRowIndex, anchorColumnIndex)) return false;
            int row = anchorRowIndex;
            if (includeHeader)
            {
                for (int c = 0; c < data.Columns.Count; c++)
                    _current.Values[(row, anchorColumnIndex + c)] = data.Columns[c].ColumnName;
                row++;
            }
            foreach (DataRow dataRow in data.Rows)
            {
                for (int c = 0; c < data.Columns.Count; c++)
                {
                    var value = dataRow[c];
                    if (value == null || value is DBNull)
                        _current.Values.Remove((row, anchorColumnIndex + c));
                    else
                        _current.Values[(row, anchorColumnIndex + c)] = value;
                }
                row++;
            }
            return true;
        }

        public void AutoFitColumn(int startColumnIndex, int endColumnIndex)
            => AutoFitColumn(startColumnIndex, endColumnIndex, 255d);

        /// <summary>Sizes each column to its longest shown text, up to <paramref name="maximumColumnWidth"/> characters.</summary>
        public void AutoFitColumn(int startColumnIndex, int endColumnIndex, double maximumColumnWidth)
        {
            int c1 = Math.Min(startColumnIndex, endColumnIndex), c2 = Math.Max(startColumnIndex, endColumnIndex);
            for (int c = Math.Max(1, c1); c <= c2; c++)
            {
                var longest = _current.Values
                    .Where(x => x.Key.Column == c && !isInsideMerge(x.Key.Row, x.Key.Column))
                    .Select(x => displayText(x.Value).Split('\n').Max(l => l.Length))
                    .DefaultIfEmpty(0)
                    .Max();
                if (longest == 0) continue;
                _current.ColumnWidths[c] = Math.Min(maximumColumnWidth, longest * 1.1 + 2);
            }
        }

        public void SaveAs(string fileName)
        {
            using (var document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                document.PackageProperties.Creator = DocumentProperties.Creator;
                document.PackageProperties.Created = DateTime.UtcNow;

                var workbookPart = document.AddWorkbookPart();
                var styles = new StyleTable();
                var activeTab = Math.Max(0, _sheets.IndexOf(_current));
                var sheets = new Sheets();
                uint sheetId = 1;

                foreach (var sheet in _sheets)
                {
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = buildWorksheet(sheet, styles, sheet == _current);
                    sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = sheet.Name });
                }

                var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = styles.Build();

                workbookPart.Workbook = new Workbook(
                    new BookViews(new WorkbookView { ActiveTab = (uint)activeTab }),
                    sheets);
                workbookPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Releases nothing in this stub, unlike SpreadsheetLight, whose SLDocument frees the
        /// in-memory package it holds when disposed.
        /// </summary>
        public void Dispose()
        {
        }

        private SLSheet findSheet(string name) =>
            _sheets.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        private static bool isValid(int row, int column) =>
            row >= 1 && row <= 1048576 && column >= 1 && column <= 16384;

        private bool isInsideMerge(int row, int column) =>
            _current.Merges.Any(m => row >= m.StartRow && row <= m.EndRow && column >= m.StartColumn && column <= m.EndColumn
                                     && (m.StartColumn != m.EndColumn));

        private static string displayText(object value) =>
            Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";

        private static string cellReference(int row, int column)
        {
            var letters = "";
            for (int c = column; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + row.ToString(CultureInfo.InvariantCulture);
        }

        private static Worksheet buildWorksheet(SLSheet sheet, StyleTable styles, bool isSelected)
        {
            var worksheet = new Worksheet();

            var sheetView = new SheetView { WorkbookViewId = 0U, TabSelected = isSelected };
            if (sheet.FrozenPanes is (int rows, int columns) && (rows > 0 || columns > 0))
            {
                var topLeft = cellReference(rows + 1, columns + 1);
                var pane = new Pane { TopLeftCell = topLeft, State = PaneStateValues.Frozen };
                if (columns > 0) pane.HorizontalSplit = columns;
                if (rows > 0) pane.VerticalSplit = rows;
                pane.ActivePane = rows > 0 && columns > 0 ? PaneValues.BottomRight
                                : rows > 0 ? PaneValues.BottomLeft : PaneValues.TopRight;
                sheetView.Append(pane);
                sheetView.Append(new Selection { Pane = pane.ActivePane, ActiveCell = topLeft, SequenceOfReferences = new ListValue<StringValue> { InnerText = topLeft } });
            }
            worksheet.Append(new SheetViews(sheetView));

            var columnIndexes = sheet.ColumnStyles.Keys.Concat(sheet.ColumnWidths.Keys).Concat(sheet.HiddenColumns).Distinct().OrderBy(x => x).ToList();
            if (columnIndexes.Count > 0)
            {
                var cols = new Columns();
                foreach (var c in columnIndexes)
                {
                    var column = new Column { Min = (uint)c, Max = (uint)c, Width = 9.140625 };
                    if (sheet.ColumnWidths.TryGetValue(c, out var width)) { column.Width = width; column.CustomWidth = true; }
                    if (sheet.ColumnStyles.TryGetValue(c, out var columnStyle)) column.Style = styles.IndexOf(columnStyle);
                    if (sheet.HiddenColumns.Contains(c)) column.Hidden = true;
                    cols.Append(column);
                }
                worksheet.Append(cols);
            }

            var sheetData = new SheetData();
            var rowIndexes = sheet.Values.Keys.Select(k => k.Row)
                .Concat(sheet.CellStyles.Keys.Select(k => k.Row))
                .Concat(sheet.RowStyles.Keys)
                .Distinct().OrderBy(x => x);
            foreach (var r in rowIndexes)
            {
                var row = new Row { RowIndex = (uint)r };
                if (sheet.RowStyles.TryGetValue(r, out var rowStyle))
                {
                    row.StyleIndex = styles.IndexOf(rowStyle);
                    row.CustomFormat = true;
                }

                var columnsInRow = sheet.Values.Keys.Where(k => k.Row == r).Select(k => k.Column)
                    .Concat(sheet.CellStyles.Keys.Where(k => k.Row == r).Select(k => k.Column))
                    .Distinct().OrderBy(x => x);
                foreach (var c in columnsInRow)
                {
                    // Column style, then row style, then the cell's own style: each layer sets only what it holds.
                    var style = new SLStyle();
                    if (sheet.ColumnStyles.TryGetValue(c, out var cs)) style = style.MergedWith(cs);
                    if (rowStyle != null) style = style.MergedWith(rowStyle);
                    if (sheet.CellStyles.TryGetValue((r, c), out var own)) style = style.MergedWith(own);

                    var cell = new Cell { CellReference = cellReference(r, c), StyleIndex = styles.IndexOf(style) };
                    if (sheet.Values.TryGetValue((r, c), out var value)) setCellValue(cell, value);
                    row.Append(cell);
                }
                sheetData.Append(row);
            }
            worksheet.Append(sheetData);

            if (sheet.Merges.Count > 0)
            {
                var merges = new MergeCells();
                foreach (var m in sheet.Merges)
                    merges.Append(new MergeCell { Reference = cellReference(m.StartRow, m.StartColumn) + ":" + cellReference(m.EndRow, m.EndColumn) });
                worksheet.Append(merges);
            }

            return worksheet;
        }

        private static void setCellValue(Cell cell, object value)
        {
            switch (value)
            {
                case bool b:
                    cell.DataType = CellValues.Boolean;
                    cell.CellValue = new CellValue(b ? "1" : "0");
                    break;
                case DateTime d:
                    cell.CellValue = new CellValue(d.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                    break;
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal:
                    var number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    if (double.IsNaN(number) || double.IsInfinity(number)) goto default;
                    cell.CellValue = new CellValue(number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                default:
                    // Writes every text value as an inline string, whereas SpreadsheetLight puts
                    // text in the workbook's shared string table.
                    cell.DataType = CellValues.InlineString;
                    cell.InlineString = new InlineString(new Text(Convert.ToString(value, CultureInfo.CurrentCulture) ?? "") { Space = SpaceProcessingModeValues.Preserve });
                    break;
            }
        }

        /// <summary>Collects the distinct styles in use and writes them as the workbook's stylesheet.</summary>
        private sealed class StyleTable
        {
            private readonly List<SLStyle> _styles = new List<SLStyle> { new SLStyle() };
            private readonly Dictionary<string, uint> _indexes = new Dictionary<string, uint>();

            public StyleTable()
            {
                _indexes[_styles[0].Signature] = 0;
            }

            public uint IndexOf(SLStyle style)
            {
                if (_indexes.TryGetValue(style.Signature, out var index)) return index;
                index = (uint)_styles.Count;
                _styles.Add(style);
                _indexes[style.Signature] = index;
                return index;
            }

            public Stylesheet Build()
            {
                var fonts = new List<string>();
                var fills = new List<string> { "none", "gray125" };
                var borders = new List<string>();
                var formats = new List<string>();
                var fontElements = new Fonts();
                var fillElements = new Fills(
                    new Fill(new PatternFill { PatternType = PatternValues.None }),
                    new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));
                var borderElements = new Borders();
                var formatElements = new NumberingFormats();
                var cellFormats = new CellFormats();

                foreach (var style in _styles)
                {
                    var fontKey = style.Font.Signature;
                    int fontId = fonts.IndexOf(fontKey);
                    if (fontId < 0)
                    {
                        fontId = fonts.Count;
                        fonts.Add(fontKey);
                        // Each font is written as 11-point Calibri, taking only bold and colour
                        // from the style, whereas SpreadsheetLight writes the font name, size and
                        // other font settings that a style holds.
                        var font = new Font();
                        if (style.Font.BoldIfSet == true) font.Append(new Bold());
                        font.Append(new FontSize { Val = 11 });
                        if (style.Font.FontColorIfSet is System.Drawing.Color fc) font.Append(new Color { Rgb = SLColor.ToHex(fc) });
                        font.Append(new FontName { Val = "Calibri" });
                        fontElements.Append(font);
                    }

                    int fillId = 0;
                    if (style.Fill.PatternType is PatternValues pattern && pattern != PatternValues.None)
                    {
                        var fillKey = style.Fill.Signature;
                        fillId = fills.IndexOf(fillKey);
                        if (fillId < 0)
                        {
                            fillId = fills.Count;
                            fills.Add(fillKey);
                            var patternFill = new PatternFill { PatternType = pattern };
                            if (style.Fill.ForegroundColor is System.Drawing.Color fg)
                                patternFill.Append(new ForegroundColor { Rgb = SLColor.ToHex(fg) });
                            fillElements.Append(new Fill(patternFill));
                        }
                    }

                    var borderKey = style.Border.Signature;
                    int borderId = borders.IndexOf(borderKey);
                    if (borderId < 0)
                    {
                        borderId = borders.Count;
                        borders.Add(borderKey);
                        borderElements.Append(new Border(
                            borderSide(new LeftBorder(), style.Border.LeftBorder),
                            borderSide(new RightBorder(), style.Border.RightBorder),
                            borderSide(new TopBorder(), style.Border.TopBorder),
                            borderSide(new BottomBorder(), style.Border.BottomBorder),
                            new DiagonalBorder()));
                    }

                    uint numberFormatId = 0;
                    if (!string.IsNullOrEmpty(style.FormatCode))
                    {
                        int formatIndex = formats.IndexOf(style.FormatCode);
                        if (formatIndex < 0)
                        {
                            formatIndex = formats.Count;
                            formats.Add(style.FormatCode);
                            formatElements.Append(new NumberingFormat { NumberFormatId = (uint)(164 + formatIndex), FormatCode = style.FormatCode });
                        }
                        numberFormatId = (uint)(164 + formatIndex);
                    }

                    var cellFormat = new CellFormat
                    {
                        FontId = (uint)fontId,
                        FillId = (uint)fillId,
                        BorderId = (uint)borderId,
                        NumberFormatId = numberFormatId,
                        FormatId = 0U,
                    };
                    if (fontId > 0) cellFormat.ApplyFont = true;
                    if (fillId > 0) cellFormat.ApplyFill = true;
                    if (!style.Border.IsEmpty) cellFormat.ApplyBorder = true;
                    if (numberFormatId > 0) cellFormat.ApplyNumberFormat = true;
                    if (style.HorizontalAlignment != null || style.WrapText != null)
                    {
                        var alignment = new Alignment();
                        if (style.HorizontalAlignment is HorizontalAlignmentValues h) alignment.Horizontal = h;
                        if (style.WrapText is bool wrap) alignment.WrapText = wrap;
                        cellFormat.Append(alignment);
                        cellFormat.ApplyAlignment = true;
                    }
                    cellFormats.Append(cellFormat);
                }

                fontElements.Count = (uint)fontElements.ChildElements.Count;
                fillElements.Count = (uint)fillElements.ChildElements.Count;
                borderElements.Count = (uint)borderElements.ChildElements.Count;
                cellFormats.Count = (uint)cellFormats.ChildElements.Count;

                var stylesheet = new Stylesheet();
                if (formatElements.ChildElements.Count > 0)
                {
                    formatElements.Count = (uint)formatElements.ChildElements.Count;
                    stylesheet.Append(formatElements);
                }
                stylesheet.Append(fontElements, fillElements, borderElements,
                    new CellStyleFormats(new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 0U }) { Count = 1U },
                    cellFormats,
                    new CellStyles(new CellStyle { Name = "Normal", FormatId = 0U, BuiltinId = 0U }) { Count = 1U });
                return stylesheet;
            }

            private static T borderSide<T>(T side, SLBorderProperties properties) where T : BorderPropertiesType
            {
                if (properties.BorderStyleIfSet is BorderStyleValues borderStyle)
                {
                    side.Style = borderStyle;
                    side.Append(new Color { Rgb = SLColor.ToHex(properties.ColorIfSet ?? System.Drawing.Color.Black) });
                }
                return side;
            }
        }
    }
}
