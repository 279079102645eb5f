/*
 * Adds a typed Item, typed copies and value equality to the untyped selector item view model.
 * Equals, == and GetHashCode look only at Item and ignore the display string and selection.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ReactiveUI;
using System;

namespace ZenmeTix.Wpf.Controls
{
	public class SelectorItemViewModel<T> : SelectorItemViewModel,  ISelectorItemViewModel<T>, IEquatable<SelectorItemViewModel<T>>
	{
		private T _Item;

		public SelectorItemViewModel(string displayString, T item, bool isSelected = false, bool isEnabled = true)
			: base(displayString, item, isSelected, isEnabled)
		{
			this.DisplayString = displayString;
			this.Item = item;
			this.IsSelected = isSelected;
		}

		/// <summary>
		/// Hides the base Item with its own field; the explicit interface Item below returns this
		/// field.
		/// </summary>
		new 
		public T Item
		{
			get { return _Item; }
			set { this.RaiseAndSetIfChanged(ref this._Item, value); }
		}

		object ISelectorItemViewModel.Item
		{
			get { return _Item; }
		}

		ISelectorItemViewModel ISelectorItemViewModel.Copy()
		{
			return copy();
		}

		ISelectorItemViewModel<T> ISelectorItemViewModel<T>.Copy()
		{
			return copy();
		}

		/// <summary>
		/// Covariant override, so the base Copy() also returns a typed copy; IsEnabled is not
		/// passed, so the copy is enabled.
		/// </summary>
		protected override SelectorItemViewModel<T> copy()
		{
			return new SelectorItemViewModel<T>(this.DisplayString, this.Item, this.IsSelected);
		}

		public bool Equals(SelectorItemViewModel<T> other)
		{
			if (other is null)
				return false;

			// Two null Items count as equal and one null as unequal, so the final call never runs
			// on a null Item.
			if (other.Item is null && this.Item is null)
				return true;
			else if (other.Item is null && this.Item != null
				|| other.Item != null && this.Item is null)
				return false;

			return other.Item.Equals(this.Item);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SelectorItemViewModel<T>);
		}

		public override int GetHashCode()
		{
			var hash = HashCodeHelper.Initialize();
			hash = hash.Hash(this.Item);
			return hash.Value;
		}

		public static bool operator ==(SelectorItemViewModel<T> lhs, SelectorItemViewModel<T> rhs)
		{
			if (lhs is null || rhs is null)
				return Object.Equals(lhs, rhs);

			// same checks performed in Equals()
			return lhs.Equals(rhs);
		}

		public static bool operator !=(SelectorItemViewModel<T> lhs, SelectorItemViewModel<T> rhs)
		{
			return !(lhs == rhs);
		}
	}
}
