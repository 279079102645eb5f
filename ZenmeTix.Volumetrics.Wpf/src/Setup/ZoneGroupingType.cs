/*
 * Ways zones can be grouped: stratigraphic level, prospect segment or well.
 */
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public enum ZoneGroupingType
    {
        StratigraphicLevel,
        ProspectSegment,
        Well
    }
}
