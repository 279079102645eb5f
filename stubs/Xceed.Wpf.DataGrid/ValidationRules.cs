// Stand-in for the Xceed grid's cell validation rules: the grid runs a column's rules on a cell's
// value when its edit ends.
using System.Globalization;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid.ValidationRules
{
    /// <summary>What the grid knows about the cell being validated.</summary>
    public class CellValidationContext
    {
        internal CellValidationContext()
        {
        }
    }

    public abstract class CellValidationRule
    {
        public abstract ValidationResult Validate(object value, CultureInfo culture, CellValidationContext context);
    }
}
