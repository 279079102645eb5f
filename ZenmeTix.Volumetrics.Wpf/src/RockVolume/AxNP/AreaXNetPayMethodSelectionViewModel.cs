/*
 * Pairs an untyped method object with a string key, a display label and an optional, replaceable
 * zone view model, with value equality on the key alone. Equality, hashing and both operators
 * ignore Method, DisplayName and ViewModel, so two entries that share a key count as the same
 * selection whatever method they carry.
 */
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class AreaXNetPayMethodSelectionViewModel
    {
        public AreaXNetPayMethodSelectionViewModel(object method, string key, string displayName, IZoneViewModel vm = null)
        {
            Key = key;
            DisplayName = displayName;
            ViewModel = vm;
            Method = method;
        }

        public string Key { get; }
        public object Method { get; }
        public string DisplayName { get; }
        public IZoneViewModel ViewModel { get; set; }

        public bool Equals(AreaXNetPayMethodSelectionViewModel other)
        {
            if (other is null) return false;
            return other.Key == Key;
        }

        public override bool Equals(object obj) => Equals(obj as AreaXNetPayMethodSelectionViewModel);

        /// <summary>
        /// The hash comes from the key so that it agrees with Equals; a null Key throws here
        /// whenever the instance is hashed, for example as a dictionary key.
        /// </summary>
        public override int GetHashCode() => Key.GetHashCode();

        public static bool operator ==(AreaXNetPayMethodSelectionViewModel lhs, AreaXNetPayMethodSelectionViewModel rhs)
        {
            if (lhs is null || rhs is null)
                return object.Equals(lhs, rhs);

            return lhs.Equals(rhs);
        }

        public static bool operator !=(AreaXNetPayMethodSelectionViewModel lhs, AreaXNetPayMethodSelectionViewModel rhs)
        {
            return !(lhs == rhs);
        }
    }
}
