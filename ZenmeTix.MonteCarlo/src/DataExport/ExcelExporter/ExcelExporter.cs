/*
 * Builds Excel workbooks from DataTables, reading layout and styling hints from the
 * ExtendedProperties of each table and column under the EPKey_ constants. The DataSet and group
 * overloads use SpreadsheetLight. For each table they write an optional merged title row, an
 * optional row of merged parent headers, a header row and then the imported data, with fill, font,
 * number-format and border styles taken from column properties. The DataSet path puts each table
 * at A1 of its own sheet and styles whole columns. The group path places several tables at given
 * positions on one sheet and styles only their cell ranges. The public static helpers turn
 * colours, parent groupings, number formats and column indexes into spreadsheet values, and one
 * overload builds an empty workbook with the Open XML SDK alone.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace ZenmeTix.MonteCarlo.DataExport.ExcelExporter;


public class ExcelExporter
{
    /// <summary>
    /// Keys into ExtendedProperties. HasParents, UseParentAndHeaderBorders, ShowTitle,
    /// TitleColorHex, FreezeHeaders, FrozenColumns and SubHeadRows are read from the table; the
    /// rest are read from each column. A missing boolean key reads as false, but a stored value of
    /// another type makes the (bool) cast throw InvalidCastException. Colour keys are parsed with
    /// ColorTranslator.FromHtml.
    /// </summary>
    public const string EPKey_HasParents = "HasParents";
    public const string EPKey_UseParentAndHeaderBorders = "UseParentAndHeaderBorders";
    public const string EPKey_ShowTitle = "ShowTitle";
    public const string EPKey_TitleColorHex = "TitleColorHex";
    public const string EPKey_FreezeHeaders = "FreezeHeaders";
    public const string EPKey_FrozenColumns = "FrozenColumns";
    public const string EPKey_HeaderTitle = "HeaderTitle";
    public const string EPKey_HeaderColorHex = "HeaderColorHex";
    public const string EPKey_ColumnColorHex = "ColumnColorHex";
    public const string EPKey_ColumnTextColorHex = "ColumnTextColorHex";
    public const string EPKey_ParentTitle = "ParentTitle";
    public const string EPKey_ParentColorHex = "ParentColorHex";
    public const string EPKey_ColumnNumberFormat = "ColumnNumberFormat";
    public const string EPKey_SubHeadRows = "SubHeadRows";
    public const string EPKey_UseColumnBorders = "UseColumnBorders";
    public const string EPKey_UseHeaderWrap = "UseHeaderWrap";


    /// <summary>
    /// Builds an empty workbook: a workbook part, one worksheet part with no rows, and a Sheets
    /// list whose single entry points at that worksheet part by its relationship id.
    /// </summary>
    public static void CreateExcelDocument(string fileName)
    {
        // Create a spreadsheet document by supplying the filepath.
        // By default, AutoSave = true, Editable = true, and Type = xlsx.
        using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create
            (fileName, SpreadsheetDocumentType.Workbook))
        {
            // Add a WorkbookPart to the document.
            spreadsheetDocument.PackageProperties.Creator = "RoseRA";
            spreadsheetDocument.PackageProperties.Created = DateTime.UtcNow;
            WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();

            // Add a WorksheetPart to the WorkbookPart.
            WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            // Add Sheets to the Workbook.
            Sheets sheets = workbookpart.Workbook.AppendChild(new Sheets());

            // Append a new worksheet and associate it with the workbook.
            Sheet sheet = new Sheet() { Id = workbookpart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet 1" };
            // A worksheet part is listed in the workbook only through a Sheet entry in Sheets, so
            // this link is what makes the sheet exist for Excel.
            sheets.Append(sheet);


            workbookpart.Workbook.Save();
        }
    }


    /// <summary>
    /// Wraps the table in a new DataSet so it takes the multi-sheet path with one sheet. A
    /// DataTable can belong to only one DataSet, so a table already in another set makes Tables.Add
    /// throw ArgumentException.
    /// </summary>
    public static void CreateExcelDocument(string fileName, DataTable singleDataTable)
    {
        var ds = new DataSet();
        ds.Tables.Add(singleDataTable);

        CreateExcelDocument(fileName, ds);
        GC.Collect();
    }


    /// <summary>
    /// Writes each table of the set to its own worksheet named after its TableName, with its block
    /// starting at A1, and saves the workbook to fileName.
    /// </summary>
    public static void CreateExcelDocument(string fileName, DataSet dataSet)
    {
        using (SLDocument sl = new SLDocument())
        {
            sl.DocumentProperties.Creator = "Example Analytics";


            bool isFirst = true;
            foreach (DataTable dataTable in dataSet.Tables)
            {
                // A new SLDocument already holds one default sheet, so the first table renames it
                // and each later table adds a sheet. The later writes go to that current sheet.
                if (!isFirst)
                {
                    sl.AddWorksheet(dataTable.TableName);
                }
                else
                {
                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, dataTable.TableName);
                }

                int rowIndex = 1;
                int colIndex = 1;

                // Column styles are set on whole sheet columns before any cell is written, so
                // every cell in those columns, including the data, carries the fill, font colour,
                // number format and border. The title, parent and header cells written next get
                // their own cell styles over that.
                SetColumnStyles(sl, dataTable, rowIndex, colIndex);

                // Each optional row pushes the headers and data down by one row. With both title
                // and parents on, the title is row 1, the parents row 2, the headers row 3 and the
                // data starts at row 4.
                if ((bool)(dataTable.ExtendedProperties[EPKey_ShowTitle] ?? false))
                {
                    WriteDataTableTitle(sl, dataTable, rowIndex, colIndex);
                    rowIndex++;
                }

                if ((bool)(dataTable.ExtendedProperties[EPKey_HasParents] ?? false))
                {
                    WriteParentHeaders(sl, dataTable, rowIndex, colIndex);
                    rowIndex++;
                }

                colIndex = 1;


                WriteHeaders(sl, dataTable, rowIndex, colIndex);
                rowIndex++;


                colIndex = 1;

                // The last argument is false, so column names are not imported again; WriteHeaders
                // has already filled the header row.
                sl.ImportDataTable(rowIndex, colIndex, dataTable, false);
                // Autofits columns 1 through Columns.Count, which are this table's columns because
                // it starts at column 1. The third argument caps the fitted width.
                sl.AutoFitColumn(colIndex, dataTable.Columns.Count, 20);

                isFirst = false;
            }

            // Makes the first table's sheet the active one in the saved file. An empty DataSet
            // skips the loop, and then Tables[0] throws here.
            sl.SelectWorksheet(dataSet.Tables[0].TableName);
            try
            {
                sl.SaveAs(fileName);
            }
            catch (Exception e)
            {
                // Save errors are written to the console and then rethrown to the caller.
                Console.WriteLine(e.Message);
                throw;
            }
        }
        GC.Collect();
    }


    public static void CreateExcelDocument(string fileName, MultiTableGroup group)
    {
        // Wraps the single group in a one-element list.
        CreateExcelDocument(fileName, [group]);
    }


    /// <summary>
    /// Writes each group to its own sheet named after group.Title. Each entry of group.Tables gives
    /// a table and the 1-based row and column where its block starts, so one sheet can hold several
    /// tables. The same hidden columns are hidden on every sheet.
    /// </summary>
    public static void CreateExcelDocument(string fileName, List<MultiTableGroup> groups, List<int> hiddenColumnList = null)
    {
        using (SLDocument sl = new SLDocument())
        {
            sl.DocumentProperties.Creator = "Example Analytics";

            bool isFirst = true;
            foreach (var group in groups)
            {
                if (!isFirst)
                {
                    sl.AddWorksheet(group.Title);
                }
                else
                {
                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, group.Title);
                }

                if (hiddenColumnList != null)
                {
                    foreach (var index in hiddenColumnList)
                    {
                        // Indexes are SpreadsheetLight column numbers, 1-based, so 1 is column A.
                        sl.HideColumn(index);
                    }
                }
                foreach ((DataTable table, int rowIndex, int colIndex) in group.Tables)
                {
                    // This is a working copy, so the start row from the tuple stays unchanged
                    // while the copy moves down past the title, parent and header rows.
                    var rowIndex2 = rowIndex;
                    if ((bool)(table.ExtendedProperties[EPKey_ShowTitle] ?? false))
                    {
                        WriteDataTableTitle(sl, table, rowIndex2, colIndex);
                        rowIndex2++;
                    }

                    if ((bool)(table.ExtendedProperties[EPKey_HasParents] ?? false))
                    {
                        WriteParentHeaders(sl, table, rowIndex2, colIndex);
                        rowIndex2++;
                    }

                    WriteHeaders(sl, table, rowIndex2, colIndex);
                    rowIndex2++;

                    // Styles only this table's data cells rather than whole sheet columns, so
                    // other tables placed in the same columns keep their own styling.
                    SetCellStyles(sl, table, rowIndex2, colIndex);

                    sl.ImportDataTable(rowIndex2, colIndex, table, false);

                    // SubHeadRows must be a List<int> of zero-based offsets from the first data
                    // row; any other stored type makes the cast throw. A list needs more than one
                    // entry to be applied.
                    var rows = (List<int>)(table.ExtendedProperties[EPKey_SubHeadRows] ?? new List<int>());
                    if (rows.Count > 1)
                    {
                        SetRowSubHeadsBold(sl, rows, rowIndex2);
                    }
                    sl.AutoFitColumn(colIndex, table.Columns.Count);
                }


                isFirst = false;
            }

            // An empty groups list makes groups[0] throw ArgumentOutOfRangeException here.
            sl.SelectWorksheet(groups[0].Title);
            try
            {
                sl.SaveAs(fileName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
            GC.Collect();
        }
    }


    /// <summary>
    /// Builds one style per table column. Sheet column i takes its settings from table column i -
    /// colIndex, so with colIndex 1, sheet column 3 uses table column 2.
    /// </summary>
    private static void SetColumnStyles(SLDocument sl, DataTable dataTable, int rowIndex, int colIndex)
    {
        for (int i = colIndex; i < dataTable.Columns.Count + colIndex; i++)
        {
            SLStyle style = sl.CreateStyle();

            // Missing colour keys become "", and the fill or font colour is then left unset.
            var columnColor = dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ColumnColorHex]?.ToString() ?? "";
            var columnTextColor = dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ColumnTextColorHex]?.ToString() ?? "";
            if (columnColor != "")
            {
                System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(columnColor);
                // The fill uses a much lighter form of the column colour; for example, a channel
                // of 100 becomes 239.
                color = GetLighterShade(color);

                style.Fill.SetPatternType(PatternValues.Solid);
                style.Fill.SetPatternForegroundColor(color);
            }
            if (columnTextColor != "")
            {
                style.Font.FontColor = System.Drawing.ColorTranslator.FromHtml(columnTextColor);
            }

            // Turns a .NET-style format such as "N2" into an Excel format code; a column without
            // the key gets "#,##0.00".
            style.FormatCode = ConvertNumberFormat(dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ColumnNumberFormat]?.ToString());

            if ((bool)(dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_UseColumnBorders] ?? false))
            {
                //Set Right Border value based on Parent data.
                try
                {
                    // A ParentTitle that differs from the next column's marks the edge of a parent
                    // group and gets a medium right border; inside a group the border is thin. For
                    // the last column, the lookup of the next column is past the end of the
                    // collection and throws, and the catch gives it a thin border.
                    if (dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ParentTitle]?.ToString() != dataTable.Columns[(i - colIndex) + 1].ExtendedProperties[EPKey_ParentTitle]?.ToString())
                    {
                        style.Border.RightBorder.BorderStyle = BorderStyleValues.Medium;
                    }
                    else
                    {
                        style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    }
                }
                catch
                {
                    style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                }

                // The black colour applies to whichever border weight was chosen above.
                style.Border.RightBorder.Color = System.Drawing.Color.Black;
            }



            sl.SetColumnStyle(i, style);
        }
    }


    /// <summary>
    /// Follows the same style rules as SetColumnStyles but applies each style to a cell range in
    /// column i: from rowIndex down through Rows.Count rows. For example, 10 rows starting at row 4
    /// are styled from row 4 to row 13.
    /// </summary>
    private static void SetCellStyles(SLDocument sl, DataTable dataTable, int rowIndex, int colIndex)
    {

        SLStyle style;
        for (int i = colIndex; i < dataTable.Columns.Count + colIndex; i++)
        {
            style = sl.CreateStyle();

            var columnColor = dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ColumnColorHex]?.ToString() ?? "";
            var columnTextColor = dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ColumnTextColorHex]?.ToString() ?? "";
            if (columnColor != "")
            {
                System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(columnColor);
                color = GetLighterShade(color);

                style.Fill.SetPatternType(PatternValues.Solid);
                style.Fill.SetPatternForegroundColor(color);
            }
            if (columnTextColor != "")
            {
                style.Font.FontColor = System.Drawing.ColorTranslator.FromHtml(columnTextColor);
            }
            style.FormatCode = ConvertNumberFormat(dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ColumnNumberFormat]?.ToString());

            if ((bool)(dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_UseColumnBorders] ?? false))
            {
                //Set Right Border value based on Parent data.
                try
                {
                    if (dataTable.Columns[i - colIndex].ExtendedProperties[EPKey_ParentTitle]?.ToString() != dataTable.Columns[(i - colIndex) + 1].ExtendedProperties[EPKey_ParentTitle]?.ToString())
                    {
                        style.Border.RightBorder.BorderStyle = BorderStyleValues.Medium;
                    }
                    else
                    {
                        style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    }
                }
                catch
                {
                    style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                }

                style.Border.RightBorder.Color = System.Drawing.Color.Black;
            }
            sl.SetCellStyle(rowIndex, i, rowIndex + dataTable.Rows.Count - 1, i, style);
        }
    }


    /// <summary>
    /// Writes one merged, bold, centred cell for each run of adjacent columns that share a
    /// ParentTitle, moving left to right from colIndex. It gets the runs from GetParentData.
    /// </summary>
    private static void WriteParentHeaders(SLDocument sl, DataTable dataTable, int rowIndex, int colIndex)
    {
        //Write parent headers.
        var parentData = GetParentData(dataTable);
        foreach (var data in parentData)
        {
            var title = data.Title;
            var colorHex = data.ColorHex;
            var span = data.ColSpan;

            // Line breaks in a parent title are written as spaces in the cell.
            string key = title.Replace(Environment.NewLine, " ");

            // A run without ParentColorHex comes back from GetParentData as "#ffffff", so its text
            // is black.
            var color = System.Drawing.ColorTranslator.FromHtml(colorHex);
            var contrastColor = GetContrastingColor(color);

            var style = sl.CreateStyle();
            style.Fill.SetPatternType(PatternValues.Solid);
            style.Fill.SetPatternForegroundColor(color);
            style.SetFontColor(contrastColor);
            style.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
            style.Font.Bold = true;
            // The style goes only on the run's first cell, which becomes the visible cell once the
            // range is merged.
            sl.SetCellStyle(rowIndex, colIndex, style);

            sl.SetCellValue(rowIndex, colIndex, key);
            // For example, a run with ColSpan 3 that starts at column 2 merges columns 2 to 4, and
            // the next run starts at column 5.
            sl.MergeWorksheetCells(rowIndex, colIndex, rowIndex, colIndex + span - 1);
            if ((bool)(dataTable.ExtendedProperties[EPKey_UseParentAndHeaderBorders] ?? false))
            {
                sl.DrawBorder(rowIndex, colIndex, rowIndex, colIndex + span - 1, BorderStyleValues.Medium);
            }
            colIndex += span;
        }
    }


    /// <summary>
    /// Writes one bold, centred header cell per column, moving left to right from colIndex. Each
    /// cell holds the column's HeaderTitle when it is set and not empty, and the ColumnName
    /// otherwise.
    /// </summary>
    private static void WriteHeaders(SLDocument sl, DataTable dataTable, int rowIndex, int colIndex)
    {
        //Write header columns.
        foreach (DataColumn column in dataTable.Columns)
        {
            string title = column.ExtendedProperties[EPKey_HeaderTitle]?.ToString() ?? "";
            if (title == "")
            {
                title = column.ColumnName;
            }

            SLStyle style = sl.CreateStyle();

            if ((bool)(column.ExtendedProperties[EPKey_UseHeaderWrap] ?? false))
            {
                style.SetWrapText(true);
            }

            // Header cells get thin right and bottom borders. With parent rows on, the right
            // border turns medium where the next column's ParentTitle differs, matching the data
            // borders. A missing ParentTitle makes ToString throw, and the empty catch then keeps
            // the thin border; the last column also stays thin.
            if ((bool)(dataTable.ExtendedProperties[EPKey_UseParentAndHeaderBorders] ?? false))
            {
                style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                style.Border.RightBorder.Color = System.Drawing.Color.Black;
                style.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;
                style.Border.BottomBorder.Color = System.Drawing.Color.Black;


                if ((bool)(dataTable.ExtendedProperties[EPKey_HasParents] ?? false))
                {
                    var index = dataTable.Columns.IndexOf(column);
                    if (index < dataTable.Columns.Count)
                    {
                        try
                        {
                            if (dataTable.Columns[index].ExtendedProperties[EPKey_ParentTitle].ToString() != dataTable.Columns[index + 1].ExtendedProperties[EPKey_ParentTitle].ToString())
                            {
                                style.Border.RightBorder.BorderStyle = BorderStyleValues.Medium;
                            }
                        }
                        catch { }
                    }
                }
            }

            //Calculate color and contrast:
            var headerColor = System.Drawing.ColorTranslator.FromHtml(column.ExtendedProperties[EPKey_HeaderColorHex]?.ToString() ?? "#ffffff");
            // Without HeaderColorHex the fill is white, and the contrast rule then picks black
            // text.
            var contrastColor = GetContrastingColor(headerColor);

            style.Fill.SetPatternType(PatternValues.Solid);
            style.Fill.SetPatternForegroundColor(headerColor);
            style.SetFontColor(contrastColor);
            style.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
            style.Font.Bold = true;
            sl.SetCellStyle(rowIndex, colIndex, style);
            sl.SetCellValue(rowIndex, colIndex, title);

            colIndex++;

            var freezeHeaders = (bool)(dataTable.ExtendedProperties[EPKey_FreezeHeaders] ?? false);

            //Freeze Row Headers
            if (freezeHeaders)
            {
                var frozenColumns = 0;
                var param = dataTable.ExtendedProperties[EPKey_FrozenColumns]?.ToString();
                if (!string.IsNullOrWhiteSpace(param))
                    int.TryParse(param, out frozenColumns);

                // rowIndex is the header row, so every row down through the header stays frozen,
                // including any title and parent rows above it, along with frozenColumns columns
                // on the left. A FrozenColumns value that is missing or fails to parse freezes no
                // columns.
                sl.FreezePanes(rowIndex, frozenColumns);
            }
        }
    }


    /// <summary>
    /// Writes TableName into one cell merged across as many columns as the table has. The style is
    /// applied to the whole range before merging, and text wrapping is on. A fixed default fill is
    /// used when TitleColorHex is missing.
    /// </summary>
    private static void WriteDataTableTitle(SLDocument sl, DataTable dataTable, int rowIndex, int colIndex)
    {
        //Write DataTable Title.

        string title = dataTable.TableName?.ToString() ?? "";
        int span = dataTable.Columns.Count;

        SLStyle style = sl.CreateStyle();
        var tableTitleColor = System.Drawing.ColorTranslator.FromHtml(dataTable.ExtendedProperties[EPKey_TitleColorHex]?.ToString() ?? "#3c7f9b");
        var contrastColor = GetContrastingColor(tableTitleColor);

        style.Fill.SetPatternType(PatternValues.Solid);
        style.Fill.SetPatternForegroundColor(tableTitleColor);
        style.SetFontColor(contrastColor);
        style.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
        style.SetWrapText(true);
        style.Font.Bold = true;

        sl.SetCellStyle(rowIndex, colIndex, rowIndex, colIndex + span - 1, style);
        sl.SetCellValue(rowIndex, colIndex, title);
        sl.MergeWorksheetCells(rowIndex, colIndex, rowIndex, colIndex + span - 1);
    }


    /// <summary>
    /// Bolds whole sheet rows. Each entry in rows is an offset added to rowOffset, which is the
    /// first data row; for example, with a first data row of 4, entries 0 and 3 bold rows 4 and 7.
    /// </summary>
    private static void SetRowSubHeadsBold(SLDocument sl, List<int> rows, int rowOffset)
    {
        var style = new SLStyle();
        style.Font.Bold = true;

        foreach (var row in rows)
        {
            int rowIndex = row + rowOffset;

            sl.SetRowStyle(rowIndex, style);
        }
    }


    public string SanitizeSheetName(string sheetName)
    {
        return sheetName;
    }


    /// <summary>
    /// Maps a zero-based column index to Excel letters: 0 is A, 25 is Z, 26 is AA, 701 is ZZ and
    /// 702 is AAA.
    /// </summary>
    public static string GetExcelColumnName(int columnIndex)
    {
        if (columnIndex < 26)
            return ((char)('A' + columnIndex)).ToString();

        char firstChar;
        char secondChar;
        char thirdChar;

        // Two letters cover indexes 26 through 701. For example, 27 gives 27 / 26 = 1, which is
        // 'A', and 27 % 26 = 1, which is 'B', so the name is "AB".
        if (columnIndex < 702)
        {
            firstChar = (char)('A' + (columnIndex / 26) - 1);
            secondChar = (char)('A' + (columnIndex % 26));

            return string.Format("{0}{1}", firstChar, secondChar);
        }
        else
        {
            int remainder;
            // Each first letter covers 676 indexes. When the middle quotient comes out 0, it
            // borrows from the first letter instead of giving a letter before 'A'. For example,
            // 1377 divides as 2 remainder 25, then 0 remainder 25; this becomes 1 and 26, so the
            // name is "AZZ".
            int quotient = Math.DivRem(columnIndex, 676, out remainder);
            int quotient2 = Math.DivRem(remainder, 26, out remainder);
            if (quotient2 == 0)
            {
                quotient2 = 26;
                quotient--;
            }

            firstChar = (char)('A' + quotient - 1);
            secondChar = (char)('A' + quotient2 - 1);
            thirdChar = (char)('A' + remainder);

            return string.Format("{0}{1}{2}", firstChar, secondChar, thirdChar);
        }
    }


    /// <summary>
    /// Collapses adjacent columns with equal ParentTitle into runs. Each run carries its title, the
    /// colour of its first column (white if none) and its column count. For example, titles A, A,
    /// B, A give (A,2), (B,1), (A,1). A table with no columns makes Columns[0] throw.
    /// </summary>
    public static List<(string Title, string ColorHex, int ColSpan)> GetParentData(DataTable table)
    {
        var dataList = new List<(string Title, string ColorHex, int ColSpan)>();

        var parentTitle = table.Columns[0].ExtendedProperties[EPKey_ParentTitle]?.ToString() ?? string.Empty;
        var parentColor = table.Columns[0].ExtendedProperties[EPKey_ParentColorHex]?.ToString() ?? "#ffffff";
        var currentParent = (parentTitle, parentColor, 1);


        for (int i = 1; i < table.Columns.Count; i++)
        {
            if (table.Columns[i].ExtendedProperties[EPKey_ParentTitle]?.ToString() == currentParent.Item1)
            {
                currentParent.Item3++;
            }
            else
            {
                dataList.Add(currentParent);
                parentTitle = table.Columns[i].ExtendedProperties[EPKey_ParentTitle]?.ToString() ?? string.Empty;
                parentColor = table.Columns[i].ExtendedProperties[EPKey_ParentColorHex]?.ToString() ?? "#ffffff";
                currentParent = (parentTitle, parentColor, 1);
            }
        }
        dataList.Add(currentParent);

        return dataList;
    }


    public static System.Drawing.Color GetContrastingColor(System.Drawing.Color color)
    {
        double brightness;
        int R, G, B;

        R = color.R;
        G = color.G;
        B = color.B;

        // Weighted brightness from 0 to 1. White gives 1.0 and gets black text; pure red gives
        // 0.299 and gets white text.
        brightness = (0.299 * R + 0.587 * G + 0.114 * B) / 255d;
        if (brightness > 0.55)
        {
            return System.Drawing.Color.Black;
        }
        else
        {
            return System.Drawing.Color.White;
        }
    }


    public static System.Drawing.Color GetLighterShade(System.Drawing.Color color)
    {
        // Get RGB values
        float r = color.R;
        float g = color.G;
        float b = color.B;

        // Increase RGB values to make the color lighter
        r = (255 - r) * 0.9f + r;
        // Moves each channel 90 percent of the way toward 255 and keeps alpha. The int cast
        // truncates, so a channel of 0 becomes 229.5 and then 229.
        g = (255 - g) * 0.9f + g;
        b = (255 - b) * 0.9f + b;

        // Return new color
        return System.Drawing.Color.FromArgb(color.A, (int)r, (int)g, (int)b);
    }


    /// <summary>
    /// Reads the first character as the kind and the rest as a count of decimals. "N2" gives
    /// "#,##0.00", "C0" gives "$#,##0" and "N" alone gives "#,##0". Unrecognised kinds such as "F3"
    /// fall back to "#,##0.00".
    /// </summary>
    public static string ConvertNumberFormat(string format)
    {
        string lowerFormatted = format?.ToLowerInvariant() ?? string.Empty;

        if (string.IsNullOrEmpty(lowerFormatted))
            return "#,##0.00";

        // The count is everything after the first character; a count that is not a positive number
        // adds no decimal part.
        var numberString = lowerFormatted.Substring(1);
        var returnString = System.String.Empty;
        var afterDecimalPointString = System.String.Empty;

        if (Int32.TryParse(numberString, out int afterDecimalPoints) && afterDecimalPoints > 0)
        {
            afterDecimalPointString += "."
                                       + String.Concat(Enumerable.Repeat("0", afterDecimalPoints));
        }

        if (format.Contains("P"))
        {
            // The result is a single "0" digit placeholder, the decimals and "%". For
            // "P2" that is "0.00%".
            returnString = "0" + afterDecimalPointString + "%";
        }
        else if (format.Contains("N"))
        {
            returnString = "#,##0" + afterDecimalPointString;
        }
        else if (format.ToLowerInvariant().StartsWith("c"))
        {
            returnString = "$#,##0" + afterDecimalPointString;
        }
        else
        {
            returnString = "#,##0.00";
        }
        return returnString;
    }

}
