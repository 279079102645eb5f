/*
 * Code-behind that only loads the control's XAML layout through InitializeComponent and holds no
 * view model, bindings or other logic.
 */
using System.Windows.Controls;
using ReactiveUI;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for UnderConstructionView.xaml
    /// </summary>
    public partial class UnderConstructionView : UserControl
    {
        public UnderConstructionView()
        {
            InitializeComponent();
        }
    }
}
