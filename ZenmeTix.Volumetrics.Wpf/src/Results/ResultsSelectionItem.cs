/*
 * Describes one results selection entry by name, Guid and kind, and derives a short label and hex
 * colour for it. Both derived properties look up the entity on every read, in the data of the
 * prospect that is active at that moment. The entry's Type picks which collection is searched. The
 * results can therefore change or fail if the active prospect changes after the item is created.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using System;
using System.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public class ResultsSelectionItem
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public ResultsSelectionType Type { get; set; }
        public ResultsSelectionItem(string name, Guid guid, ResultsSelectionType type)
        {
            Name = name;
            Guid = guid;
            Type = type;
        }
        /// <summary>
        /// Label is a kind prefix plus the entity's abbreviation or number. For example, a
        /// StratigraphicLevel whose Number is 3 gives "SL 3", and any unlisted Type gives an empty
        /// string.
        /// </summary>
        public string AbbreviatedName
        {
            get
            {
                if (this.Type == ResultsSelectionType.ProspectAggregate)
                {
                    return "Prospect Aggregate";
                }
                else if (this.Type == ResultsSelectionType.Zone)
                {
                    // Zones are looked up by the Zones indexer keyed on Guid, while the other
                    // kinds below are searched with LINQ First.
                    return "Zone " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[this.Guid].Abbreviation;
                }
                else if (this.Type == ResultsSelectionType.StratigraphicLevel)
                {
                    // First throws InvalidOperationException when no stratigraphic level in the
                    // active prospect has this Guid; the same holds for segments and wells.
                    return "SL " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.StratigraphicLevels.First(x => x.Guid == this.Guid).Number;
                }
                else if (this.Type == ResultsSelectionType.ProspectSegment)
                {
                    return "PS " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.ProspectSegments.First(x => x.Guid == this.Guid).Number;
                }
                else if (this.Type == ResultsSelectionType.Well)
                {
                    return "W " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Wells.First(x => x.Guid == this.Guid).Number;
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// Uses the same Type dispatch as AbbreviatedName, so a Guid that fails there fails here as
        /// well.
        /// </summary>
        public string ColorHex
        {
            get
            {
                if (this.Type == ResultsSelectionType.ProspectAggregate)
                {
                    // The aggregate has a fixed grey colour and is the only kind not looked up in
                    // prospect data.
                    return "#cccccc";
                }
                else if (this.Type == ResultsSelectionType.Zone)
                {
                    return ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[this.Guid].ColorHex;
                }
                else if (this.Type == ResultsSelectionType.StratigraphicLevel)
                {
                    return ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.StratigraphicLevels.First(x => x.Guid == this.Guid).ColorHex;
                }
                else if (this.Type == ResultsSelectionType.ProspectSegment)
                {
                    return ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.ProspectSegments.First(x => x.Guid == this.Guid).ColorHex;
                }
                else if (this.Type == ResultsSelectionType.Well)
                {
                    return ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Wells.First(x => x.Guid == this.Guid).ColorHex;
                }
                else
                    return "";
            }
        }
    }
}
