/*
 * Holds a flat list of selectable entries and a selection mode: in single-selection mode,
 * selecting one entry deselects every other, and a command deselects them all.
 */
using System.Reactive.Linq;
using ReactiveUI;
using System;
using System.Linq;
using System.Collections.Generic;
using ZenmeTix.Extensions;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Contains elements and defines, how many items may be selected.
    /// </summary>
    public class SelectorViewModel<T> : ReactiveObject, ISelectorViewModel<T>
     where T : ISelectorItemViewModel
    { 
        public SelectorViewModel()
        {
            // ChangeTrackingEnabled makes the list report its items' property changes through
            // ItemChanged, which the subscription below relies on.
            ItemVMs = new ReactiveUI.Legacy.ReactiveList<T> { ChangeTrackingEnabled = true };

            // When an entry becomes selected in single-selection mode, every other entry in
            // ItemVMs is deselected.
            ItemVMs.ItemChanged.Where(x => x.PropertyName == nameof(ISelectorItemViewModel.IsSelected) && x.Sender.IsSelected).Select(x => x.Sender)
                .Where(a => Mode == SelectorMode.SingleSelection)
                .Subscribe(item =>
                {
                    ItemVMs.Where(x => !x.Equals(item)).ForEach(x => x.IsSelected = false);
                });

            // Clears every entry, whatever the Mode.
            DeselectAll = ReactiveCommand.Create(() => ItemVMs.ForEach(x => x.IsSelected = false));
        }

        public IReactiveList<T> ItemVMs { get; }

        /// <summary>
        /// The non-generic interface sees the same entries through OfType, which also drops null
        /// entries.
        /// </summary>
        IEnumerable<ISelectorItemViewModel> ISelectorViewModel.ItemVMs => ItemVMs.OfType<ISelectorItemViewModel>();

        private SelectorMode _Mode;
        public SelectorMode Mode
        {
            get => _Mode;
            set => this.RaiseAndSetIfChanged(ref _Mode, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeselectAll { get; }
    }
}
