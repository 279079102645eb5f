/*
 * Contract for containers exposing a settable reactive derived list of child view models.
 */
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf
{
    public interface IHasViewModels<T>
    {
        IReactiveDerivedList<T> ViewModels { get; set; }
    }
}
