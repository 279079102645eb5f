// Stand-in for ColorPickerLib's ColorPicker (not served by the registry): a plain drop-down of the
// AvailableColors that holds the chosen colour in SelectedColor.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ColorPickerLib.Models;

namespace ColorPickerLib.Controls
{
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty AvailableColorsProperty =
            DependencyProperty.Register(nameof(AvailableColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker),
                                        new PropertyMetadata(null, (d, e) => ((ColorPicker)d).ShowColors()));

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      (d, e) => ((ColorPicker)d).ShowColors()));

        public ColorPicker()
        {
            DisplayMemberPath = nameof(ColorItem.Name);
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get => (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty);
            set => SetValue(AvailableColorsProperty, value);
        }

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        void ShowColors()
        {
            ItemsSource = AvailableColors;
            SelectedItem = AvailableColors?.FirstOrDefault(x => x.Color == SelectedColor);
            Background = SelectedColor.HasValue ? new SolidColorBrush(SelectedColor.Value) : null;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is ColorItem item) {
                SelectedColor = item.Color;
            }
        }
    }
}
