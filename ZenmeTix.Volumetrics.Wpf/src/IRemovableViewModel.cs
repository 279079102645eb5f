using System.Reactive;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// A simple interface used to identify view models that can be removed
    /// </summary>
    public interface IRemovableViewModel
    {
        ReactiveCommand<Unit, Unit> Remove { get; }
    }
}
