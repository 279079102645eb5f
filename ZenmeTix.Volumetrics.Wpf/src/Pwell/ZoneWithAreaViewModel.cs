/*
 * Wraps one zone so ZoneWithAreaView can bind to its name, colour and area statistics.
 */
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    public class ZoneWithAreaViewModel : ReactiveObject
    {
        public IZone Zone { get; set; }
        public ZoneWithAreaViewModel(IZone zone)
        {
            Zone = zone;
        }
    }
}
