using System.Collections.Generic;
using System.Data;

namespace ZenmeTix.MonteCarlo.DataExport.ExcelExporter;

/// <summary>
/// One worksheet of an export: its title and the tables placed on it, each at its own 1-based
/// start row and column.
/// </summary>
public class MultiTableGroup
{
    public string Title { get; set; }

    public List<(DataTable Table, int StartRow, int StartCol)> Tables { get; set; } = new List<(DataTable Table, int StartRow, int StartCol)>();
}
