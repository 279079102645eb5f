using System.Reactive.Linq;
using ReactiveUI;
using Humanizer;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public class ZoneItemViewModel : ReactiveObject
    {
        public ZoneItemViewModel(Zone zone, string fileName, bool isQuickLook)
        {
            IsQuickLook = isQuickLook;
            FileName = fileName;
            Zone = zone;
        }

        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Zone"/>.
        /// </summary>
        public IZone Zone {get;set;}

        /// <summary>
        /// Magic flag to keep track of removing quick looks.
        /// </summary>
        public bool IsQuickLook { get; set; }
    }
}
