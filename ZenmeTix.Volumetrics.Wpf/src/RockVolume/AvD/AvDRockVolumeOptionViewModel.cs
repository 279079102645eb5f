/*
 * Describes one rock volume option for display, with a key, a display name, an Active flag and an
 * optional zone view model. Active defaults to true and ViewModel to null, and both stay settable
 * after construction. Identity is by Key alone: Equals, GetHashCode and the == and != operators
 * ignore Option, DisplayName, Active and ViewModel.
 */
using System;
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class AvDRockVolumeOptionViewModel
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public AvDRockVolumeOptionViewModel(RockVolumeOption option, string key, string displayName, bool active = true, IZoneViewModel vm = null)
        {
            Key = key;
            DisplayName = displayName;
            Option = option;
            Active = active;
            ViewModel = vm;
        }

        #endregion

        #region Properties

        #region Public

        public string Key { get; }

        public RockVolumeOption Option { get; }

        public string DisplayName { get; }

        public IZoneViewModel ViewModel { get; set; }

        /// <summary>
        /// Active flag (used in re-calculation routines so not all options are re-calculated)
        /// </summary>
        public bool Active { get; set; }

        #endregion

        #region Private

        #endregion

        #endregion

        #region Methods

        #region Public

        public bool Equals(AvDRockVolumeOptionViewModel other)
        {
            if (other is null)
                return false;

            // Keys are compared by value and case-sensitively, so "A" and "a" are different
            // entries.
            return other.Key == Key;
        }

        #endregion

        #region Private

        #endregion

        #endregion

        #region Operators

        public override bool Equals(object obj)
        {
            return Equals(obj as AvDRockVolumeOptionViewModel);
        }

        public override int GetHashCode()
        {
            // Since only Key is hashed, changing Active or ViewModel on an entry stored in a hash
            // set leaves its bucket unchanged.
            return Key.GetHashCode();
        }

        public static bool operator == (AvDRockVolumeOptionViewModel lhs, AvDRockVolumeOptionViewModel rhs)
        {
            // Checked first so lhs.Equals is never called on null; two nulls compare equal, one
            // null compares unequal.
            if (lhs is null || rhs is null)
                return Object.Equals(lhs, rhs);

            return lhs.Equals(rhs);
        }

        public static bool operator != (AvDRockVolumeOptionViewModel lhs, AvDRockVolumeOptionViewModel rhs)
        {
            return !(lhs == rhs);
        }

        #endregion
    }
}
