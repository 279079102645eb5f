/*
 * Holds a well model for text input and keeps a list of name and color pairs for the zones the
 * well belongs to. The active prospect is tracked through an output property. The zone list is
 * rebuilt from the active prospect's zones whenever the model's color changes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Volumetrics.Wpf;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
	public class WellTextInputViewModel : ReactiveObject
	{
		#region Public Properties

		public ReactiveList<ZoneNameAndColor> ZoneNamesAndColors { get; set; } =
			new ReactiveList<ZoneNameAndColor> { ChangeTrackingEnabled = true };

		public IProspect Prospect => _Prospect.Value;
        
		public TextInputLibraryModel TextInputLibrary { get; set; }

		public WellModel Model
		{
			get => _Model;
			set => this.RaiseAndSetIfChanged(ref _Model, value);
		}


		#endregion

		#region Constructors

		public WellTextInputViewModel(WellModel model)
		{
			
			// WhereNotNull drops null active prospects, so Prospect keeps its last non-null value
			// and starts at null.
			ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged.WhereNotNull()
			      .ToProperty(this, x => x.Prospect, out _Prospect, default(IProspect), false, RxApp.MainThreadScheduler);

			Model = model;
			TextInputLibrary = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.TextInputLibrary;


			// WhenAnyValue also emits the current value when subscribed, so the list is filled
			// once here; it is cleared first so each rebuild does not duplicate entries.
			this.WhenAnyValue(x => x.Model.ColorHex).Subscribe(_ =>
			{
				ZoneNamesAndColors.Clear();

				IZoneCollection zoneCollection = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones;
				foreach (Guid zone in Model.ZoneMembers)
				{
					ZoneNamesAndColors.Add(new ZoneNameAndColor(){ZoneName = zoneCollection[zone].Name, ZoneColor = zoneCollection[zone].ColorHex});
				}
			});

		}
		#endregion

		#region Private Fields

		private readonly ObservableAsPropertyHelper<IProspect> _Prospect;
		private WellModel _Model;

		#endregion
	}
}
