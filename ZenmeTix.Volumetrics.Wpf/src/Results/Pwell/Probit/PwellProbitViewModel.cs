/*
 * Builds a probit chart view for one pwell from the shared results view model. It creates a picker
 * view model and an empty probit chart, then follows two picker values. New probit series replace
 * the chart's series. A change of selected pwell rebuilds the chart title from that zone's name.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Probit;

using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts;
using ZenmeTix.Wpf.Charting;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

public class PwellProbitViewModel : PwellChartViewModel
{
    private string _ChartTitle;
    public string ChartTitle
    {
        get => _ChartTitle;
        set => this.RaiseAndSetIfChanged(ref _ChartTitle, value);
    }

    private PwellChartPropertyPickerViewModel _PwellChartPropertyPickerViewModel;
    public PwellChartPropertyPickerViewModel PwellChartPropertyPickerViewModel
    {
        get => _PwellChartPropertyPickerViewModel;
        set => this.RaiseAndSetIfChanged(ref _PwellChartPropertyPickerViewModel, value);
    }

    private ProbitChartViewModel _ProbitChartViewModel;
    public ProbitChartViewModel ProbitChartViewModel
    {
        get => _ProbitChartViewModel;
        set => this.RaiseAndSetIfChanged(ref _ProbitChartViewModel, value);
    }   

    public PwellProbitViewModel(ResultsViewModel rvm)
    {
        ResultsVM = rvm;

        // Runs when either dip list is empty, and refills them before the picker is constructed
        // with ResultsVM.
        if (ResultsVM.UpdipResources.Count == 0 || ResultsVM.DowndipResources.Count == 0)
        {
            ResultsVM.FillDipResources();
        }

        PwellChartPropertyPickerViewModel = new PwellChartPropertyPickerViewModel(ResultsVM);
        ProbitChartViewModel = new ProbitChartViewModel();

        // Emits on subscription and whenever ProbitSeries changes. A null value is skipped, so the
        // chart keeps its previous series.
        this
            .WhenAnyValue(x => x.PwellChartPropertyPickerViewModel.ProbitSeries)
            .Subscribe(series =>
            {
                if (series == null)
                {
                    return;
                }

                // Clear then AddRange replaces the series rather than appending them. ShouldRedraw
                // is set only after the new series and legend flag are in place.
                ProbitChartViewModel.ZenmeTixSeries.Clear();
                ProbitChartViewModel.ZenmeTixSeries.AddRange(series);
                ProbitChartViewModel.IsLegendVisible = true;
                ProbitChartViewModel.ShouldRedraw = true;
            });

        this
            .WhenAnyValue(x => x.PwellChartPropertyPickerViewModel.SelectedPwellGuid)
            .Subscribe(guid =>
            {
                var wellName = PwellChartPropertyPickerViewModel.ResultsVM.Prospect.Data.Zones[guid].Name;

                // Caps the name at 30 characters: a 45-character name keeps its first 30, giving
                // "Pwell Probit - " followed by those 30.
                if (wellName.Length > 30)
                {
                    wellName = wellName.Substring(0, 30);
                }

                ChartTitle = $"Pwell Probit - {wellName}";
            });
    }
}
