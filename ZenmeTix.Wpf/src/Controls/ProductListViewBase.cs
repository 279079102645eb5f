/*
 * Closes ReactiveUserControl over ProductListViewModel, giving ProductListView a non-generic base.
 */
using System.Reactive.Linq;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
  public class ProductListViewBase : ReactiveUserControl<ProductListViewModel>
  {
    public ProductListViewBase()
    {
    }
  }
}
