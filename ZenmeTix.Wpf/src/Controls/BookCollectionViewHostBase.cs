/*
 * Closes ReactiveUserControl over BookCollectionViewHostViewModel as a non-generic base class.
 */
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf.Controls
{
	public class BookCollectionViewHostBase : ReactiveUserControl<BookCollectionViewHostViewModel>
	{
		
	} 
}
