/*
 * Closes ReactiveUserControl over NetRockVolumeViewModel as a concrete class with a parameterless
 * constructor, adding no members of its own.
 */
using System.Windows;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
    /// <summary>
    ///     Interaction logic for NetRockVolumeView.xaml
    /// </summary>
    public class NetRockVolumeViewBase : ReactiveUI.ReactiveUserControl<NetRockVolumeViewModel>
    {
        public NetRockVolumeViewBase() { }
    }
}
