using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
	/// <summary>
	/// Interaction logic for ZenmeTix.Volumetrics.Wpf.Views.Chance.ChanceHelp.xaml
	/// </summary>
	public partial class ChanceHelp : UserControl
	{
		/// <summary>
		/// Content of the window opened under the "Chance Adequacy Matrix" title.
		/// </summary>
		public ChanceHelp()
		{
			this.InitializeComponent();
		}
	}
}
