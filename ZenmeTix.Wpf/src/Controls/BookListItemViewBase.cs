/*
 * Base for list item views bound to a BookListItemViewModel through ReactiveUI.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	public class BookListItemViewBase : ReactiveUserControl<BookListItemViewModel>
    {
        public BookListItemViewBase()
        {
        }
    }
}
