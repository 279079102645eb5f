/*
 * User control that shows a fixed mock-up image chosen by the constructor argument. A value of 1
 * loads the FVF calculator image, 2 loads the GEF calculator image, and any other value leaves
 * ImageBlock.Source unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    /// <summary>
    /// Interaction logic for GEFFVFCalcView.xaml
    /// </summary>
    public partial class GEFFVFCalcView : UserControl
    {
        public GEFFVFCalcView (double num)
        {
            InitializeComponent ();

            if (num == 1)
            {
                ImageBlock.Source = new BitmapImage (new Uri (@"/Views/Images/FVF_Calculator_Mock_Up.PNG", UriKind.Relative));
            }

            if (num == 2)
            {
                ImageBlock.Source = new BitmapImage (new Uri (@"/Views/Images/GEF_Calculator_Mock_Up.PNG", UriKind.Relative));
            }
        }
    }
}
