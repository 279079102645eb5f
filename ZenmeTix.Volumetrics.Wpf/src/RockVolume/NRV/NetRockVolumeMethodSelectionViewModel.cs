/*
 * Holds one selectable net rock volume method with its key, display label and optional zone view
 * model. Two selections are equal when their keys match, so a selection can be found in
 * collections by key alone.
 */
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
  using Volumetrics.Models.Volume;

  public class NetRockVolumeMethodSelectionViewModel
  {

    public NetRockVolumeMethodSelectionViewModel(NetRockVolumeMethod method, string key, string displayName, IZoneViewModel vm=null)
    {
      this.Key = key;
      this.DisplayName = displayName;
      this.ViewModel = vm;
      this.Method = method;
    }

    public string Key { get; }

    public NetRockVolumeMethod Method { get; }

    public string DisplayName { get; }

    public IZoneViewModel? ViewModel { get; set; }
    
    /// <summary>
    /// Only Key is compared, so entries with the same key but a different Method or ViewModel count
    /// as equal. GetHashCode also uses Key alone, which keeps hash lookups consistent with this
    /// check.
    /// </summary>
    public bool Equals(NetRockVolumeMethodSelectionViewModel? other)
    {
      if (other == null)
      {
        return false;
      }
      return other.Key == Key;
    }

    public override bool Equals(object? obj)
    {
      return Equals(obj as NetRockVolumeMethodSelectionViewModel);
    }

    public override int GetHashCode()
    {
      return Key.GetHashCode();
    }

    public static bool operator ==(NetRockVolumeMethodSelectionViewModel? lhs, NetRockVolumeMethodSelectionViewModel? rhs)
    {
      // When either side is null, object.Equals returns true only if both are null.
      if (lhs is null || rhs is null)
        return object.Equals(lhs, rhs);
      return lhs.Equals(rhs);
    }

    public static bool operator !=(NetRockVolumeMethodSelectionViewModel? lhs, NetRockVolumeMethodSelectionViewModel? rhs)
    {
      return !(lhs == rhs);
    }
  }
}
