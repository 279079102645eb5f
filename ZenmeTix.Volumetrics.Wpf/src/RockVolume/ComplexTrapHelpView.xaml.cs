/*
 * Shows a help picture for a complex trap element, picked by the number given to the constructor.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume
{
	/// <summary>
	///     Interaction logic for ComplexTrapHelpView.xaml
	/// </summary>
	public partial class ComplexTrapHelpView : UserControl
	{
		public ComplexTrapHelpView(double num)
		{
			InitializeComponent();

			// Only exactly 1 or 2 loads a picture; any other value, such as 3, leaves ImageBlock
			// as the XAML sets it.
			if (num == 1)
				ImageBlock.Source =
					new BitmapImage(new Uri("/Views/Images/CTElement1Help.PNG",
					                        UriKind.Relative));

			if (num == 2)
				ImageBlock.Source =
					new BitmapImage(new Uri("/Views/Images/CTElement2Help.PNG",
					                        UriKind.Relative));
		}
	}
}
