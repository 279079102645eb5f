// Stand-in for ColorPickerLib (not served by the registry): a named colour offered by the picker.
using System.Windows.Media;

namespace ColorPickerLib.Models
{
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; }

        public string Name { get; }
    }
}
