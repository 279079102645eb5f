/*
 * Backs the main window. It builds the reactive commands that create, open, save, close and switch
 * prospects. It derives the window title and the home-screen flag from the active prospect and
 * active portfolio streams. The constructor reads the application config once to set the
 * correlation and distribution display options. New prospects get their units moved onto the
 * allowed set from the custom prospect config and receive one default zone. Loaded files pass a
 * modernizer check, CO2 option cleanup and, if needed, correlation regeneration. Closing asks the
 * view through an interaction, then saves or discards, removes the prospect and its results view
 * model, and activates another prospect.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Json;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Random;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Volumetrics.Wpf.Views;
using ZenmeTix.Wpf;
using Microsoft.Win32;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace ZenmeTix.Volumetrics.Wpf
{
	public class MainViewModel : ReactiveObject
	{
		public MainViewModel()
		{
             ((App)(Application.Current)).Log.Information("MainViewModel constructor starting...");
			// Seeds the new-prospect inputs so the create command is enabled from the start; its
			// can-execute stream rejects a null or whitespace name.
			NewProspectName = $"New Prospect";
			NewProspectDateInput = DateTime.Now;

			// Recomputes whenever the name or date changes. For example, clearing the name box to
			// "  " disables CreateNewProspect until text is typed again.
			var canCreateNewProspectObservable =
				this.WhenAnyValue(x => x.NewProspectName, x => x.NewProspectDateInput,
					(a, b) => new { Name = a, RefDate = b })
					.Select(x => (!string.IsNullOrWhiteSpace(x.Name) && x.RefDate != null));
			
			// Subscribing to ThrownExceptions sends command failures to the log. ReactiveUI
			// otherwise routes unobserved command exceptions to its default exception handler.
			CreateNewProspect = ReactiveCommand.CreateFromObservable<IProspect>(createNewProspectAsync, canCreateNewProspectObservable);
			CreateNewProspect.ThrownExceptions.Subscribe(x => LogHost.Log(this).Error(x));
			// The parameter is an optional results view model. With none, or one without a
			// prospect, the command opens a file dialog instead.
			LoadProspect = ReactiveCommand.CreateFromObservable<ResultsViewModel, IProspect>(loadProspectAsync);
			LoadProspect.ThrownExceptions.Subscribe(x => LogHost.Log(this).Error(x));
			// The flag is true while no portfolio is active, and it starts true before the first
			// emission. ObserveOn keeps the property notifications on the UI thread.
			_ShouldShowHome = ZenmeTixApp.Current.Portfolios.ActiveChanged
				.ObserveOn(RxApp.MainThreadScheduler)
				.Select(x => x == null)
				.ToProperty(this, nameof(ShouldShowHome), initialValue: true);
				SaveAs = ReactiveCommand.CreateFromObservable<bool>(saveAsProspectAsync);
			SaveAs.ThrownExceptions.Subscribe(x => LogHost.Log(this).Error(x));
			Save = ReactiveCommand.CreateFromObservable<bool>(saveProspectAsync);
			Save.ThrownExceptions.Subscribe(x => LogHost.Log(this).Error(x));
			LoadDump = ReactiveCommand.CreateFromObservable<(bool wasCancelled, Prospect prospect, ITrialDataStorage dump, Exception exception)>(loadDumpAsync);
			// These commands do nothing here beyond signalling that they ran. Anything subscribed
			// to their execution supplies the behaviour.
			Debug = ReactiveCommand.Create(RxUiHelpers.NoOp);
			ClosePortfolio = ReactiveCommand.CreateFromObservable<IProspect, IProspect>(closePortfolio);
			CorrelationsAreEnabled = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.CorrelationsAreEnabled;
			// When correlations are switched off, the stored correlation definitions in the app
			// config are emptied each time this view model is constructed.
			if (!CorrelationsAreEnabled)
			{
				ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CorrelationDefinitions.Clear();
			}

			// These UI settings are copied from the config once, at construction. Nothing in this
			// class watches the config for later changes.
			ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption =
				ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionLimitOption;
			ZenmeTixApp.UiConfig.DistributionPopout_StDevVisibility = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings
				.ShowStandardDeviation ? Visibility.Visible : Visibility.Collapsed;
			// AverageOfAll maps to the arithmetic mean; every other DistributionMean value maps to
			// the truncated mean.
			ZenmeTixApp.UiConfig.WindowedPercentileFilter_MeanCalculationMethod = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config
				.DistributionSettings.DistributionMean == DistributionMeanType.AverageOfAll
				? MeanCalculationMethod.Arithmetic
				: MeanCalculationMethod.Truncated;

			// Each active prospect maps to a stream of its Name changes, which re-emits that
			// prospect. Switch drops the previous prospect's subscription when the active one
			// changes. A null prospect, Data or Metadata yields a single null, which gives the
			// title without a name suffix.
			_Title = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged
				.Select(prospect => prospect?.Data?.Metadata?.Changed(x => x.Name).Select(_ => prospect) ?? Observable.Return<IProspect>(null))
				.Switch()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Select(prospect => prospect == null
					? $"ZenmeTix {AppInfoText}"
					: $"ZenmeTix {AppInfoText} - {prospect.Data.Metadata.Name}")
				.ToProperty(this, nameof(Title), initialValue: null);

            OpenImportMMRAWindow = ReactiveCommand.Create(RxUiHelpers.NoOp);
			OpenSimulationWindow = ReactiveCommand.Create(RxUiHelpers.NoOp);

			// Results can be opened only while the simulator reports that it is done and has
			// results. The state is observed on the UI thread.
			var canOpenCurrentResults = 
				ZenmeTixApp.CurrentMonteCarlo.Simulator.IsDoneAndHasResults(RxApp.MainThreadScheduler);
			OpenCurrentResults = ReactiveCommand.Create(RxUiHelpers.NoOp, canOpenCurrentResults);
			GoHome = ReactiveCommand.Create(RxUiHelpers.NoOp);
			// Activation goes through Observable.Start, which runs on Rx's default scheduler
			// rather than the main-thread scheduler used by the other commands.
			ActivateProspect = ReactiveCommand.CreateFromObservable<IProspect, Unit>(activateProspect);
            Zoom = 1;
            ((App)(Application.Current)).Log.Information($"...MainViewModel constructor finished.");
        }

		public string AppInfoText => $"RoseRA {ZenmeTixApp.Current.AppVersion}";

		private readonly ObservableAsPropertyHelper<string> _Title;
		public string Title => _Title.Value;

		/// <summary>
		/// Maps each prospect to the results view model shown for it. Entries are added when a
		/// results view model is reopened, and removed when a prospect closes or its view model is
		/// reassigned.
		/// </summary>
		public Dictionary<IProspect, ResultsViewModel> ResultsViewModels { get; } = new Dictionary<IProspect, ResultsViewModel>();
		private readonly ObservableAsPropertyHelper<bool> _ShouldShowHome;
		public bool ShouldShowHome => _ShouldShowHome.Value;

		private double _Zoom = 1.0;

		public double Zoom
		{
			set => this.RaiseAndSetIfChanged(ref _Zoom, value);
			get => _Zoom;
		}
		private bool _CorrelationsAreEnabled = false;

		public bool CorrelationsAreEnabled
		{
			set => this.RaiseAndSetIfChanged(ref _CorrelationsAreEnabled, value);
			get => _CorrelationsAreEnabled;
		}

		private IEnumerable<WorkflowMenuItem> _MenuItems = null;

		public IEnumerable<WorkflowMenuItem> MenuItems
		{
			get => _MenuItems;
			set => this.RaiseAndSetIfChanged(ref _MenuItems, value);
		}

		/// <summary>
		/// The view's handler answers with the prospect and a choice code: 0 saves, 1 saves as, 2
		/// discards. A null prospect in the answer ends the command with no output. Any other code
		/// leaves the prospect open but still emits it.
		/// </summary>
		public Interaction<IProspect, (IProspect prospect, int result) > ConfirmClosePortfolio { get; }
			= new Interaction<IProspect, (IProspect prospect, int result)>();
		/// <summary>
		/// Both subjects replay their latest value, so a late subscriber immediately receives the
		/// most recent value.
		/// </summary>
		public ISubject<bool> IsWorking = new ReplaySubject<bool>(1);
		public ISubject<Prospect> FinishedImport = new ReplaySubject<Prospect>(1);
		/// <summary>
		/// The view's handler answers with the path of the dump file to load.
		/// </summary>
		public Interaction<Unit, string> ConfirmLoadDump { get; } = new Interaction<Unit, string>();

		#region New Prospect
		public ReactiveCommand<Unit, IProspect> CreateNewProspect { get; }

		private string _NewProspectName;
		public string NewProspectName
		{
			get => _NewProspectName;
			set { this.RaiseAndSetIfChanged(ref _NewProspectName, value); }
		}

		private DateTime _NewProspectDate;
		public DateTime NewProspectDateInput
		{
			get => _NewProspectDate;
			set { this.RaiseAndSetIfChanged(ref _NewProspectDate, value); }
		}


		private IObservable<IProspect> createNewProspectAsync()
		{
			// Defer builds the prospect at execution time, using the name and date current when
			// the command runs rather than when it was created.
			return Observable.Defer(() =>
			{
				var prospect = Prospect.CreateDefault(NewProspectName, NewProspectDateInput);
                // Set the default distribution settings to the ones used when the user last opened/saved a prospect.
                prospect.Config.DistributionSettings = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings;

                // Update the prospect based on the user's custom prospect config
                if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig != null)
                {
                    var LastSavedCustomProspectConfig = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig;
                    prospect.Config.ProspectUnits.DefaultGasConversionFactor = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.DefaultGasConversionFactor;
                    prospect.Config.ProspectUnits.IsGasConversionFactorLocked = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.IsGasConversionFactorLocked;
                    prospect.Config.ProspectUnits.AllowedUnits = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.AllowedUnits ?? new AllowedUnitsModel();
                    prospect.Config.ProspectUnits.CO2MassVolumeConversion = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.Copy();
                    // This reads the null-coalesced AllowedUnits assigned above.
                    prospect.Config.ProspectUnits.EquivalentResource = prospect.Config.ProspectUnits.AllowedUnits.LockedEquivalentResource;

                    // Liquid-unit checks run once, top to bottom, and each moves a disallowed unit
                    // one step along MBO, MMBO, MCubicMetres, MMCubicMetres, then back to MBO. For
                    // example, a disallowed MBO with MMBO allowed ends at MMBO. If MMBO is also
                    // disallowed, the next check moves it to MCubicMetres in the same pass.
                    if (prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MBO == false)
                    {
                        prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MMBO;
                    }
                    if (prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MMBO == false)
                    {
                        prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MCubicMetres;
                    }
                    if (prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MMCubicMetres;
                    }
                    if (prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MMCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MBO;
                    }

                    // The gas ring runs MMCubicF, BCubicF, MCubicMetres, MMCubicMetres,
                    // BCubicMetres, then back to MMCubicF. Its cubic-metre steps read the
                    // IsAllowed_Gas_ flags, which are separate from the liquid flags.
                    if (prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MMCubicF == false)
                    {
                        prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.BCubicF;
                    }
                    if (prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BCubicF == false)
                    {
                        prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.MCubicMetres;
                    }
                    if (prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Gas_MCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.MMCubicMetres;
                    }
                    if (prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Gas_MMCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.BCubicMetres;
                    }
                    if (prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.MMCubicF;
                    }

                    // Depth units swap: a disallowed Feet becomes Metres, and a disallowed Metres
                    // becomes Feet. The second check sees the result of the first.
                    if (prospect.Config.ProspectUnits.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Feet && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Feet == false)
                    {
                        prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                    }
                    if (prospect.Config.ProspectUnits.DepthAndThicknessUnits == ProspectUnitsTypes.DepthAndThicknessUnits.Metres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Metres == false)
                    {
                        prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Feet;
                    }

                    // Area units step from Acres to Hectares to SquareKm, then back to Acres.
                    if (prospect.Config.ProspectUnits.AreaUnits == ProspectUnitsTypes.AreaUnits.Acres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Acres == false)
                    {
                        prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Hectares;
                    }
                    if (prospect.Config.ProspectUnits.AreaUnits == ProspectUnitsTypes.AreaUnits.Hectares && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Hectares == false)
                    {
                        prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.SquareKm;
                    }
                    if (prospect.Config.ProspectUnits.AreaUnits == ProspectUnitsTypes.AreaUnits.SquareKm && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_SquareKM == false)
                    {
                        prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Acres;
                    }

                    // Rock volume steps from AcreFeet to ThousandsOfAcreFeet,
                    // ThousandsOfCubicMetres, MillionsOfCubicMetres and BillionsOfCubicMetres,
                    // then back to AcreFeet. Each check sees the previous check's result.
                    if (prospect.Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_AcreFeet == false)
                    {
                        prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet;
                    }

                    if (prospect.Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_ThousandsOfAcreFeet == false)
                    {
                        prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres;
                    }

                    if (prospect.Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_ThousandsOfCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres;
                    }

                    if (prospect.Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MillionsOfCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres;
                    }

                    if (prospect.Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BillionsOfCubicMetres == false)
                    {
                        prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.AcreFeet;
                    }

                    // Yield steps from BblMCF_AcreFeet to MetresCubed_Hectare to
                    // MetresCubed_KilometreSquared, then back to BblMCF_AcreFeet.
                    if (prospect.Config.ProspectUnits.YieldUnits == ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BblMCF_AcreFeet == false)
                    {
                        prospect.Config.ProspectUnits.YieldUnits = ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare;
                    }

                    if (prospect.Config.ProspectUnits.YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MetresCubed_Hectare == false)
                    {
                        prospect.Config.ProspectUnits.YieldUnits = ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared;
                    }

                    if (prospect.Config.ProspectUnits.YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared && prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MetresCubed_KilometreSquared == false)
                    {
                        prospect.Config.ProspectUnits.YieldUnits = ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet;
                    }
                }
                // Create default parameters
                var zone = new Zone($"{newZoneName(prospect)} - Click here to edit", prospect);
                zone.ColorHex = ColorGenerator.NewHex();
                // This reads the prospect's default gas factor after any custom config has been
                // applied above, so the zone matches the prospect's units.
                zone.GasConversionFactor = prospect.Config.ProspectUnits.DefaultGasConversionFactor;
                zone.Random = new ZoneRandom();
                zone.Random.RandomNumberSequenceOption = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.RandomNumberSequenceOption;

                // Both chance values come from the templates stored under the "Universal" key.
                zone.Chances.SharedChance = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.SharedChanceTemplates["Universal"].Copy();
                zone.Chances.GeologicChance = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.LocalGeologicChanceTemplates["Universal"].Copy();
                // Add one zone
                prospect.Data.Zones.Add(zone);
				// The prospect is registered with the prospect list before it is activated.
				ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Load.FromObject(prospect);
				ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(prospect);
				return Observable.Return(prospect);
			}).SubscribeOn(RxApp.MainThreadScheduler);
		}

		/// <summary>
		/// Picks the first name "Zone N" with N starting at Books.Count + 1 that no existing book
		/// uses. For example, two books named "Zone 1" and "Zone 3" give "Zone 3" first, which is
		/// taken, so the result is "Zone 4".
		/// </summary>
		string newZoneName(IProspect prospect)
		{
			var counter = 1;
			var newName = $"Zone {prospect.Data.Books.Count + counter}".ToTitleCase();
			while (prospect.Data.Books.Any(x => x.Name == newName))
			{
				counter++;
				newName = $"Zone {prospect.Data.Books.Count + counter}".ToTitleCase();
			}
			return newName;
		}

		#endregion

		#region Window Openers


		/// <summary>
		/// These do nothing themselves; OpenCurrentResults is the only one with a can-execute gate.
		/// </summary>
		public ReactiveCommand<Unit, Unit> OpenImportMMRAWindow { get; }
		public ReactiveCommand<Unit, Unit> OpenSimulationWindow { get; }
		public ReactiveCommand<Unit, Unit> OpenCurrentResults { get; }
		public ReactiveCommand<Unit, Unit> GoHome { get; }

		#endregion

		#region Closing
		public ReactiveCommand<IProspect, IProspect> ClosePortfolio { get; protected set; }

		IObservable<IProspect> closePortfolio(IProspect portfolio)
		{
			// Handle waits for the view's answer to the close prompt. Saving runs before the
			// prospect is removed, so a cancelled save dialog leaves everything in place.
			var res = ConfirmClosePortfolio.Handle(portfolio)
				.Where(x => x.prospect != null)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Do(result =>
				{
					// Save
					if (result.result == 0)
					{
						// The save runs before removal so the prospect is still intact when
						// written. If the save does not complete, the prospect stays open.
						if (!saveProspect(result.prospect))
							return;
						ResultsViewModels.Remove(result.prospect);
						// Removing a prospect schedules a simulator engine reset, so results from
						// the closed prospect are not reused.
						ZenmeTixApp.CurrentMonteCarlo.Simulator.Engine.ScheduleReset();
						ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Remove(result.prospect);
						// After removal the first remaining prospect becomes active. When none
						// remain, the parameterless Activate is called.
						if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Count > 0)
						{
							ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects[0]);
						}
						else
						{
							ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate();
						}
					}
					// Save As
					else if (result.result == 1)
					{
						// SaveAsProspect returns false when the dialog is cancelled, which keeps
						// the prospect open.
						if (!SaveAsProspect(result.prospect))
							return;
						ResultsViewModels.Remove(result.prospect);
						ZenmeTixApp.CurrentMonteCarlo.Simulator.Engine.ScheduleReset();
						ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Remove(result.prospect);
						if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Count > 0)
						{
							ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects[0]);
						}
						else
						{
							ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate();
						}
					}
					// Dont Save/Discard Changes
					else if (result.result == 2)
					{
						// Discarding skips any save; the prospect and its results view model are
						// removed as they are.
						ResultsViewModels.Remove(result.prospect);
						ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Remove(result.prospect);
						ZenmeTixApp.CurrentMonteCarlo.Simulator.Engine.ScheduleReset();
						if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Count > 0)
						{
							ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects[0]);
						}
						else
						{
							ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate();
						}
					}
				})
				.Select(x => x.prospect);
			// SubscribeOn puts the interaction request on the UI thread, where the view's prompt
			// runs.
			return res.SubscribeOn(RxApp.MainThreadScheduler);
		}

		#endregion

		#region Workflow Selection
		public ReactiveCommand<IProspect, Unit> ActivateProspect { get; }

		IObservable<Unit> activateProspect(IProspect prospect)
		{
			return Observable.Start(() =>
			{
				ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(prospect);
			});
		}
		#endregion
		public ReactiveCommand<Unit, Unit> Debug { get; }

		#region Data Operations

		/// <summary>
		/// Generates Correlations using the CorrelationService.
		/// </summary>
		public void RegenerateCorrelations(IProspect prospect)
		{
			// create full list
            var correlations = CorrelationList.FromDefinitions(
				CorrelationService.Current.Definitions, CorrelationService.Current.OptionsProvider());
			// clear correlations
			prospect.Correlations.Clear();
			// for each correlation in full list
			foreach (var correlation in correlations)
			{
				// Every correlation definition is copied once per book, with each parameter's
				// DataPath pointing at that book's Uid. For example, 3 correlations and 2 books
				// produce 6 entries. The list is cleared first, so this replaces rather than
				// appends.
				foreach (var book in prospect.Data.Books)
				{
					var corr = correlation.Copy();
					foreach (var parameter in corr.Parameters)
					{
						var basePath = ParameterService.Current.GetDataPath(parameter.CodeName, book.Uid);
						parameter.DataPath = basePath;
					}
					prospect.Correlations.Add(corr);
				}
			}
        }

		public ReactiveCommand<ResultsViewModel, IProspect> LoadProspect { get; }

		/// <summary>
		/// LoadProspect with no parameter reaches here with null and activates the loaded prospect.
		/// </summary>
		IObservable<IProspect> loadProspectAsync(ResultsViewModel resultsVm = null)
		{
			return loadProspectAsync(resultsVm, true);
		}

		IObservable<IProspect> loadProspectAsync(ResultsViewModel resultsVm, bool shouldActivate)
		{
			return Observable.Defer(() =>
			{
				// A results view model that carries a prospect is reused: its old mapping is
				// dropped, the prospect is loaded and activated, and then it is mapped to that
				// view model again.
				if (resultsVm?.Prospect is IProspect prospect)
				{
					if (ResultsViewModels.ContainsValue(resultsVm))
					{
						// ContainsValue has just confirmed the entry exists, so FirstOrDefault
						// finds a real key.
						ResultsViewModels.Remove(ResultsViewModels.Where(x => x.Value == resultsVm)
								.FirstOrDefault().Key);
					}

					ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Load.FromObject(prospect);
					ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(prospect);
					ResultsViewModels[prospect] = resultsVm;
					return Observable.Return(prospect);
				}
				var openFileDialog = new OpenFileDialog
				{
					DefaultExt = ".rosera",
					Filter = "ZenmeTix RoseRA save files|*.rosera",
					FileName = ""
				};
				var result = openFileDialog.ShowDialog();
				// A cancelled dialog, a blank file name, or an exception during loading all end
				// with a null result from the command.
				if (result == true && !string.IsNullOrWhiteSpace(openFileDialog.FileName))
				{
					try
					{
						return Observable.Return(LoadFromFileAndCleanupProspect(openFileDialog.FileName, true));
					}
					catch (Exception)
					{
					}
				}
				return Observable.Return<IProspect>(null);
			}).SubscribeOn(RxApp.MainThreadScheduler);
		}

		/// <summary>
		/// Returns null when the file needs updating. In that case, if the modernizer executable
		/// exists relative to the working directory and the user answers Yes, it starts with the
		/// file path and the app shuts down. Otherwise the loaded prospect is adjusted to current
		/// preferences and, if asked, activated.
		/// </summary>
		public IProspect LoadFromFileAndCleanupProspect(string filepath, bool shouldActivate)
		{
			IProspect prospect;
			// Updates the prospect file if needed.
			if (Modernizer.Helpers.ShouldUpdate(filepath, Modernizer.Models.FileType.ProspectFile))
			{

				var fileModernizer = "FileModernizer.exe";

				if (File.Exists(fileModernizer))
				{
					var shouldProceed = MessageBox.Show("This file needs to be updated. Would you like to close RoseRA and update the file?", "Update Needed", MessageBoxButton.YesNo, MessageBoxImage.Question);
					if (shouldProceed == MessageBoxResult.No)
						return null;

					// The path is wrapped in quotes so a path containing spaces reaches the
					// process as one argument.
					System.Diagnostics.Process.Start(fileModernizer, $"\"{filepath}\"");
					Application.Current.Shutdown();
				}
				else
					MessageBox.Show("Could not find " + fileModernizer + ". Close and open Modernizer.exe manually.", "Error", MessageBoxButton.OK);

				return null;
			}

			// After loading, the prospect's CO2 conversion settings come from the user's custom
			// config, not from the file.
			prospect = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Load.FromFile(filepath);
			// Reset/update data from user preferences
			if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig != null)
				prospect.Config.ProspectUnits.CO2MassVolumeConversion =
					ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.Copy();
                
            // Checks if CO2 Sequestration is allowed. If it is not, removes CO2 Sequestration.
            if (!ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.AllowCO2Sequestration)
            {
                // When CO2 sequestration is disallowed, each zone with a CO2 product loses it and
                // its CO2 method is set to None.
                foreach (var book in prospect.Data.Zones)
                {
                    if (Products.HasCO2(book.ProductIdentification.Products))
                    {
                        book.ProductIdentification.Products.Remove(Products.CO2);
                        book.Yield.CO2Yield.CO2_Method = ProductTypes.CO2InjectionStorageMethod.None;
                    }
                }
            }
            // Applies CO2/Gas conversion factor locking if AllowCO2Sequestration option is enabled and the CO2/Gas conversion
            // factor is locked.
            if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.AllowCO2Sequestration &&
                ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig != null && 
                ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion
                .IsCO2Tons_to_Gas_ConversionFactorLocked)
            {
                // The lock and the config's factor are both applied, so the locked value replaces
                // whatever the file held.
                prospect.Config.ProspectUnits.CO2MassVolumeConversion
                    .IsCO2Tons_to_Gas_ConversionFactorLocked = true;
                prospect.Config.ProspectUnits.CO2MassVolumeConversion
                    .CO2Tons_to_Gas_ConversionFactor = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion
                    .CO2Tons_to_Gas_ConversionFactor;
            }
            // Activate the prospect if necessary.
            if (shouldActivate)
                ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Activate(prospect);
            // Regenerate the correlations if there are none in the prospect
            if (prospect.Correlations.Count == 0)
            {
                // Correlations are rebuilt only when the file stored none, and their view models
                // are then rebuilt to match.
                RegenerateCorrelations(prospect);
                CorrelationService.Current.RebuildViewModels(prospect);
            }
			return prospect;
		}

		#endregion
		
		#region Prospect File I/O

		public ReactiveCommand<Unit, bool> SaveAs { get; }

		IObservable<bool> saveAsProspectAsync()
		{
			// Save As is scheduled on the UI thread because it shows a SaveFileDialog.
			return Observable.Defer(() => Observable.Return(SaveAsProspect(null))).SubscribeOn(RxApp.MainThreadScheduler);
		}

		/// <summary>
		/// A null prospect means the active one. Returns true once the user picks a file name, and
		/// false when the dialog is cancelled.
		/// </summary>
		public bool SaveAsProspect(IProspect prospect)
		{
			prospect = prospect ?? ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active;
			var saveFileDialog = new SaveFileDialog()
			{
				DefaultExt = ".rosera",
				Filter = "ZenmeTix RoseRA save files|*.rosera"
			};
			// File.Exists returns false for a null or missing path, so an unsaved prospect is
			// offered "Name" and a saved one "Name (copy)".
			if (!File.Exists(prospect.Path))
			{
				saveFileDialog.FileName = $"{prospect.Data.Metadata.Name}.rosera";
			}
			else
			{
				saveFileDialog.FileName = $"{prospect.Data.Metadata.Name} (copy).rosera";
			}

			var result = saveFileDialog.ShowDialog();
			if (result == true && !string.IsNullOrWhiteSpace(saveFileDialog.FileName))
			{
				// The chosen path is stored on the prospect, so later plain saves write to it
				// without asking.
				prospect.Path = saveFileDialog.FileName;
				prospect.TrySaveToDisk(saveFileDialog.FileName, ZenmeTixApp.Current.Serializer);
				return true;
			}

			return false;
		}
		

		public ReactiveCommand<Unit, bool> Save { get; }

		IObservable<bool> saveProspectAsync()
		{
			return Observable.Defer(() => Observable.Return(saveProspect(null))).SubscribeOn(RxApp.MainThreadScheduler);
		}

		/// <summary>
		/// A prospect with a path is written straight to it; one without a path falls through to
		/// the Save As dialog.
		/// </summary>
		bool saveProspect(IProspect prospect)
		{
			prospect = prospect ?? ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active;
			if (prospect.Path != null)
			{
				prospect.TrySaveToDisk(prospect.Path, ZenmeTixApp.Current.Serializer);
				return true;
			}
			return SaveAsProspect(prospect);
		}

		#endregion

		#region Import Dump
		
		public ReactiveCommand<Unit, (bool wasCancelled, Prospect prospect, ITrialDataStorage dump, Exception exception)>
			LoadDump { get; }

		/// <summary>
		/// Each execution asks the view for a path, then loads a prospect and trial data from that
		/// file with the Monte Carlo serializer settings, keeping converters. The result is a tuple
		/// with a cancel flag, the prospect, the trial data and any exception.
		/// </summary>
		IObservable<(bool wasCancelled, Prospect prospect, ITrialDataStorage dump, Exception exception)>
			loadDumpAsync()
		{
			// Defer raises a new interaction each time the command runs rather than once when the
			// observable is built.
			var confirmImportDump = Observable.Defer(() => ConfirmLoadDump.Handle(Unit.Default));

			// SubscribeOn starts the interaction request on the task pool. The file load then runs
			// on whichever thread the handler answers on.
			return confirmImportDump
				.Select(path => ITrialDataStorageExt.TryLoadFromDisk<Prospect>(path,
					JsonSerializerExtensions.Settings(ZenmeTixApp.CurrentMonteCarlo.Serializer, JsonSerializerExtensions.ShouldKeepConverters.Yes),
					false))
				.SubscribeOn(RxApp.TaskpoolScheduler);
		}

		#endregion
	}
}
