/*
 * Shared results types: an interface for anything that can produce a DataTable, and three enums
 * that Newtonsoft.Json writes by member name through StringEnumConverter, selecting
 * chance-weighted or success-only, geologic or commercial, and the kind of results selection.
 */
using System.Data;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public interface ICanReturnDataTable
    {
        DataTable GetDataTable();
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChanceWeightedOrSuccessOnly
    {
        ChanceWeighted,
        SuccessOnly
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeologicOrCommercial
    {
        Geologic,
        Commercial
    }

    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResultsSelectionType
    {
        Both,
        ProspectAggregate,
        Zone,
        StratigraphicLevel,
        ProspectSegment,
        Well,
        Pwell,
        None
    }
}
