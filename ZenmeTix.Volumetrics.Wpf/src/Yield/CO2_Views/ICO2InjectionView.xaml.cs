/*
 * Defines a shared ReactiveUI base for the CO2 injection method view models, plus two
 * selection-item types that each pair an efficiency method enum value with a key and a display
 * label. Both item types compare by Key alone. Two items with the same Key therefore count as
 * equal in lists, hash sets and through == and !=, even when their Method or DisplayName differ.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Volumetrics.Models.Yield;
using R = ZenmeTix.Volumetrics.Wpf.Properties.Resources;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// Common ReactiveObject base for the CO2 method view models; both members here are private, so
    /// each derived class declares its own public Zone and DisableProbabalisticInputsUpdate.
    /// </summary>
    public class ICO2InjectionViewModel : ReactiveObject
    {
        IZone Zone { get; set; }
        IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }
    }

    /// <summary>
    /// Item for a storage efficiency selector: Method carries the enum value, Key identifies the
    /// item and DisplayName is the label shown.
    /// </summary>
    public class StorageEfficiencySelectionItem
    {
        public StorageEfficiencySelectionItem(StorageEfficiencyType method, string key, string displayName)
        {
            Key = key;
            DisplayName = displayName;
            Method = method;
        }

        public StorageEfficiencyType Method { get; }

        public string Key { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Only Key decides equality, so an item built with another Method or DisplayName but the
        /// same Key still matches.
        /// </summary>
        public bool Equals(StorageEfficiencySelectionItem other)
        {
            if (other is null)
                return false;

            return other.Key == Key;
        }

        public override bool Equals(object obj) => Equals(obj as StorageEfficiencySelectionItem);

        /// <summary>
        /// Hashes Key alone, which keeps it consistent with Equals, so equal items land in the same
        /// hash bucket.
        /// </summary>
        public override int GetHashCode() => Key.GetHashCode();

        public static bool operator ==(StorageEfficiencySelectionItem lhs, StorageEfficiencySelectionItem rhs)
        {
            // When either side is null, object.Equals returns true only if both are null, so a
            // null item never equals a real one.
            if (lhs is null || rhs is null)
                return object.Equals(lhs, rhs);

            return lhs.Equals(rhs);
        }

        public static bool operator !=(StorageEfficiencySelectionItem lhs, StorageEfficiencySelectionItem rhs) => !(lhs == rhs);
    }

    /// <summary>
    /// Same Key-based equality as StorageEfficiencySelectionItem, applied to the volumetric and
    /// displacement efficiency methods.
    /// </summary>
    public class VolumetricAndDisplacementEfficiencySelectionItem
    {
        public VolumetricAndDisplacementEfficiencySelectionItem(VolumetricAndDisplacementEfficiencyType method, string key, string displayName)
        {
            Key = key;
            DisplayName = displayName;
            Method = method;
        }

        public VolumetricAndDisplacementEfficiencyType Method { get; }

        public string Key { get; }

        public string DisplayName { get; }

        public bool Equals(VolumetricAndDisplacementEfficiencySelectionItem other)
        {
            if (other is null)
                return false;

            return other.Key == Key;
        }

        public override bool Equals(object obj) => Equals(obj as VolumetricAndDisplacementEfficiencySelectionItem);

        public override int GetHashCode() => Key.GetHashCode();

        public static bool operator ==(VolumetricAndDisplacementEfficiencySelectionItem lhs, VolumetricAndDisplacementEfficiencySelectionItem rhs)
        {
            if (lhs is null || rhs is null)
                return object.Equals(lhs, rhs);

            return lhs.Equals(rhs);
        }

        public static bool operator !=(VolumetricAndDisplacementEfficiencySelectionItem lhs, VolumetricAndDisplacementEfficiencySelectionItem rhs) => !(lhs == rhs);
    }
}
