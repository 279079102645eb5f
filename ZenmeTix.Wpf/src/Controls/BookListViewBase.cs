/*
 * Closes ReactiveUserControl over IBookListViewModel as a non-generic base class.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class BookListViewBase : ReactiveUserControl<IBookListViewModel>
    {
    }
}
