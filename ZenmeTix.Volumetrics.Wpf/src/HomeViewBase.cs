/*
 * Gives views a ReactiveUI user control base typed to MainViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class HomeViewBase : ReactiveUserControl<MainViewModel>
    {
        public HomeViewBase()
        {

        }
    }
}
