/*
 * Non-generic base class binding a user control to MemberZonesSummaryViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class MemberZonesSummaryViewBase : ReactiveUserControl<MemberZonesSummaryViewModel> { }
}
