/*
 * Pairs a display label with a DipDirection value, so a selector can show text and hand back the
 * direction.
 */
using ZenmeTix.Volumetrics;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell
{
    public class DipDirectionItem
    {
        public DipDirectionItem(string name, DipDirection direction)
        {
            Name = name;
            Direction = direction;
        }

        public string Name { get; set; }
        public DipDirection Direction { get; set; }
    }
}
