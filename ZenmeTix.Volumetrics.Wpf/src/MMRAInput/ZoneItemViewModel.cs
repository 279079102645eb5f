/*
 * Pairs one IZone with a quick-look flag; Zone raises change notifications when it is replaced,
 * while IsQuickLook is a plain auto-property whose changes raise none.
 */
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public class ZoneItemViewModel : ReactiveObject
    {
        public ZoneItemViewModel(IZone zone, bool isQuickLook)
        {
            Zone = zone;
            IsQuickLook = isQuickLook;
        }

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }
        private IZone _Zone;

        public bool IsQuickLook { get; set; }
    }
}
