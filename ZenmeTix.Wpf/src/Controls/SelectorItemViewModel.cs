/*
 * Base selectable item view model that raises ReactiveUI change notifications for selection,
 * enabled state and an untyped Item; only derived types can set DisplayString.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	public class SelectorItemViewModel : ReactiveObject, ISelectorItemViewModel
	{
		private bool _IsSelected;
		private bool _IsEnabled;
		private object _Item;

		/// <summary>
		/// Factory that infers T from the argument and returns an unselected, enabled typed item.
		/// </summary>
		public static SelectorItemViewModel<T> Create<T>(string displayString, T item)
		{
			return new SelectorItemViewModel<T>(displayString, item, isSelected: false);
		}

		public SelectorItemViewModel(string displayString, object item, bool isSelected = false, bool isEnabled = true)
		{
			this.DisplayString = displayString;
			this.Item = item;
			this.IsSelected = isSelected;
			this.IsEnabled = isEnabled;
		}

		public string DisplayString { get; protected set; }

		public bool IsSelected
		{
			get { return this._IsSelected; }
			set { this.RaiseAndSetIfChanged(ref this._IsSelected, value); }
		}

		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { this.RaiseAndSetIfChanged(ref this._IsEnabled, value); }
		}

		public object Item
		{
			get { return _Item; }
			set { this.RaiseAndSetIfChanged(ref this._Item, value); }
		}

		protected virtual SelectorItemViewModel copy()
		{
			return new SelectorItemViewModel(this.DisplayString, this.Item, this.IsSelected);
		}

		/// <summary>
		/// Non-virtual entry that dispatches to the virtual copy(), so a typed instance returns its
		/// typed override; IsEnabled is not carried over.
		/// </summary>
		public ISelectorItemViewModel Copy()
		{
			return this.copy();
		}
	}
}
