/*
 * Contract pairing a zone with an observable boolean stream for view models.
 */
using System;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public interface IZoneViewModel
    {
        IZone Zone { get; set; }

        IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }
    }
}
