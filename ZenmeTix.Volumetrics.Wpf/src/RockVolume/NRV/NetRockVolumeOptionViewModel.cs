/*
 * Holds one net rock volume option with its key, display label, active flag and optional zone view
 * model. Equality and hashing go by key only, like the method selection entries.
 */
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
  using Volumetrics.Models.Volume;

  public class NetRockVolumeOptionViewModel
  {
    public NetRockVolumeOptionViewModel(RockVolumeOption option, string key, string displayName, bool active=true, IZoneViewModel vm=null)
    {
      this.Key = key;
      this.DisplayName = displayName;
      this.Option = option;
      Active = active;
      ViewModel = vm;
    }

    public string Key { get; }

    public RockVolumeOption Option { get; }

    public string DisplayName { get; } 

    public IZoneViewModel? ViewModel { get; set; }

    /// <summary>
    /// Defaults to true in the constructor and can change later. It plays no part in equality.
    /// </summary>
    public bool Active { get; set; } 


    /// <summary>
    /// Active, Option and ViewModel are ignored, so toggling Active never changes whether two
    /// options match.
    /// </summary>
    public bool Equals(NetRockVolumeOptionViewModel? other)
    {
      if (other == null)
      {
        return false;
      }
      return other.Key == Key ;
    }

    public override bool Equals(object? obj)
    {
      return Equals(obj as NetRockVolumeOptionViewModel);
    }

    public override int GetHashCode()
    {
      return Key.GetHashCode();
    }

    public static bool operator ==(NetRockVolumeOptionViewModel? lhs, NetRockVolumeOptionViewModel? rhs)
    {
      if (lhs is null || rhs is null)
        return Object.Equals(lhs, rhs);
      return lhs.Equals(rhs);
    }

    public static bool operator !=(NetRockVolumeOptionViewModel? lhs, NetRockVolumeOptionViewModel? rhs)
    {
      return !(lhs == rhs);
    }
  }



}
