/*
 * Holds a key, a display name and a zone view model, all set once by the constructor and read-only
 * afterwards.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    public class FVFGEFMethodSelectionViewModel
    {
        public string Key { get; }
        public string DisplayName { get; }
        public IZoneViewModel ViewModel { get; }

        public FVFGEFMethodSelectionViewModel(string key, string displayName, IZoneViewModel vm)
        {
            Key = key;
            DisplayName = displayName;
            ViewModel = vm;
        }
    }
}
