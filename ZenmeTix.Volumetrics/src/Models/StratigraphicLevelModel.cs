using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using ReactiveUI;
using System.ComponentModel;
using Serilog;

namespace ZenmeTix.Volumetrics.Models
{
	public class StratigraphicLevelModel : INotifyPropertyChanged, IAggregateZoneModel
	{
		/// <summary>
		/// This placeholder shows in the UI until the user renames the level.
		/// </summary>
		string _Name = "New Stratigraphic Level - Click here to edit";

		public string Name
		{
			get => _Name;

			set => this.MutateAndNotify(ref _Name, value, RaisePropertyChanged);
		}

		/// <summary>
		/// A new level gets a unique guid, but Copy reuses the source guid, so a copy is not a
		/// separate level.
		/// </summary>
		Guid _Guid = Guid.NewGuid();

		public Guid Guid
		{
			get => _Guid;
			set => this.MutateAndNotify(ref _Guid, value, RaisePropertyChanged);
		}

		/// <summary>
		/// A new level is active by default.
		/// </summary>
		bool _IsActive = true;

		public bool IsActive
		{
			get => _IsActive;

			set => this.MutateAndNotify(ref _IsActive, value, RaisePropertyChanged);
		}

		string _HexColor;

		/// <summary>
		/// RGB color choice for display in various plots and figures
		/// </summary>
		public string ColorHex
		{
			get => _HexColor;

			set => this.MutateAndNotify(ref _HexColor, value, RaisePropertyChanged);
		}

		int _Index;
		/// <summary>
		/// Index in 0-based list
		/// </summary>
		public int Index
		{
			get => _Index;
			// Number depends on Index but gets no change notice of its own here.
			set => this.MutateAndNotify(ref _Index, value, RaisePropertyChanged);
		}

		/// <summary>
		/// One-based display number: Index 0 gives Number 1.
		/// </summary>
		public int Number => _Index + 1;

		StratigraphicLevelTextInputsModel
			_TextInputs = new StratigraphicLevelTextInputsModel();
		public StratigraphicLevelTextInputsModel TextInputs
		{
			get => _TextInputs;

			set => this.MutateAndNotify(ref _TextInputs, value, RaisePropertyChanged);
		}

		List<Guid> _ZoneMembers = new List<Guid>();
		/// <summary>
		/// Guids of the zones that belong to this stratigraphic level
		/// </summary>
		public List<Guid> ZoneMembers
		{
			get => _ZoneMembers;

			set => this.MutateAndNotify(ref _ZoneMembers, value, RaisePropertyChanged);
		}

		double _AggregateChance;

		/// <summary>
		/// Chance of geologic success of the zones in this stratigraphic level.
		/// </summary>
		public double AggregateChance
		{
			get => _AggregateChance;

			set => this.MutateAndNotify(ref _AggregateChance, value, RaisePropertyChanged);
		}

		/// <summary>
		/// TextInputs and the ZoneMembers list are copied, so edits through the copy leave the
		/// source alone; ColorHex is not copied.
		/// </summary>
		public StratigraphicLevelModel Copy() => new StratigraphicLevelModel
		{
			Name            = Name,
			Guid            = Guid,
			Index           = Index,
			IsActive        = IsActive,
			TextInputs      = TextInputs.Copy(),
			AggregateChance = AggregateChance,
			ZoneMembers     = new List<Guid>(ZoneMembers)
		};

		public event PropertyChangedEventHandler PropertyChanged;
		protected Action<PropertyChangedEventArgs> RaisePropertyChanged =>
			args => PropertyChanged?.Invoke(this, args);
	}
}
