/*
 * Wraps an aggregate of aggregated simple chances for the Chance views. It turns the model's
 * top-level components into a list of ChanceComponentViewModel and exposes a combined Chance that
 * is recomputed whenever that list changes. Assigning ChanceModel, in the constructor or from
 * CheckForNewModel, rebuilds the list, sets the weakest-link strategy and wires AddComponent to
 * the new model. CheckForNewModel compares the model's shape with the configured "Universal"
 * template and replaces the model with a copy when they differ. It also mirrors the app
 * simulator's storage and reports whether the latest Monte Carlo run has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Configuration;

using ZenmeTix;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Models;

using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
	public class AggregateChanceViewModel : ReactiveObject,
		IChanceViewModel<Models.AggregateChance<Models.AggregateChance<Models.SimpleChance>>>,
		IHasRemovableViewModels<ChanceComponentViewModel>
	{
		private Models.IZone _Zone = null;
		public Models.IZone Zone
		{
			get { return _Zone; }
			set { this.RaiseAndSetIfChanged(ref _Zone, value); }
		}
		private ITrialDataStorage _MonteCarloStorage = null;
		public ITrialDataStorage MonteCarloStorage
		{
			get { return _MonteCarloStorage; }
			set { this.RaiseAndSetIfChanged(ref _MonteCarloStorage, value); }
		}
		private ISimulator _Simulator = null;
		public ISimulator Simulator
		{
			get { return _Simulator; }
			set { this.RaiseAndSetIfChanged(ref _Simulator, value); }
		}
		/// <summary>
		/// Holds the engine's StateChanged stream, and stays empty until the Simulator has a
		/// non-null Engine.
		/// </summary>
		ObservableAsPropertyHelper<IObservable<SimulationState>> _SimulationStateObs;
		public IObservable<SimulationState> SimulationStateObs
		{
			get { return _SimulationStateObs.Value; }
		}
		ObservableAsPropertyHelper<bool> _MCFinished;
		public bool MCFinished
		{
			// When no engine existed at construction, _MCFinished is never created and this
			// reports true.
			get { return _MCFinished?.Value ?? true; }
		}
		public IReactiveDerivedList<ChanceComponentViewModel> ViewModels { get; set; }
		/// <summary>
		/// Returns false and replaces ChanceModel with a fresh template copy when value's shape
		/// differs from the "Universal" template. The check runs only when an active prospect has
		/// zones and the PrimaryConfigFile setting names an existing file; otherwise it returns
		/// true. Example: a template of three components with 2, 4 and 1 subcomponents, checked
		/// against a value whose second component has 3, gives false.
		/// </summary>
		public bool CheckForNewModel(Models.AggregateChance<Models.AggregateChance<Models.SimpleChance>> value)
		{
			bool isCurrent = true;

			if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active != null && ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones.Count > 0
				&& File.Exists(ConfigurationManager.AppSettings["PrimaryConfigFile"]))
			{
				var comparison = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.LocalGeologicChanceTemplates["Universal"];
				// Comparing the top-level counts first guarantees that comparison.Components[i]
				// exists in the loop below.
				if (value.Components.Count != comparison.Components.Count) { isCurrent = false; }

				for (int i = 0; isCurrent && i < value.Components.Count; i++)
				{
					if (value.Components[i].Components.Count != comparison.Components[i].Components.Count)
					{
						isCurrent = false;
						break;
					}
				}

				if (!isCurrent)
				{
					// Builds new objects and copies each field into them, so the template's own
					// objects are not placed in the model; assigning ChanceModel rebuilds
					// ViewModels through the constructor's subscription.
					this.ChanceModel = new Models.AggregateChance<Models.AggregateChance<Models.SimpleChance>>();
					foreach (var component in comparison.Components)
					{
						Models.AggregateChance<Models.SimpleChance> comp = new Models.AggregateChance<Models.SimpleChance>()
						{
							Name = component.Name,
							Description = component.Description,
							Notes = component.Notes
						};

						foreach (var subcomponent in component.Components)
						{
							comp.Components.Add(new Models.SimpleChance()
							{
								Name = subcomponent.Name,
								Description = subcomponent.Description,
								Notes = subcomponent.Notes,
								Chance = subcomponent.Chance
							});
						}

						this.ChanceModel.Components.Add(comp);
					}
				}
			}

			return isCurrent;
		}
		/// <summary>
		/// Same check as the overload above, applied to the current ChanceModel and returning no
		/// result.
		/// </summary>
		public void CheckForNewModel()
		{
			bool isCurrent = true;
			if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active != null && ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones.Count > 0
				&& File.Exists(ConfigurationManager.AppSettings["PrimaryConfigFile"]))
			{
				var comparison = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.LocalGeologicChanceTemplates["Universal"];
				if (this.ChanceModel.Components.Count != comparison.Components.Count) { isCurrent = false; }

				for (int i = 0; isCurrent && i < this.ChanceModel.Components.Count; i++)
				{
					if (this.ChanceModel.Components[i].Components.Count != comparison.Components[i].Components.Count)
					{
						isCurrent = false;
						break;
					}
				}

				if (!isCurrent)
				{
					this.ChanceModel = new Models.AggregateChance<Models.AggregateChance<Models.SimpleChance>>();
					foreach (var component in comparison.Components)
					{
						Models.AggregateChance<Models.SimpleChance> comp = new Models.AggregateChance<Models.SimpleChance>()
						{
							Name = component.Name,
							Description = component.Description,
							Notes = component.Notes
						};

						foreach (var subcomponent in component.Components)
						{
							comp.Components.Add(new Models.SimpleChance()
							{
								Name = subcomponent.Name,
								Description = subcomponent.Description,
								Notes = subcomponent.Notes,
								Chance = subcomponent.Chance
							});
						}

						this.ChanceModel.Components.Add(comp);
					}
				}
			}
		}

		public AggregateChanceViewModel(Models.AggregateChance<Models.AggregateChance<Models.SimpleChance>> chanceModel)
		{
					this.ChanceModel = chanceModel;

			AddComponent = ReactiveCommand.Create(() => Unit.Default);

			// Keeps MonteCarloStorage following the simulator's Storage; the assignment below
			// seeds it with the current value.
			ZenmeTixApp.GetCurrent<Volumetrics.App>().Simulator
					.Changed(sim => sim.Storage)
					.Do((store) =>
					{
						this.MonteCarloStorage = store;
					})
					.Subscribe();
			this.MonteCarloStorage = ZenmeTixApp.GetCurrent<Volumetrics.App>().Simulator.Storage;
			this.Simulator = ZenmeTixApp.GetCurrent<Volumetrics.App>().Simulator;

			this.WhenAnyValue(x => x.Simulator.Engine)
				.Where(x => x != null)
				.Select(x => x.StateChanged)
				.ToProperty(this, x => x.SimulationStateObs, out _SimulationStateObs);

			// MCFinished is true only while the latest state event is Completed. It starts at true
			// and is updated on the main thread.
			SimulationStateObs?
				.Select(x => x.Event == SimulationEvents.Completed)
				.ToProperty(this, x => x.MCFinished, out _MCFinished, initialValue: true, scheduler: RxApp.MainThreadScheduler);

			this.WhenAnyValue(x => x.ChanceModel)
				.WhereNotNull()
				.Subscribe((model) =>
				{
					// Runs for every non-null ChanceModel, so ViewModels is rebuilt against the
					// new model; removing a view model removes its chance from this captured
					// model.
					this.InitializeViewModelCollection<Models.AggregateChance<Models.SimpleChance>, ChanceComponentViewModel>(
						baseCollection: model.Components,
						selector: (x) => new ChanceComponentViewModel(x),
						removeAction: (vm) =>
						{
							model.Components.Remove(vm.ChanceModel);
						});
					ViewModels.ChangeTrackingEnabled = true;

					// The weakest-link strategy is set on each assigned model, overriding whatever
					// it carried, before the first total is calculated.
					this.ChanceModel.Strategy = ChanceAggregationStrategy.WeakestLink;
					this.ChanceModel.CalculateChance();

					this.AddComponent
						.Subscribe(_ =>
						{
							model.Components
								.Add(new ZenmeTix.Volumetrics.Models.AggregateChance<Models.SimpleChance>
								{
									Name = "New chance sub-component"
								});
						});
				});

				// Recalculates the total on item changes, removals and a new ViewModels list; this
				// is the statement that assigns _Chance.
				Observable.Merge(
						this.ViewModels.ItemChanged
							.ToUnit(),
						this.WhenAnyValue(x => x.ViewModels)
							.WhereNotNull()
							.ToUnit(),
						this.ViewModels.ItemsRemoved
							.ToUnit()
						)
					.Select(a => ChanceModel.CalculateChance())
					.ToProperty(this, x => x.Chance, out _Chance);

			// WhenAnyObservable follows ViewModels when the list is replaced; the computed value
			// is discarded here.
			this.WhenAnyObservable(x => x.ViewModels.ItemChanged)
				.Select(_ => ChanceModel.CalculateChance())
				.Subscribe();
		}

		private Models.AggregateChance<Models.AggregateChance<Models.SimpleChance>> _ChanceModel;
		public Models.AggregateChance<Models.AggregateChance<Models.SimpleChance>> ChanceModel
		{
			get { return this._ChanceModel; }
			set { this.RaiseAndSetIfChanged(ref this._ChanceModel, value); }
		}

		private readonly ObservableAsPropertyHelper<double> _Chance;
		public double Chance { get { return _Chance.Value; } }

		public string Description
		{
			get { return this.ChanceModel?.Description ?? String.Empty; }
			// Reading gives an empty string when no model is set.
			set { this.RaiseAndSetIfChanged(this.ChanceModel, x => x.Description, value); }
		}

		/// <summary>
		/// Executing it is handled by the subscription made when a model is assigned, which appends
		/// a component named "New chance sub-component".
		/// </summary>
		public ReactiveCommand<Unit, Unit> AddComponent { get; }
	}
}
