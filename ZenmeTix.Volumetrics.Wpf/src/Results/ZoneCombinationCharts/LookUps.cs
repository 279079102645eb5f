/*
 * Pairs a display label with an enum value so a combobox can show text while binding the choice.
 * Both classes raise change notifications through ReactiveUI's RaiseAndSetIfChanged, so setting
 * either property updates bound views.
 */
using ZenmeTix.Volumetrics.Models.Results;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    /// <summary>
    /// The chartboard view model builds one of these per option and reads Selection to pick the
    /// geologic or commercial result list.
    /// </summary>
    public class GeologicOrCommercialSelectionItem : ReactiveObject
    {
        private string _Name;
        private GeologicOrCommercial _Selection;
        public string Name
        {
            get => _Name;
            set => this.RaiseAndSetIfChanged(ref _Name, value);
        }

        public GeologicOrCommercial Selection
        {
            get => _Selection;
            set => this.RaiseAndSetIfChanged(ref _Selection, value);
        }
    }

    public class ChanceWeightedOrSuccessOnlySelectionItem : ReactiveObject
    {
        private string _Name;
        private ChanceWeightedOrSuccessOnly _Selection;
        public string Name
        {
            get => _Name;
            set => this.RaiseAndSetIfChanged(ref _Name, value);
        }

        public ChanceWeightedOrSuccessOnly Selection
        {
            get => _Selection;
            set => this.RaiseAndSetIfChanged(ref _Selection, value);
        }
    }
}
