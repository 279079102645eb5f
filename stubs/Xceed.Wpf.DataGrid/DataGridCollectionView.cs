// Stand-in for the Xceed grid's collection view: the sorting, grouping and filtering are those of
// WPF's ListCollectionView over the source items.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IEnumerable source)
            : base(source as IList ?? (source ?? new object[0]).Cast<object>().ToList())
        {
        }
    }
}
