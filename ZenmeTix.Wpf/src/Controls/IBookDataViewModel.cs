/*
 * Declares a view model that holds a single settable book.
 */
namespace ZenmeTix.Wpf.Controls
{
    public interface IBookDataViewModel
    {
        IBook Book { get; set; }
    }
}
