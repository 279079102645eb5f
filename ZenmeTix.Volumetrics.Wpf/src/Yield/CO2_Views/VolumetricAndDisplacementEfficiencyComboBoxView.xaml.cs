/*
 * Lets the user choose how a zone's CO2 yield expresses volumetric and displacement efficiency:
 * one combined parameter, or three parameters multiplied together. The view model builds the two
 * choices, gives the zone the single-parameter method when it is still notUsed, and preselects the
 * matching item. The view binds the list one way and the selection two ways, so picking an item
 * runs the view model's setter, which writes the method onto the zone and calls SetUsedProperties.
 * The bindings live only while the view is activated.
 */
using System.Linq;
using System.Reactive.Disposables;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Yield;
using static ZenmeTix.Wpf.ZenmeTixApp;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// Volumetric and displacement options combobox
    /// </summary>
    public partial class VolumetricAndDisplacementEfficiencyComboBoxView : VolumetricAndDisplacementEfficiencyComboBoxViewBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VolumetricAndDisplacementEfficiencyComboBoxView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {

                // Pointing DataContext at the view model lets bindings declared in the markup
                // resolve against it, alongside the code bindings below.
                this.WhenAnyValue(v => v.ViewModel).BindTo(
                    this,
                    view => view.DataContext)
                    .DisposeWith(disposables);

                // One-way is enough because the choices are fixed in the view model's getter and
                // never edited by the user.
                this.OneWayBind(ViewModel, vm => vm.SelectedVolumetricAndDisplacementEfficiencyMethodSelectionItemList, v => v.VolumetricAndDisplacementEfficiencyMethodsList.ItemsSource)
                       .DisposeWith(disposables);

                // Two-way, so a pick in the combo box reaches the view model's setter, and the
                // constructor's preselection shows up as the initial item.
                this.Bind(ViewModel, vm => vm.SelectedVolumetricAndDisplacementEfficiencyMethod, v => v.VolumetricAndDisplacementEfficiencyMethodsList.SelectedItem)
                    .DisposeWith(disposables);

            });

        }
    }


    /// <summary>
    /// VolumetricAndDisplacementEfficiencyComboBox ReactiveObject
    /// </summary>
    public class VolumetricAndDisplacementEfficiencyComboBoxViewModel : ReactiveObject
    {

        private IZone _Zone;

        /// <summary>
        /// Volumetric and displacement options
        /// </summary>
        public ReactiveList<VolumetricAndDisplacementEfficiencySelectionItem> SelectedVolumetricAndDisplacementEfficiencyMethodSelectionItemList
        {
            get
            {
                // Each read builds a new list with new item instances, so the constructor's lookup
                // and the ItemsSource binding each get their own copies.
                return
                    new ReactiveList<VolumetricAndDisplacementEfficiencySelectionItem>(new[]
                    {
                        new VolumetricAndDisplacementEfficiencySelectionItem(
                            VolumetricAndDisplacementEfficiencyType.oneParameter, "one", "Volumetric & Displacement Efficiency, EV"),
                        new VolumetricAndDisplacementEfficiencySelectionItem(
                            VolumetricAndDisplacementEfficiencyType.threeParameters, "three", "Three efficiency parameters: EV = Eh x Ev x Ea")
                    });
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="zone"></param>
        public VolumetricAndDisplacementEfficiencyComboBoxViewModel(IZone zone)
        {
            //Set zone
            Zone = zone;

            //Set default method
            if (Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.notUsed)
            {
                // A zone with no method yet gets the single-parameter method, so the lookup below
                // finds an item; a method matching neither item would leave the selection null.
                Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod = VolumetricAndDisplacementEfficiencyType.oneParameter;
            }

            //Select default method
            SelectedVolumetricAndDisplacementEfficiencyMethod = SelectedVolumetricAndDisplacementEfficiencyMethodSelectionItemList.FirstOrDefault(x => x.Method == Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod);
        }


        /// <summary>
        /// Gets or sets zone
        /// </summary>
        public IZone Zone
        {
            get => _Zone;
            // Raises a change notification only when a different zone is assigned.
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        private VolumetricAndDisplacementEfficiencySelectionItem _SelectedVolumetricAndDisplacementEfficiencyMethod;

        /// <summary>
        /// Gets ot sets selected VolumetricAndDisplacementEfficiency method
        /// </summary>
        public VolumetricAndDisplacementEfficiencySelectionItem SelectedVolumetricAndDisplacementEfficiencyMethod
        {
            get => _SelectedVolumetricAndDisplacementEfficiencyMethod;
            set
            {
                // The zone is updated before the change notification, so subscribers to the
                // property already see the new method on the zone. A null value, sent when the
                // combo box clears its selection, leaves the zone's method unchanged.
                _Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod = value?.Method ?? _Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod;
                (_Zone as Zone).SetUsedProperties();
                // Notification fires only when the item actually differs, while the zone write and
                // SetUsedProperties above run on every set.
                this.RaiseAndSetIfChanged(ref _SelectedVolumetricAndDisplacementEfficiencyMethod, value);
            }
        }
    }
}
