using ZenmeTix.Wpf.Helpers;
using ReactiveUI;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Non-generic base class for NewProductDialog, deriving from
    /// ReactiveUserControl&lt;NewProductDialogViewModel&gt;.
    /// </summary>
    public class NewProductDialogBase : ReactiveUserControl<NewProductDialogViewModel>
    {
    }
}
