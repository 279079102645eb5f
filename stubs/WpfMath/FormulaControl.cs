// Stand-in for WpfMath's FormulaControl (not served by the registry): a plain control that holds the
// formula it is given and shows its source text; it does not typeset TeX.
using System.Windows;
using System.Windows.Controls;

namespace WpfMath.Controls
{
    public class FormulaControl : ContentControl
    {
        public static readonly DependencyProperty FormulaProperty =
            DependencyProperty.Register(nameof(Formula), typeof(string), typeof(FormulaControl),
                                        new PropertyMetadata(null, (d, e) => ((FormulaControl)d).Content = e.NewValue));

        public string Formula
        {
            get => (string)GetValue(FormulaProperty);
            set => SetValue(FormulaProperty, value);
        }
    }
}
