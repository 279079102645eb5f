/*
 * Holds a prospect segment's trap type text, raising PropertyChanged through MutateAndNotify when
 * it is set, and flattens it into name, description, units and value rows for export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
	public class ProspectSegmentTextInputsModel : INotifyPropertyChanged, ICopiesByValue<ProspectSegmentTextInputsModel>
	{
		string _TrapType = default;
		public string TrapType
		{
			get => _TrapType;
			set => this.MutateAndNotify(ref _TrapType, value, RaisePropertyChanged);
		}

		public ProspectSegmentTextInputsModel Copy() => new ProspectSegmentTextInputsModel
		{
			TrapType = TrapType
		};

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Builds a delegate on each access that raises PropertyChanged only when a handler is
		/// attached.
		/// </summary>
		protected Action<PropertyChangedEventArgs> RaisePropertyChanged =>
			args => PropertyChanged?.Invoke(this, args);

		public List<(string name, string description, string units, string value)> GetExportList()
		{
			var result = new List<(string name, string description, string units, string value)>();
			result.Add((nameof(TrapType), "Trap Type", "", TrapType));
			return result;
		}
	}
}
