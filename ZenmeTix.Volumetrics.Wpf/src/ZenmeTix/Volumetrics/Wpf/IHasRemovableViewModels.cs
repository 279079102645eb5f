namespace ZenmeTix.Volumetrics.Wpf
{
    /// <summary>
    /// Contract for containers whose child view models can each ask to be removed.
    /// </summary>
    public interface IHasRemovableViewModels<T> : IHasViewModels<T>
    {
    }
}
