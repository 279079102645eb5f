/*
 * Offers three storage-efficiency options for a zone's CO2 yield and keeps the zone's
 * StorageEfficiencyMethod in step with the chosen one. The constructor replaces notUsed with
 * oneParameter and then selects the matching item. The selection setter writes the item's Method
 * into the zone before raising the change.
 */
using System.Linq;

using ReactiveUI;
using ReactiveUI.Legacy;

using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Yield;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class StorageEfficiencyComboBoxViewModel : ReactiveObject
    {
        private IZone _Zone;  
        /// <summary>
        /// Each read builds a new list of the three options, each pairing a StorageEfficiencyType
        /// with a short key and a display label.
        /// </summary>
        public ReactiveList<StorageEfficiencySelectionItem> StorageEfficiencySelectionItemList
        {
            get
            {
              return new ReactiveList<StorageEfficiencySelectionItem>
                {
                    new StorageEfficiencySelectionItem(StorageEfficiencyType.oneParameter, "one", "One efficiency parameter: Es"),
                    new StorageEfficiencySelectionItem(StorageEfficiencyType.twoParameters, "two", "Two efficiency parameters (DOE-NETL method): Es = EV x Ed"),
                    new StorageEfficiencySelectionItem(StorageEfficiencyType.fourParameters, "four", "Four efficiency parameters: Es = Eh x Ev x Ea x Ed")
                };
            }
        }

        public StorageEfficiencyComboBoxViewModel(IZone zone)
        {
            // Zone must be set before SelectedStorageEfficiencyMethod, because the setter writes
            // through _Zone.
            Zone = zone;

            if (Zone.Yield.CO2Yield.StorageEfficiencyMethod == StorageEfficiencyType.notUsed)
            {
                Zone.Yield.CO2Yield.StorageEfficiencyMethod = StorageEfficiencyType.oneParameter; // fall back to the first option when no method is set
            }
            // If the stored method matches none of the three items, FirstOrDefault returns null
            // and the setter leaves the zone unchanged.
            SelectedStorageEfficiencyMethod = StorageEfficiencySelectionItemList.FirstOrDefault(x => x.Method == Zone.Yield.CO2Yield.StorageEfficiencyMethod);
        }

        private StorageEfficiencySelectionItem _SelectedStorageEfficiencyMethod;

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
             }

        public StorageEfficiencySelectionItem SelectedStorageEfficiencyMethod
        {
            get => _SelectedStorageEfficiencyMethod;
            set
            {
                // A null value only clears the selection and keeps the zone's method.
                if (value != null)
                {
                    _Zone.Yield.CO2Yield.StorageEfficiencyMethod = value.Method;
                }
                this.RaiseAndSetIfChanged(ref _SelectedStorageEfficiencyMethod, value);
            }
        }
    }
}
