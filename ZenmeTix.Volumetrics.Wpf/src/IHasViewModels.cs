using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// This provides a interface for view containers that contain other view models (lists).
    /// </summary>
    public interface IHasViewModels<T>
    {
        IReactiveDerivedList<T> ViewModels { get; set; }
    }
}
