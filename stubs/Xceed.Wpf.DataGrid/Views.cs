// Stand-in for the Xceed grid's views and themes: a view holds the theme it is given.
namespace Xceed.Wpf.DataGrid.Views
{
    /// <summary>A look for the grid; the stand-in grid keeps it but draws plainly.</summary>
    public abstract class Theme
    {
    }

    /// <summary>How the grid lays out its rows.</summary>
    public abstract class ViewBase
    {
        public Theme Theme { get; set; }
    }

    /// <summary>Rows under a header, one cell per column.</summary>
    public class TableView : ViewBase
    {
    }
}

namespace Xceed.Wpf.DataGrid.ThemePack
{
    public class Windows10Theme : Xceed.Wpf.DataGrid.Views.Theme
    {
    }
}
