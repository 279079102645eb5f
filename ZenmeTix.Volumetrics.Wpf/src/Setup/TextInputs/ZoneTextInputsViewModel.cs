/*
 * Exposes a zone's text input model, also offered as a book, and loads the text input library from
 * the app configuration. Setting the zone re-raises Book and, if the zone is not null, swaps Model
 * to the zone's TextInputs.
 */
using System;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
	public class ZoneTextInputsViewModel : ReactiveObject, IBookDataViewModel
	{
		#region  Public Properties

		public IZone Zone
		{
			get => _Zone;
			set
			{
				this.RaiseAndSetIfChanged(ref _Zone, value);
                this.RaisePropertyChanged("Book");
			}
		}

        public IBook Book
        {
            get { return Zone; }
            // Any book that is not a Models.Zone sets Zone to null, which leaves Model unchanged.
            set { Zone = value as Models.Zone; }
        }

		public TextInputLibraryModel TextInputLibrary { get; set; }

		public ZoneTextInputsModel Model
		{
			get => _Model;
			set => this.RaiseAndSetIfChanged(ref _Model, value);
		}

		#endregion

		#region Constructors

		public ZoneTextInputsViewModel()
		{
			
			TextInputLibrary = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.TextInputLibrary;
            
			this.WhenAnyValue(x => x.Zone).Subscribe(_ =>
			{
				if (Zone is null) return;

				Model = Zone.TextInputs;
			});
		}

		#endregion

		#region Private Fields
        
		private IZone _Zone;
		private ZoneTextInputsModel _Model;

		#endregion
    }
}
