/*
 * A view model over a nested aggregate chance model. Whenever ChanceModel becomes non-null, it
 * rebuilds the component view-model list over that model's Components, and removing an item
 * deletes the matching component from that model. It also re-subscribes AddComponent so new
 * components go to the current model. Chance is recomputed from the whole model whenever an item
 * in the current list changes or is removed, and reads 0 until the first such event.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance
{
	using ZenmeTix;
	using ZenmeTix.Extensions;
	using ZenmeTix.Volumetrics.ConfigEditor.Wpf;
	using ZenmeTix.Volumetrics.Models;
	using ZenmeTix.Volumetrics.Wpf;
	using ZenmeTix.Volumetrics.Wpf.Views;
	using ZenmeTix.Volumetrics.Wpf.Views.Chance;
	using ZenmeTix.Wpf;
	using ReactiveUI;
	using ReactiveUI.Legacy;
	using System;
	using System.Collections.Generic;
	using System.Reactive;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;

	public class AggregateChanceViewModel : ReactiveObject,
		IChanceViewModel<AggregateChance<AggregateChance<SimpleChance>>>,
		IHasRemovableViewModels<ChanceComponentViewModel>
	{
		private AggregateChance<AggregateChance<SimpleChance>> _ChanceModel;

		/// <summary>
		/// Starts at 0 and holds the value of the last CalculateChance call triggered by the list
		/// events below.
		/// </summary>
		private readonly ObservableAsPropertyHelper<double> _Chance;

		/// <summary>
		/// Holds only the latest AddComponent subscription. Assigning a new one disposes the old,
		/// so clicks never add to a model that has been replaced.
		/// </summary>
		private readonly SerialDisposable _AddComponentSubscription = new SerialDisposable();

		public AggregateChanceViewModel()
		{
			// The templates come from the running application's custom config, so this constructor
			// needs that app to be current.
			var config = UIHelpers.CurrentApp().CustomConfig;
			this.LocalChanceTemplates = config.LocalGeologicChanceTemplates;

			this.AddComponent = ReactiveCommand.Create(() => Unit.Default);

			this.WhenAnyValue(x => x.ChanceModel)
				.WhereNotNull()
				.Subscribe(model =>
				{
					this.InitializeViewModelCollection(model.Components,
						x => new ChanceComponentViewModel(x),
						vm => model.Components.Remove(vm.ChanceModel));
					// Change tracking makes ItemChanged fire when a property of a component view
					// model changes, which is what drives the Chance recalculation.
					this.ViewModels!.ChangeTrackingEnabled = true;

					// A new subscription is added each time the model changes and the previous one
					// is disposed, so one click adds a component only to the current model.
					_AddComponentSubscription.Disposable = this.AddComponent.Subscribe(_ =>
					{
						// Each new component starts with one default sub-component, so it is never
						// created empty.
						var model2 = new AggregateChance<SimpleChance>
						{
							Name = "New chance Component",
						};

						model2.Components.Add(new()
						{
							Description = "New chance sub-component",
						});

						model.Components.Add(model2);
					});
				});

			// Switch drops the events of a replaced list, so only the list for the current model
			// triggers a recalculation.
			this.WhenAnyValue(x => x.ViewModels)
				.WhereNotNull()
				.Select(x => Observable.Merge(
					x.ItemChanged.ToUnit(),
					x.ItemsRemoved.ToUnit()))
				.Switch()
				.Select(_ => this.ChanceModel!.CalculateChance())
				.ToProperty(
					this,
					x => x.Chance,
					out _Chance,
					0);
		}

		public IReactiveDerivedList<ChanceComponentViewModel>? ViewModels
		{ get; set; }

		public IDictionary<string, AggregateChance<AggregateChance<SimpleChance>>> LocalChanceTemplates
		{ get; set; }

		public AggregateChance<AggregateChance<SimpleChance>>? ChanceModel
		{
			get => _ChanceModel;
			set => this.RaiseAndSetIfChanged(ref _ChanceModel, value);
		}

		public double Chance => _Chance.Value;

		/// <summary>
		/// The text is stored on the model; without a model it reads as an empty string.
		/// </summary>
		public string Description
		{
			get => this.ChanceModel?.Description ?? string.Empty;
			set => this.RaiseAndSetIfChanged(this.ChanceModel, x => x.Description, value);
		}

		public ReactiveCommand<Unit, Unit> AddComponent
		{ get; }
	}
}
