/*
 * Groups a TrialDataViewer, two selector view models and two parameterless commands for one filter
 * panel. ReactiveUI change notification is raised only for the two selector properties.
 */
using System.Reactive.Subjects;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System.Reactive;

namespace ZenmeTix.Wpf.Controls
{
    public class TrialDataFilterViewModel : ReactiveObject
    {
        /// <summary>
        /// Has a protected setter, so only this class or a subclass can assign it. It raises no
        /// change notification.
        /// </summary>
        public TrialDataViewer Viewer { get; protected set; }

        private FilterSelectorViewModel _FilterSelectorVm;
        public FilterSelectorViewModel FilterSelectorVm
        {
            get => _FilterSelectorVm;
            // Raises PropertyChanged only when the new reference differs from the stored one.
            set => this.RaiseAndSetIfChanged(ref _FilterSelectorVm, value);
        }

        private DynamicPropertySelectorViewModel _PropertySelectorVm;
        public DynamicPropertySelectorViewModel PropertySelectorVm
        {
            get => _PropertySelectorVm;
            set => this.RaiseAndSetIfChanged(ref _PropertySelectorVm, value);
        }

        /// <summary>
        /// The Unit input and output mean the command takes no parameter and produces no meaningful
        /// value.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ApplyFilter { get; protected set; }

        public ReactiveCommand<Unit, Unit> RemoveFilter { get; protected set; }
    }
}
