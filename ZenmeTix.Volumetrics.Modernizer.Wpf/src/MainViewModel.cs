/*
 * An empty reactive view model that the main window resolves from Splat and uses as its
 * DataContext.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Modernizer.Wpf
{
    public class MainViewModel : ReactiveObject
    {
        public MainViewModel()
        {
        }
    }
}
