/*
 * Declares a small simulation view model with a title, a trial count, a legacy reactive list of
 * series view models, and Invalidate.
 */
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf.Controls
{
    public interface IMiniSimViewModel
    {
        string Title { get; set; }
        int Trials { get; set; }
        ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel> SeriesViewModels { get; }

        ReactiveCommand<Unit, Unit> Invalidate { get; }
    }
}
