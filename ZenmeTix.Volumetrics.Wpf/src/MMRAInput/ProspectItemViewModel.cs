/*
 * View model for one imported prospect row, holding the source file name and the Prospect. Only
 * Prospect raises change notifications.
 */
using System.Reactive.Linq;
using ReactiveUI;
using Humanizer;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public class ProspectItemViewModel : ReactiveObject
    {
        /// <summary>
        /// The all-null placeholder keeps Prospect non-null until the constructor assigns the real
        /// one.
        /// </summary>
        private Prospect _Prospect = new Prospect(null, null, null, null, null);

        public ProspectItemViewModel(Prospect prospect, string fileName)
        {
            FileName = fileName;
            Prospect = prospect;
        }
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Prospect"/>.
        /// </summary>
        public Prospect Prospect
        {
            get => _Prospect;
            set => this.RaiseAndSetIfChanged(ref _Prospect, value);
        }
    }
}
