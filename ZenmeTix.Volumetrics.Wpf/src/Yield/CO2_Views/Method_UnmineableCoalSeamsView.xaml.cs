/*
 * Code-behind for a plain UserControl whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public partial class Method_UnmineableCoalSeamsView : UserControl
    {
        public Method_UnmineableCoalSeamsView()
        {
            InitializeComponent();
        }
    }
}
