/*
 * Wraps a SimpleChance model for binding, exposing its Chance and Description and a Remove
 * command.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views;
using ZenmeTix.Volumetrics.Wpf.Views.Chance;
using ZenmeTix.Wpf;
using ReactiveUI;
using System.Reactive;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf
{
    public class ChanceSubComponentViewModel : ReactiveObject, IChanceViewModel<SimpleChance>, IRemovableViewModel
    {
        public ChanceSubComponentViewModel(SimpleChance chanceModel)
        {
            ChanceModel = chanceModel;
            // The command only emits Unit.Default, so any removal effect comes from whatever
            // subscribes to Remove.
            Remove = ReactiveCommand.Create(() => Unit.Default);
        }

        private SimpleChance _ChanceModel;
        public SimpleChance ChanceModel
        {
            get { return _ChanceModel; }
            set { this.RaiseAndSetIfChanged(ref _ChanceModel, value); }
        }

        public double Chance
        {
            // With no model, reads fall back to 1.0 here and to an empty string for Description,
            // so bindings get values instead of a null reference error.
            get { return ChanceModel?.Chance ?? 1.0; }
            set { this.RaiseAndSetIfChanged(ChanceModel, x => x.Chance, value); }
        }

        public string Description
        {
            get { return ChanceModel?.Description ?? string.Empty; }
            set { this.RaiseAndSetIfChanged(ChanceModel, x => x.Description, value); }
        }

        public ReactiveCommand<Unit, Unit> Remove { get; }
    }
}
