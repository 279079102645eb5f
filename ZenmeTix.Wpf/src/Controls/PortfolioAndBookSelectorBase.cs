/*
 * Fixes ReactiveUserControl to PortfolioAndBookSelectorViewModel as a non-generic base for
 * PortfolioAndBookSelector.
 */
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class PortfolioAndBookSelectorBase :
        ReactiveUserControl<PortfolioAndBookSelectorViewModel>
    {
    }
}
