/*
 * Contract for types exposing a nullable derived list of child view models.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views
{
	using ZenmeTix;
	using ZenmeTix.Volumetrics.Models;

	public interface IHasViewModels<T>
	{
		ReactiveUI.Legacy.IReactiveDerivedList<T>? ViewModels
		{ get; set; }
	}
}
