/*
 * Holds one on/off switch per area, length, volume and natural unit, plus a lock on an
 * equivalent-resource choice, and reports each change through INotifyPropertyChanged. Every unit
 * flag starts as true, so a fresh instance allows every unit until a caller turns one off. Each
 * setter passes its backing field by reference, the new value and the RaisePropertyChanged
 * delegate to the MutateAndNotify extension, so all change notification goes through that one
 * path. Copy produces a separate instance with the same flag values and lock settings, but without
 * the original's event subscribers.
 */
using System.ComponentModel;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models.Options
{
	/// <summary>
	/// Copy lists each property by hand, so any flag added here must also be assigned in Copy;
	/// otherwise copies fall back to that flag's field initializer.
	/// </summary>
	public class AllowedUnitsModel : INotifyPropertyChanged, ICopiesByValue<AllowedUnitsModel>
	{
		#region Public fields for standard input/output units for volumetric calculations
		/// <summary>
		/// Flags from here to the natural-units region cover area, length and volume units; each is
		/// changed only through its property so that MutateAndNotify sees every write.
		/// </summary>
		public bool IsAllowed_Acres
		{
			get { return this._IsAcresAllowed; }
			set { this.MutateAndNotify(ref _IsAcresAllowed, value, RaisePropertyChanged); }
		}
		/// <summary>
		/// Like every unit flag in this class, it defaults to true, meaning the unit is allowed
		/// until it is switched off.
		/// </summary>
		private bool _IsAcresAllowed = true;

		public bool IsAllowed_Hectares
		{
			get { return this._IsAllowed_Hectares; }
			set { this.MutateAndNotify(ref _IsAllowed_Hectares, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_Hectares = true;

		public bool IsAllowed_SquareKM
		{
			get { return this._IsAllowed_SquareKM; }
			set { this.MutateAndNotify(ref _IsAllowed_SquareKM, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_SquareKM = true;

		public bool IsAllowed_Feet
		{
			get { return this._IsAllowed_Feet; }
			set { this.MutateAndNotify(ref _IsAllowed_Feet, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_Feet = true;

		public bool IsAllowed_Metres
		{
			get { return this._IsAllowed_Metres; }
			set { this.MutateAndNotify(ref _IsAllowed_Metres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_Metres = true;

		public bool IsAllowed_AcreFeet
		{
			get { return this._IsAllowed_AcreFeet; }
			set { this.MutateAndNotify(ref _IsAllowed_AcreFeet, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_AcreFeet = true;

		public bool IsAllowed_ThousandsOfAcreFeet
		{
			get { return this._IsAllowed_ThousandsOfAcreFeet; }
			set { this.MutateAndNotify(ref _IsAllowed_ThousandsOfAcreFeet, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_ThousandsOfAcreFeet = true;

		public bool IsAllowed_MillionsOfCubicMetres
		{
			get { return this._IsAllowed_MillionsOfCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_MillionsOfCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MillionsOfCubicMetres = true;

		public bool IsAllowed_BillionsOfCubicMetres
		{
			get { return this._IsAllowed_BillionsOfCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_BillionsOfCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_BillionsOfCubicMetres = true;

		public bool IsAllowed_ThousandsOfCubicMetres
		{
			get { return this._IsAllowed_ThousandsOfCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_ThousandsOfCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_ThousandsOfCubicMetres = true;

		public bool IsAllowed_BblMCF_AcreFeet
		{
			get { return this._IsAllowed_BblMCF_AcreFeet; }
			set { this.MutateAndNotify(ref _IsAllowed_BblMCF_AcreFeet, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_BblMCF_AcreFeet = true;

		public bool IsAllowed_MetresCubed_Hectare
		{
			get { return this._IsAllowed_MetresCubed_Hectare; }
			set { this.MutateAndNotify(ref _IsAllowed_MetresCubed_Hectare, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MetresCubed_Hectare = true;

		public bool IsAllowed_MetresCubed_KilometreSquared
		{
			get { return this._IsAllowed_MetresCubed_KilometreSquared; }
			set { this.MutateAndNotify(ref _IsAllowed_MetresCubed_KilometreSquared, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MetresCubed_KilometreSquared = true;



		#region Natural Units
		/// <summary>
		/// Natural-unit flags follow the same pattern, with their own backing fields and a default
		/// of true.
		/// </summary>
		public bool IsAllowed_MBO
		{
			get { return this._IsAllowed_MBO; }
			set { this.MutateAndNotify(ref _IsAllowed_MBO, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MBO = true;

		public bool IsAllowed_MMBO
		{
			get { return this._IsAllowed_MMBO; }
			set { this.MutateAndNotify(ref _IsAllowed_MMBO, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MMBO = true;

		public bool IsAllowed_MMCubicF
		{
			get { return this._IsAllowed_MMCubicF; }
			set { this.MutateAndNotify(ref _IsAllowed_MMCubicF, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MMCubicF = true;

		public bool IsAllowed_BCubicF
		{
			get { return this._IsAllowed_BCubicF; }
			set { this.MutateAndNotify(ref _IsAllowed_BCubicF, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_BCubicF = true;

		public bool IsAllowed_MCubicMetres
		{
			get { return this._IsAllowed_MCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_MCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MCubicMetres = true;

		public bool IsAllowed_MMCubicMetres
		{
			get { return this._IsAllowed_MMCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_MMCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_MMCubicMetres = true;

		public bool IsAllowed_Gas_MCubicMetres
		{
			get { return this._IsAllowed_Gas_MCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_Gas_MCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_Gas_MCubicMetres = true;

		public bool IsAllowed_Gas_MMCubicMetres
		{
			get { return this._IsAllowed_Gas_MMCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_Gas_MMCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_Gas_MMCubicMetres = true;

		public bool IsAllowed_BCubicMetres
		{
			get { return this._IsAllowed_BCubicMetres; }
			set { this.MutateAndNotify(ref _IsAllowed_BCubicMetres, value, RaisePropertyChanged); }
		}
		private bool _IsAllowed_BCubicMetres = true;
		#endregion

		#endregion




		/// <summary>
		/// Defaults to false; the class stores it beside LockedEquivalentResource but does not tie
		/// the two together, so either can be set without the other.
		/// </summary>
		private bool _IsLocked_EquivalentResource = false;
		public bool IsLocked_EquivalentResource
		{
			get { return this._IsLocked_EquivalentResource; }
			set { this.MutateAndNotify(ref _IsLocked_EquivalentResource, value, RaisePropertyChanged); }
		}

		/// <summary>
		/// Has no initializer, so it holds the enum's default value, the member numbered zero,
		/// until it is assigned.
		/// </summary>
		private ProspectUnitsTypes.EquivalentResource _LockedEquivalentResource;
		public ProspectUnitsTypes.EquivalentResource LockedEquivalentResource
		{
			get { return this._LockedEquivalentResource; }
			set { this.MutateAndNotify(ref _LockedEquivalentResource, value, RaisePropertyChanged); }
		}




		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Each get returns a new lambda that reads PropertyChanged only when invoked, so handlers
		/// added later still receive events, and the null-conditional call makes raising with no
		/// subscribers do nothing.
		/// </summary>
		protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged
		{
			get { return args => this.PropertyChanged?.Invoke(this, args); }
		}


		/// <summary>
		/// Builds the copy through the public setters inside an object initializer. The new
		/// instance has no subscribers yet, so these assignments notify no one. Every copied member
		/// is a bool or an enum, both value types, so nothing is shared with the original.
		/// </summary>
		public AllowedUnitsModel Copy()
		{
			return new AllowedUnitsModel()
			{
				IsAllowed_Acres = this.IsAllowed_Acres,
				IsAllowed_Hectares = this.IsAllowed_Hectares,
				IsAllowed_SquareKM = this.IsAllowed_SquareKM,
				IsAllowed_Feet = this.IsAllowed_Feet,
				IsAllowed_Metres = this.IsAllowed_Metres,
				IsAllowed_AcreFeet = this.IsAllowed_AcreFeet,
				IsAllowed_ThousandsOfAcreFeet = this.IsAllowed_ThousandsOfAcreFeet,
				IsAllowed_MillionsOfCubicMetres = this.IsAllowed_MillionsOfCubicMetres,
				IsAllowed_BillionsOfCubicMetres = this.IsAllowed_BillionsOfCubicMetres,
				IsAllowed_ThousandsOfCubicMetres = this.IsAllowed_ThousandsOfCubicMetres,
				IsAllowed_BblMCF_AcreFeet = this.IsAllowed_BblMCF_AcreFeet,
				IsAllowed_MetresCubed_Hectare = this.IsAllowed_MetresCubed_Hectare,
				IsAllowed_MetresCubed_KilometreSquared = this.IsAllowed_MetresCubed_KilometreSquared, 

				IsAllowed_MBO = this.IsAllowed_MBO,
				IsAllowed_MMBO = this.IsAllowed_MMBO,
				IsAllowed_MMCubicF = this.IsAllowed_MMCubicF,
				IsAllowed_BCubicF = this.IsAllowed_BCubicF,
				IsAllowed_MCubicMetres = this.IsAllowed_MCubicMetres,
				IsAllowed_MMCubicMetres = this.IsAllowed_MMCubicMetres,
				IsAllowed_Gas_MCubicMetres = this.IsAllowed_Gas_MCubicMetres,
				IsAllowed_Gas_MMCubicMetres = this.IsAllowed_Gas_MMCubicMetres,
				IsAllowed_BCubicMetres = this.IsAllowed_BCubicMetres,

				
				
				LockedEquivalentResource = this.LockedEquivalentResource,
				IsLocked_EquivalentResource = this.IsLocked_EquivalentResource,
			};
		}
	}
}
