/*
 * Contract marking view models that expose a command to remove them.
 */
using System.Reactive;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf
{
    public interface IRemovableViewModel
    {
        ReactiveCommand<Unit, Unit> Remove { get; }
    }
}
