/*
 * Shows a per-zone summary of simulated resource statistics for the currently selected result, and
 * can export it as a table. The view model picks the zones that belong to the selected prospect,
 * stratigraphic level, segment, well or single zone, and turns each one into a row of preformatted
 * strings. The view binds that list, fills unit labels from the app and prospect configuration,
 * and shows the CO₂ column header only when an active zone has CO₂. Changing SelectedResult
 * rebuilds the rows and replaces the whole list, and GetDataTable exports whatever rows exist at
 * the time it is called.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Wpf.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ReactiveUI;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    /// <summary>
    /// Description for Zone.
    /// </summary>
    public partial class MemberZonesSummaryView : MemberZonesSummaryViewBase
    {
        public MemberZonesSummaryView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // The view model is copied into DataContext so that the XAML bindings on the rows
                // and headers resolve against it.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposables);

                // These unit and label strings are read once per activation, so a later change to
                // the configuration is shown only after the view is activated again.
                var unit = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
                var Co2 = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.CO2UnitsStringAbrv;
                // Dist is an empty string under AverageOfAll and "P99-P01" otherwise, which
                // matches the clipped mean that BuildZoneList uses in that case.
                var Dist = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean == DistributionMeanType.AverageOfAll ? "" : "P99-P01";

                this.OneWayBind(ViewModel, vm => vm.ZoneData, v => v.ZonesList.ItemsSource).DisposeWith(disposables);

                GeoMeanUnit.Text = "(" + unit + ")";
                CommMeanUnit.Text = "(" + unit + ")";
                ThresholdUnit.Text = "(" + unit + ")";

                GeoMeanType.Text = Dist;
                CommMeanType.Text = Dist;
                CO2Unit.Text = Co2;

                // This reads ViewModel directly, so a view model must already be set by the time
                // the view is activated.
                NumberOfTrials.Text = ViewModel.ResultsViewModel.TrialData.TrialCount.ToString();

                // MMCubicF or BCubicF gives "MCF Gas", and any other gas unit gives metres. For
                // example, MMCubicF with MMBO liquid produces the label "(MCF Gas / Barrels Oil)".
                var gasUnit = ViewModel.ResultsViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF || ViewModel.ResultsViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF ? "MCF Gas" : "Metres³ Gas";
                var liquidUnit = ViewModel.ResultsViewModel.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO || ViewModel.ResultsViewModel.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO ? "Barrels Oil" : "Metres³ Oil";

                GasOilConversionFactorUnit.Text = "(" + gasUnit + " / " + liquidUnit + ")";

                this.OneWayBind(ViewModel, vm => vm.SelectedResult.ColorHex, v => v.ZoneDataExpander.Background, ColorToBrushConverter.Instance).DisposeWith(disposables);
                // The header text colour is worked out from the same hex colour as the expander
                // background, so the text stays readable against it.
                this.OneWayBind(ViewModel, vm => vm.SelectedResult.ColorHex, v => v.ChanceHeader.Foreground, x => new SolidColorBrush(ColorHelpers.GetContrastingColor((Color)ColorConverter.ConvertFromString(x)))).DisposeWith(disposables);

                // The header is reset to Hidden before the check, so a new ResultsViewModel
                // without CO₂ zones hides it again. Hidden keeps its layout space, unlike
                // Collapsed.
                this.WhenAnyValue(x => x.ViewModel.ResultsViewModel)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    CO2Header.Visibility = Visibility.Hidden;

                    foreach (var i in this.ViewModel.ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive))
                    {
                        if (Products.HasCO2(i.ProductIdentification.Products))
                        {
                            CO2Header.Visibility = Visibility.Visible;
                        }
                    }
                })
                .DisposeWith(disposables);
            });
        }

        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            // The whole view, and not just the table, is saved as a PNG.
            UiHelpers.SaveUIElementAsPng(this);
        }
    }

    public class MemberZonesSummaryViewModel : ReactiveObject, ICanReturnDataTable
    {
        #region Backing Fields  
        private ResultsViewModel _ResultsViewModel;
        private ResultsSelectionItem _SelectedResult;
        #endregion

        /// <summary>
        /// The list is built at once. Skip(1) drops the first value that WhenAnyValue emits on
        /// subscription, so the constructor does not build it a second time.
        /// </summary>
        public MemberZonesSummaryViewModel(ResultsViewModel rvm, ResultsSelectionItem selectedResult)
        {
            this.ResultsViewModel = rvm;
            this.SelectedResult = selectedResult;
            this.BuildZoneList();


            this.WhenAnyValue(x => x.SelectedResult).Skip(1).Subscribe(_ =>
           {
               BuildZoneList();
           });
        }

        /// <summary>
        /// This is a field and not a notifying property, so the bindings only see a new list
        /// through the manual RaisePropertyChanged at the end of BuildZoneList.
        /// </summary>
        public List<BasicZoneData> ZoneData = new List<BasicZoneData>();

        public void BuildZoneList()
        {
            // ZoneData is replaced with a new list on each rebuild, and a change notification is
            // raised for it once the list is filled, so the bound control picks up the new rows.
            ZoneData = new List<BasicZoneData>();

            // The choice is read once for each rebuild. Under AverageOfAll the plain mean is used, and
            // under any other setting the clipped mean is used instead, which matches the
            // "P99-P01" label that the view shows.
            var averageOfAll = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean == DistributionMeanType.AverageOfAll;
            // The trial data is taken unfiltered. Its first element is skipped by every statistic
            // in GetZoneDataItem.
            var data = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(ResultsViewModel.Prospect, z => z.Results).ToList();
            var zoneMembers = ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive).Select(y => y.Guid).ToList();

            // Only one of these branches can match a given selection type. If the type matches
            // none of them, the list stays empty and the view shows no rows.
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                foreach (var zone in ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive).ToList())
                {
                    ZoneData.Add(GetZoneDataItem(zone.Guid, averageOfAll, data));
                }
            }

            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                // Intersect keeps the order of the active zones and drops duplicates, so inactive
                // members are left out. First throws if no level has the selected Guid, and the
                // same holds for segments and wells below.
                foreach (var zoneGuid in zoneMembers.Intersect(ResultsViewModel.Prospect.Data.StratigraphicLevels.First(x => x.Guid == SelectedResult.Guid).ZoneMembers))
                {
                    ZoneData.Add(GetZoneDataItem(zoneGuid, averageOfAll, data));
                }
            }

            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                foreach (var zoneGuid in zoneMembers.Intersect(ResultsViewModel.Prospect.Data.ProspectSegments.First(x => x.Guid == SelectedResult.Guid).ZoneMembers))
                {
                    ZoneData.Add(GetZoneDataItem(zoneGuid, averageOfAll, data));
                }
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                foreach (var zoneGuid in zoneMembers.Intersect(ResultsViewModel.Prospect.Data.Wells.First(x => x.Guid == SelectedResult.Guid).ZoneMembers))
                {
                    ZoneData.Add(GetZoneDataItem(zoneGuid, averageOfAll, data));
                }
            }
            if (SelectedResult.Type == ResultsSelectionType.Zone)
            {
                // A directly selected zone is added whether or not it is active.
                ZoneData.Add(GetZoneDataItem(SelectedResult.Guid, averageOfAll, data));
            }

            this.RaisePropertyChanged(nameof(ZoneData));
        }

        private BasicZoneData GetZoneDataItem(Guid zGuid, bool averageOfAll, List<IProspectResult> data)
        {
            var z = ResultsViewModel.Prospect.Data.Zones[zGuid];
            // A zone without a geologic chance counts as certain (1), which P2 shows as 100.00 %
            // in en-US.
            double PgValue = z.Chances.GeologicChance?.Chance ?? 1;

            // The first trial is skipped and only positive values are kept, so trials with no
            // resources do not pull the mean down. For example, [a, 0, 10, 20] becomes [10, 20]
            // with a mean of 15.
            var meanEquivEUR = averageOfAll ? data.Skip(1).Select(x => x.ZoneResults[z.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean : data.Skip(1).Select(x => x.ZoneResults[z.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
            // This uses the same pipeline on commercial resources instead of total resources.
            var meanCommEquivEUR = averageOfAll ? data.Skip(1).Select(x => x.ZoneResults[zGuid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean : data.Skip(1).Select(x => x.ZoneResults[z.Guid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
            // The value stays 0 for zones without CO₂, which shows as "0.00".
            var co2Mass = 0.0;


            if (Products.HasCO2(z.ProductIdentification.Products))
            {
                co2Mass = averageOfAll ? data.Skip(1).Select(x => x.ZoneResults[z.Guid].Resources.CO2StorageCapacity).Where(x => x > 0).ToArray().GetStatistics().Mean : data.Skip(1).Select(x => x.ZoneResults[z.Guid].Resources.CO2StorageCapacity).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
            }

            var z1 = new BasicZoneData();
            z1.ColorHex = z.ColorHex;
            z1.Abbreviation = z.Abbreviation;
            z1.Name = z.Name;
            z1.Pg = PgValue.ToString("P2");
            z1.MeanEquivEUR = meanEquivEUR.ToString("N1");
            // A zone threshold is used only while it is active. Otherwise the limit comes from
            // Lookup.ActiveProspect() and not from ResultsViewModel.Prospect.
            z1.Threshold = z.ZoneThreshold.IsActive ? z.ZoneThreshold.MMBOE_Limit.ToString("N1") : Lookup.ActiveProspect().Config.ProspectThreshold.MMBOE_Limit.ToString("N1");
            z1.CommercialMeanEquivEUR = meanCommEquivEUR.ToString("N1");
            // First throws if there is no commercial probability entry for this zone.
            z1.Pc = ResultsViewModel.EntityCommercialProbabilities.First(x => x.EntityGuid == z.Guid).Pc.ToString("P2");
            z1.GasConversionFactor = z.GasConversionFactor.ToString();
            z1.CO2Mass = co2Mass.ToString("N2");
            if (Products.HasCO2(z.ProductIdentification.Products))
            {
                // CO2Visability keeps its default of Collapsed for zones without CO₂.
                z1.CO2Visability = System.Windows.Visibility.Visible;
            }

            // The number is formatted first, and these checks then overwrite a NaN result so the
            // cell shows "0" instead of "NaN".
            if (double.IsNaN(meanEquivEUR))
            {
                z1.MeanEquivEUR = "0";
            }

            if (double.IsNaN(meanCommEquivEUR))
            {
                z1.CommercialMeanEquivEUR = "0";
            }

            if (double.IsNaN(co2Mass))
            {
                z1.CO2Mass = "0";
            }

            return z1;
        }

        /// <summary>
        /// Method for returning the DataTable with results.
        /// </summary>
        public DataTable GetDataTable()
        {
            // Seven columns are added, and their order must match the argument order of
            // dt.Rows.Add below. Commercial mean, Pc and colour are not exported.
            var dt = new DataTable();
            dt.TableName = "Zone Data";
            // The title flag and the colours are stored as ExtendedProperties, so they travel with
            // the table to whatever code reads it.
            dt.ExtendedProperties["ShowTitle"] = true;
            dt.ExtendedProperties["TitleColorHex"] = "#a6a6a6";

            var color = "#a6a6a6";

            var col = new DataColumn("Abbreviation", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = color;
            dt.Columns.Add(col);

            col = new DataColumn("Name", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = color;
            dt.Columns.Add(col);

            col = new DataColumn("Pg", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = color;
            dt.Columns.Add(col);

            col = new DataColumn("EUR Equiv Mean ", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = color;
            dt.Columns.Add(col);

            col = new DataColumn("Threshold", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = color;
            dt.Columns.Add(col);

            col = new DataColumn("Gas Conversion Factor", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = color;
            dt.Columns.Add(col);

            col = new DataColumn("CO₂ Mass Mean", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = color;
            dt.Columns.Add(col);

            // The rows reflect ZoneData at the moment of the call. An empty list gives a table
            // with headers only.
            foreach (var z in ZoneData)
            {
                dt.Rows.Add(z.Abbreviation, z.Name, z.Pg, z.MeanEquivEUR, z.Threshold, z.GasConversionFactor, z.CO2Mass);
            }

            return dt;
        }

        #region IReactiveViewModel methods
        /// <summary>
        /// RaiseAndSetIfChanged raises a notification only when the reference changes. Setting the
        /// same instance again does not notify.
        /// </summary>
        public ResultsViewModel ResultsViewModel
        {
            get { return _ResultsViewModel; }
            set { this.RaiseAndSetIfChanged(ref _ResultsViewModel, value); }
        }

        /// <summary>
        /// A change here triggers the subscription in the constructor, which rebuilds ZoneData.
        /// </summary>
        public ResultsSelectionItem SelectedResult
        {
            get { return _SelectedResult; }
            set { this.RaiseAndSetIfChanged(ref _SelectedResult, value); }
        }
        #endregion

    }

    /// <summary>
    /// All values are stored as display strings that were already formatted. The class raises no
    /// change notifications, so updates come from replacing the whole list.
    /// </summary>
    public class BasicZoneData
    {
        public string Abbreviation { get; set; }

        public string Name { get; set; }

        public string GasConversionFactor { get; set; }

        public string Pg { get; set; }

        public string MeanEquivEUR { get; set; }

        public string Threshold { get; set; }

        public string CommercialMeanEquivEUR { get; set; }

        public string Pc { get; set; }

        public string ColorHex { get; set; }

        public Visibility CO2Visability { get; set; } = Visibility.Collapsed;

        public string CO2Mass { get; set; }
    }
}
