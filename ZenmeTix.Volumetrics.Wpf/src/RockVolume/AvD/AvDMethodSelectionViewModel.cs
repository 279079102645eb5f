/*
 * Describes one choice in a method-selection list: either a water-contact sample or a volume
 * evaluation method, each with a key, a display name and a zone view model. The second constructor
 * also takes a list of child entries, so a main method can carry nested sub-options of this same
 * type. Identity rests on Key alone: Equals, GetHashCode and the == and != operators all compare
 * or hash Key, so two entries with the same key match even when their options or names differ.
 */
using System;
using static ZenmeTix.Volumetrics.Models.Options.AvDOptionsTypes;
using ReactiveUI.Legacy;
using ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class AvDMethodSelectionViewModel
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AvDMethodSelectionViewModel(WaterContactSample option, string key, string displayName, IZoneViewModel vm)
        {
            // Only ContactOption is set here, so MainOption keeps its type's default value and
            // SubOptions stays null.
            Key = key;
            DisplayName = displayName;
            ViewModel = vm;
            ContactOption = option;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AvDMethodSelectionViewModel(VolumeEvaluationMethod option, string key, string displayName, ReactiveList<AvDMethodSelectionViewModel> list, IZoneViewModel vm)
        {
            // ContactOption keeps its type's default here, and the list reference is stored as
            // passed, so later changes to that list show through SubOptions.
            Key = key;
            DisplayName = displayName;
            SubOptions = list;
            ViewModel = vm;
            MainOption = option;
        }

        #endregion

        #region Properties

        #region Public

        public string Key { get; }

        public WaterContactSample ContactOption { get; }

        public VolumeEvaluationMethod MainOption { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Unlike the other properties this one is settable, so the child list can be swapped after
        /// construction.
        /// </summary>
        public ReactiveList<AvDMethodSelectionViewModel> SubOptions { get; set; }

        public IZoneViewModel ViewModel { get; }

        #endregion

        #region Private

        #endregion

        #endregion

        #region Methods

        #region Public

        public bool Equals(AvDMethodSelectionViewModel other)
        {
            if (other is null)
                return false;

            // String == compares by value and is case-sensitive, and two null keys count as equal.
            return other.Key == Key;
        }

        #endregion

        #region Private

        #endregion

        #endregion

        #region Operators

        public override bool Equals(object obj)
        {
            return Equals(obj as AvDMethodSelectionViewModel);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public static bool operator == (AvDMethodSelectionViewModel lhs, AvDMethodSelectionViewModel rhs)
        {
            // Null is handled before lhs.Equals is called, which would throw on a null lhs;
            // Object.Equals gives true only when both sides are null.
            if (lhs is null || rhs is null)
                return Object.Equals(lhs, rhs);

            return lhs.Equals(rhs);
        }

        public static bool operator != (AvDMethodSelectionViewModel lhs, AvDMethodSelectionViewModel rhs)
        {
            return !(lhs == rhs);
        }

        #endregion
    }
}
