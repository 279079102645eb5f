using ReactiveUI;

#nullable enable

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <inheritdoc/>
    public class AggregateChanceViewBase : ReactiveUserControl<AggregateChanceViewModel> {}
}
