/*
 * Declares the settings shared by chart series: title, enabled flag, tracker format, unit, OxyPlot
 * marker type and size, a Color observable and an Invalidate command.
 */
using System;
using System.Reactive;
using System.Windows.Media;
using OxyPlot;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
    public interface IChartSeries
    {
        string Title { get; set; }
        bool IsEnabled { get; set; }
        string TrackerFormatString { get; set; }
        UnitOfMeasurement UnitOfMeasurement { get; set; }

        IObservable<Color> Color { get; }
        ReactiveCommand<Unit, Unit> Invalidate { get; }
        MarkerType MarkerType { get; set; }
        double MarkerSize { get; set; }
    }
}
