/*
 * View model for the prospect metadata view, holding the prospect being shown and the app-level
 * CO2 setting. Both file commands are enabled only while the prospect has a non-blank path, and
 * their bodies are empty; the view reacts to their executions.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using ZenmeTix.Volumetrics.Models;

using ReactiveUI;

using ZenmeTixApp = ZenmeTix.App<ZenmeTix.Volumetrics.Models.IProspect, ZenmeTix.Volumetrics.IAppConfig>;


namespace ZenmeTix.Volumetrics.Wpf.Views
{
	public class ProspectMetadataViewModel
		: ReactiveObject
	{

		#region Constructors

		public ProspectMetadataViewModel(Models.IProspect prospect = null)
		{
			// With no argument the app's active prospect is used; either way the explicit cast
			// needs a concrete Prospect or it throws.
			this.Prospect = (Prospect)(prospect ?? ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active);
			// Read once here, so later configuration changes do not reach this property.
			this.AllowCO2Sequestration = ((ZenmeTixApp)ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>()).Config.AllowCO2Sequestration;

			// Re-evaluated whenever Prospect or its Path changes.
			this.CanDoFileOperation = this.WhenAnyValue(x => x.Prospect.Path)
				.Select(x => !String.IsNullOrWhiteSpace(x));
			this.OpenFileLocation
				= ReactiveCommand.Create(() => { }, this.CanDoFileOperation);
			this.CopyLinkToClipboard = ReactiveCommand.Create(() => { }, this.CanDoFileOperation);
		}
		#endregion Constructors


		#region Properties

		private Prospect _Prospect;

		public Prospect Prospect
		{
			get => _Prospect;
			// Raises a change notification only when the new value differs from the stored one.
			set => this.RaiseAndSetIfChanged(ref _Prospect, value);
		}

		public IObservable<bool> CanDoFileOperation { get; }
		public ReactiveCommand<Unit, Unit> OpenFileLocation { get; }
		public ReactiveCommand<Unit, Unit> CopyLinkToClipboard { get; }

		private bool _AllowCO2Sequestration;

		public bool AllowCO2Sequestration
		{
			get => _AllowCO2Sequestration;
			set => this.RaiseAndSetIfChanged(ref _AllowCO2Sequestration, value);
		}

		#endregion Properties
	}
}
