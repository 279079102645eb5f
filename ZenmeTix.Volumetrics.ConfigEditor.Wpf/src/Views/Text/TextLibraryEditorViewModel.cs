using ZenmeTix.Volumetrics.Models.Options;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Text
{
    /// <summary>
    /// Groups the text input lists into named regions for the left pane; the selected region's
    /// Items fill the main pane.
    /// </summary>
    public class TextLibraryEditorViewModel : ReactiveObject
    {
        private RegionItem _SelectedRegion;
        /// <summary>
        /// Region order here is display order, and index 0 is the region selected on open.
        /// </summary>
        public ReactiveList<RegionItem> RegionList = new ReactiveList<RegionItem>();

        /// <summary>
        /// This is an instance of the text library model, this class provides an interface for the 
        /// data in the text library. NOTE: This object is not an element in the reactive list.
        /// </summary>
        public TextInputLibraryModel TextInputLibrary { get; set; }

        public RegionItem SelectedRegion
        {
            get { return _SelectedRegion; }
            set { this.RaiseAndSetIfChanged(ref _SelectedRegion, value); }
        }

        /// <summary>
        /// This is the constructor. NOTE: The CustomConfig.TextInputLibrary is where
        /// the values are stored. Then the TextLibraryEditorViewModel.TextInputLibrary
        /// is where the data is passed to the UI.
        /// </summary>
        public TextLibraryEditorViewModel()
        {
            // Items added below are the library's own list objects, so edits made through a region
            // change the stored config rather than a copy.
            this.TextInputLibrary = UIHelpers.CurrentApp().CustomConfig.TextInputLibrary;

            //Items go in the Reactive List and then each of the "items" that you see in the
            //left pane are then another list that is a child of the "Name" itms in the
            //associated left pane.
            RegionItem _prospects = new RegionItem
            {
                Name = "Prospect",
                Items =
                    {
                         TextInputLibrary.Prospect_BusinessUnit,
                         TextInputLibrary.Prospect_Country,
                         TextInputLibrary.Prospect_BasinName,
                         TextInputLibrary.Prospect_BasinType,
                         TextInputLibrary.Prospect_SeismicType,
                         TextInputLibrary.PlayType,
                         TextInputLibrary.Prospect_Stage,
                         TextInputLibrary.Prospect_ReadyToDrill,
                         TextInputLibrary.Prospect_ProspectType,
                         TextInputLibrary.Prospect_DiscoveryOrDryHole,
                         TextInputLibrary.Prospect_SuccessFailureStatus,
                         TextInputLibrary.Prospect_OnshoreOffShore,
                         TextInputLibrary.Prospect_Terrain_Onshore,
                         TextInputLibrary.Prospect_Terrain_Offshore,
                         TextInputLibrary.Prospect_State,
                         TextInputLibrary.Prospect_Province,
                         TextInputLibrary.Prospect_LeaseType,
                         TextInputLibrary.Prospect_BlockName,
                         TextInputLibrary.Prospect_TaxRegime
                    }
            };
            // Each region must be added after its Items are filled; adding an empty region and
            // filling later still works because Items is the same ReactiveList instance.
            this.RegionList.Add(_prospects);

            RegionItem _zone = new RegionItem
            {
                Name = "Zone",
                Items =
                    {
                        TextInputLibrary.Zone_PrePostDrill,
                        TextInputLibrary.Zone_PredictedUncertaintyType,
                        TextInputLibrary.Zone_SeismicAmplitude
                    }
            };
            this.RegionList.Add(_zone);

            RegionItem _strat = new RegionItem
            {
                Name = "Stratigraphic Levels",
                Items =
                    {
                        TextInputLibrary.SL_ReservoirLithology,
                        TextInputLibrary.SL_ReservoirDepositional,
                        TextInputLibrary.SL_FracturedReservoir,
                        TextInputLibrary.SL_SealType,
                        TextInputLibrary.SL_SourceRockType
                    }
            };
            this.RegionList.Add(_strat);

            RegionItem _pros_sg = new RegionItem
            {
                Name = "Prospect Segments",
                Items =
                    {
                        TextInputLibrary.PS_TrapType
                    }
            };
            this.RegionList.Add(_pros_sg);

            RegionItem _wells = new RegionItem
            {
                Name = "Wells",
                Items =
                    {
                         TextInputLibrary.WL_WellClass,
                         TextInputLibrary.WL_DiscretionaryCapital
                    }
            };
            this.RegionList.Add(_wells);

            //Note that the observable list will bind to this and populate
            //the main pane.
            this.SelectedRegion = this.RegionList[0];
        }
    }


    /// <summary>
    /// NOTE: The items list is a list of "Items"
    /// </summary>
    public class RegionItem
    {
        /// <summary>
        /// Initialised inline so the collection initialisers above can add to Items without
        /// assigning a new list.
        /// </summary>
        public ReactiveList<TextInputItemModel> Items { get; set; } =
            new ReactiveList<TextInputItemModel>();
        public String Name { get; set; }

    }
}
