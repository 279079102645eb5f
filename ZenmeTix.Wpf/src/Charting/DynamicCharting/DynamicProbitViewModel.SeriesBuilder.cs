/*
 * Formats the series title and the unit for a property, optionally cut by product, for either one
 * book or the whole portfolio.
 */
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using OxyPlot;
using OxyPlot.Series;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    internal static class SeriesBuilderHelpers
    {
        public static string GetSeriesTitle(
            IBook playSegment,
            ISelectorItemViewModel<Product> productVM,
            IDynamicPropertySelectorItemViewModel propertyVM)
        {
            // With no book the configured portfolio alias is used, and a placeholder text is used
            // when that alias is null.
            var title = (playSegment?.Name ?? ZenmeTixApp.UiConfig.Aliases.Portfolio ?? "*** PORTFOLIO ALIAS UNSET ***") ?? "";

            // Book "North", product "Gas" and property "Volume" give "North - Gas - Volume";
            // without a product they give "North - Volume".
            if (productVM == null)
            {
                return $"{title} - {propertyVM.DisplayString}";
            }
            else
            {
                return $"{title} - {productVM.DisplayString} - {propertyVM.DisplayString}";
            }
        }


        public static UnitOfMeasurement GetUnitOfMeasurement(IDynamicPropertySelectorItemViewModel propertyVM, ISelectorItemViewModel<Product> productVM)
        {
            // With no product the property's unit mutator starts from the empty unit; otherwise it
            // starts from the unit resolved for that product.
            if (productVM?.Item == null)
            {
                return propertyVM.UnitMutator(UnitOfMeasurement.Empty);
            }
            else
            {
                return propertyVM.UnitMutator(UnitService.Resolve(productVM.Item));
            }
        }
    }
}
