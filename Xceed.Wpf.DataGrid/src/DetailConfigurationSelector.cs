using System.Windows;

namespace Xceed.Wpf.DataGrid
{
  // Summary:
  //     Provides a way to apply custom logic to choose the DetailConfiguration
  //     of a detail relation.
  public abstract class DetailConfigurationSelector
	{
		/// <summary>
		/// Returning null leaves the relation without a selected configuration; overrides supply
		/// one per relation name.
		/// </summary>
		public virtual DetailConfiguration SelectDetailConfiguration( string relationName, DataGridDetailDescription dataGridDetailDescription )
		{
			return null;
		}
  }
}
