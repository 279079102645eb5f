/*
 * Contract for view models exposing a ReactiveUI command named Remove that takes and returns no
 * value.
 */
using System.Reactive;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views
{
    public interface IRemovableViewModel
    {
        ReactiveCommand<Unit, Unit> Remove { get; }
    }
}
