/*
 * Closes ReactiveUserControl over OptionNetPayDirectViewModel, giving derived controls a typed
 * ViewModel property without adding behaviour.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;


namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class OptionNetPayDirectBase : ReactiveUserControl<OptionNetPayDirectViewModel>
    {
        public OptionNetPayDirectBase()
        {
        }
    }
}
