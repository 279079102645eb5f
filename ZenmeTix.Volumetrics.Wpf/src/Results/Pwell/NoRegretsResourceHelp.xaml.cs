/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell {
    /// <summary>
    /// Interaction logic for NoRegretsResourceHelp.xaml
    /// </summary>
    public partial class NoRegretsResourceHelp : UserControl {
        public NoRegretsResourceHelp() {
            InitializeComponent();
        }
    }
}
