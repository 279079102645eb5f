using ZenmeTix;
using ZenmeTix.Volumetrics.Wpf.Charting;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Charting.DynamicCharting;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredChartBoardView : FilteredChartBoardViewBase
    {
        /// <inheritdoc />
        protected override Axis<TViewModel> CreateXAxis<TViewModel>()
            => new DefaultAxis<TViewModel>(
                 "Depth TVDSS {0}",
                 AxisPosition.Bottom,
                 a => a.AddProperty(AddBindsToMinimumWidthFilter)
                       .DefaultPropertyName(DefaultMinimumWidthFilterPropertyName));

        /// <inheritdoc />
        protected override Axis<TViewModel> CreateYAxis<TViewModel>()
            => new DefaultAxis<TViewModel>(
                 "Area {0}",
                 AxisPosition.Left,
                 a => a.AddProperty(prospect => AddBindsToProspect(prospect, u => new UnitOfMeasurement(
                           "Area",
                           prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                           1d,
                           UnitOfMeasurementType.Area,
                           "N0",
                           "{0:N0} {1}",
                           null)))
                       .DefaultPropertyName(DefaultAreaFilterPropertyName));
    }
}
