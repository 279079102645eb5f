/*
 * Pairs a rock volume option with a string key, a display label and an optional, replaceable zone
 * view model, and gives the pair value equality on the key alone. Two instances with the same key
 * are equal and hash alike, even when their option, label or view model differ.
 */
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class AreaOptionViewModel
    {
        public AreaOptionViewModel(RockVolumeOption option, string key, string displayName, IZoneViewModel vm = null)
        {
            Key = key;
            DisplayName = displayName;
            ViewModel = vm;
            Option = option;
        }

        public string Key { get; }
        public RockVolumeOption Option { get; }
        public string DisplayName { get; }
        public IZoneViewModel ViewModel { get; set; }

        public bool Equals(AreaOptionViewModel other)
        {
            if (other is null) return false;
            return other.Key == Key;
        }

        public override bool Equals(object obj) => Equals(obj as AreaOptionViewModel);

        public override int GetHashCode() => Key.GetHashCode();

        public static bool operator ==(AreaOptionViewModel lhs, AreaOptionViewModel rhs)
        {
            // When either side is null, object.Equals returns true only if both are null, so null
            // == null holds and a null never equals an instance.
            if (lhs is null || rhs is null)
                return object.Equals(lhs, rhs);

            return lhs.Equals(rhs);
        }

        public static bool operator !=(AreaOptionViewModel lhs, AreaOptionViewModel rhs)
        {
            return !(lhs == rhs);
        }
    }
}
