/*
 * ReactiveUserControl base typed to ZoneCombinationsTableViewModel for the zone-combination table
 * view.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationTable
{
    public class ZoneCombinationsTableViewBase : ReactiveUserControl<ZoneCombinationsTableViewModel>
    {
        public ZoneCombinationsTableViewBase()
        {
        }
    }
}
