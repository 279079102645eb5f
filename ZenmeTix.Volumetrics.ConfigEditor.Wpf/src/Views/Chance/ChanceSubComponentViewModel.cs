/*
 * Exposes one SimpleChance's chance value and description for editing, reading from and writing to
 * the model. It also provides a Remove command that only emits Unit.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance
{
	using ZenmeTix.Volumetrics.ConfigEditor.Wpf;
	using ZenmeTix.Volumetrics.Models;
	using ZenmeTix.Wpf;
	using ReactiveUI;
	using System.Reactive;

	public class ChanceSubComponentViewModel : ReactiveObject,
		IChanceViewModel<SimpleChance>,
		IRemovableViewModel
	{
		private SimpleChance? _ChanceModel;

		public ChanceSubComponentViewModel(SimpleChance chanceModel)
		{
			this.ChanceModel = chanceModel;

			this.Remove = ReactiveCommand.Create(() => Unit.Default);
		}

		public SimpleChance? ChanceModel
		{
			get => _ChanceModel;
			set => this.RaiseAndSetIfChanged(ref _ChanceModel, value);
		}

		public double Chance
		{
			// Reads as 1 when there is no model; writes go to the model's Chance.
			get => this.ChanceModel?.Chance ?? 1;
			set => this.RaiseAndSetIfChanged(this.ChanceModel, x => x.Chance, value);
		}

		public string Description
		{
			get => this.ChanceModel?.Description ?? string.Empty;
			set => this.RaiseAndSetIfChanged(this.ChanceModel, x => x.Description, value);
		}

		public ReactiveCommand<Unit, Unit> Remove
		{ get; }
	}
}
