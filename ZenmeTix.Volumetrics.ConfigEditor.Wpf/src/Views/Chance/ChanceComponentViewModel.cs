/*
 * A view model wrapping one aggregate of simple chances. It builds a tracked list of sub-component
 * view models over the model's Components, and removing one deletes its SimpleChance from the
 * model. AddSubComponent appends a new SimpleChance to the model. Chance is recomputed from the
 * model when a sub-component changes or is removed, and once when ViewModels is first non-null.
 * The Remove and ShowHelp commands only emit Unit; their effects come from subscribers such as the
 * view.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance
{
	using ZenmeTix;
	using ZenmeTix.Extensions;
	using ZenmeTix.Helpers;
	using ZenmeTix.Volumetrics.ConfigEditor.Wpf;
	using ZenmeTix.Volumetrics.Models;
	using ZenmeTix.Wpf;
	using ReactiveUI;
	using ReactiveUI.Legacy;
	using System;
	using System.Reactive;
	using System.Reactive.Linq;

	public class ChanceComponentViewModel : ReactiveObject,
		IChanceViewModel<AggregateChance<SimpleChance>>,
		IHasRemovableViewModels<ChanceSubComponentViewModel>,
		IRemovableViewModel
	{
		private AggregateChance<SimpleChance>? _ChanceModel;

		private readonly ObservableAsPropertyHelper<double> _Chance;

		public ChanceComponentViewModel(AggregateChance<SimpleChance> chanceModel)
		{
			// A null model is rejected before the collection below reads its Components.
			Ensure.ArgumentNotNull(chanceModel, nameof(chanceModel));

			this.ChanceModel = chanceModel;
			this.InitializeViewModelCollection(this.ChanceModel.Components,
				x => new ChanceSubComponentViewModel(x),
				vm => this.ChanceModel!.Components.Remove(vm.ChanceModel));
			// Change tracking makes edits to a sub-component, such as its Chance, raise
			// ItemChanged and so trigger a recalculation.
			this.ViewModels!.ChangeTrackingEnabled = true;

			this.AddSubComponent = ReactiveCommand.Create(() => Unit.Default);

			this.AddSubComponent.Subscribe(_ =>
			{
				this.ChanceModel!.Components.Add(new(1)
				{
					Description = "New chance sub-component",
				});
			});

			// The WhenAnyValue source emits the current list on subscribe, so Chance is computed
			// at construction instead of staying at 0. ItemChanged and ItemsRemoved are taken from
			// the list that exists at construction.
			Observable.Merge(
					this.ViewModels.ItemChanged.ToUnit(),
					this.WhenAnyValue(x => x.ViewModels)
						.WhereNotNull()
						.ToUnit(),
					this.ViewModels.ItemsRemoved.ToUnit())
				.Select(_ => this.ChanceModel!.CalculateChance())
				.ToProperty(
					this,
					x => x.Chance,
					out _Chance,
					0);

			this.Remove = ReactiveCommand.Create(() => Unit.Default);
			this.ShowHelp = ReactiveCommand.Create(() => Unit.Default);
		}

		public IReactiveDerivedList<ChanceSubComponentViewModel>? ViewModels
		{ get; set; }

		/// <summary>
		/// The name lives on the model; it reads as an empty string when there is no model.
		/// </summary>
		public string Name
		{
			get => this.ChanceModel?.Name ?? string.Empty;
			set => this.RaiseAndSetIfChanged(this.ChanceModel, x => x.Name, value);
		}

		public AggregateChance<SimpleChance>? ChanceModel
		{
			get => _ChanceModel;
			set => this.RaiseAndSetIfChanged(ref _ChanceModel, value);
		}

		public double Chance => _Chance.Value;

		public string Description
		{
			get => this.ChanceModel?.Description ?? string.Empty;
			set => this.RaiseAndSetIfChanged(this.ChanceModel, x => x.Description, value);
		}

		public ReactiveCommand<Unit, Unit> Remove
		{ get; }

		public ReactiveCommand<Unit, Unit> AddSubComponent
		{ get; }

		public ReactiveCommand<Unit, Unit> ShowHelp
		{ get; }
	}
}
