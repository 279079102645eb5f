/*
 * Keeps a list of sample values and a matching list of chart points, each pairing a value with the
 * probability that `Probit.ProbitPairs` gives it. The points are computed on the task pool by the
 * `CalculatePoints` command, after an optional per-value transform. Every change to `Data` and
 * every run of `Invalidate` queues another calculation, which starts only once the running one has
 * finished. Line and marker colours follow `Title` through `FuzzyKeyToBrushConverter`. The
 * conversion-hint constructor builds the tracker text from the hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Series;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf.Charting
{
   public class ProbitSeries : ReactiveObject, IChartSeries
   {
      private readonly Func<double, double> _transform;
      private readonly object _conversionHint;
      private readonly IBindingTypeConverter _converter;

      #region Constructors

      public ProbitSeries(IEnumerable<double> initialContents, string title,
         object conversionHint, IBindingTypeConverter converter):
         this(initialContents, title)
      {
         // A null hint becomes "N1". A string hint is placed into the tracker format, so "N1"
         // gives "{0}\nP{4:N1} = {2:N1}".
         _conversionHint = conversionHint ?? "N1";
         _converter = converter;

         // Special handling for strings.
         if(_conversionHint is string)
            TrackerFormatString = $"{{0}}\nP{{4:N1}} = {{2:{_conversionHint}}}";
      }
      public ProbitSeries(IEnumerable<double> initialContents, string title, Func<double, double> transform):
         this(initialContents, title)
      {
         _transform = transform;
         // The chained constructor has already started a calculation before `_transform` was
         // assigned, so that first result may ignore the transform. Invalidating queues another
         // run, and that run sees it.
         Invalidate.Execute().Subscribe();
      }
      public ProbitSeries(IEnumerable<double> initialContents, string title = null)
      {
         MarkerType = MarkerType.Circle;
         MarkerSize = 3;
         MarkerStrokeThickness = 1;

         // An incoming `ReactiveList` is used as it is rather than copied, so later edits to it by
         // the caller also trigger recalculation through `Data.Changed`. Any other sequence is
         // copied into a new list.
         Data = initialContents is ReactiveUI.Legacy.ReactiveList<double> initialDataReactiveList
            ? initialDataReactiveList
            : new ReactiveUI.Legacy.ReactiveList<double>(initialContents);

         Title = title;
         IsEnabled = true;

         // `calculatePointsAsync` returns one point set for each execution.
         CalculatePoints = ReactiveCommand.CreateFromObservable(calculatePointsAsync);
         // Each point set the command returns is handed to `Points.Fill`, which is how `Points`
         // stays current.
         CalculatePoints.Subscribe((IEnumerable<ScatterPoint> points) => Points.Fill(points));

         // `Invalidate` carries no data; its runs only serve as a recalculation trigger in the
         // pipeline below.
         Invalidate = ReactiveCommand.Create(() => Unit.Default);
         
         // The colour starts as black and then follows each non-null `Title`. Null titles are
         // skipped, so the last colour stays in place.
         if(Color == null)
            Color = this
               .WhenAnyValue(x => x.Title)
               .WhereNotNull()
               .Select(x => FuzzyKeyToBrushConverter.Instance.Convert(x).Color)
               .StartWith(Colors.Black);

         // ReSharper disable once InvertIf
         if(MarkerStroke == null)
            MarkerStroke = this
               .WhenAnyValue(x => x.Title)
               .WhereNotNull()
               .Select(x => FuzzyKeyToBrushConverter.Instance.Convert(x).Color)
               .StartWith(Colors.Transparent);
         
         // Computes the points for the initial contents.
         CalculatePoints.Execute().Subscribe();

         // Each trigger becomes a wait for `IsExecuting` to report false, followed by one
         // execution. `Concat` runs these one after another in order, so three quick edits give
         // three calculations in sequence rather than overlapping ones.
         Data.Changed.ToUnit()
            .Merge(Invalidate.ToUnit())
            .Select(_ => CalculatePoints.IsExecuting.Where(x => !x).Take(1)
               .SelectMany(__ => CalculatePoints.Execute()))
            .Concat()
            .Subscribe();
      }
      #endregion

      #region Properties & Fields

      private string _Title;
      public string       Title
      {
         get => _Title;
         set => this.RaiseAndSetIfChanged(ref _Title, value);
      }

      private bool _IsEnabled;
      public bool IsEnabled
      {
         get => _IsEnabled;
         set => this.RaiseAndSetIfChanged(ref _IsEnabled, value);
      }

      private UnitOfMeasurement _UnitOfMeasurement;
      public UnitOfMeasurement UnitOfMeasurement
      {
         get => _UnitOfMeasurement;
         set => this.RaiseAndSetIfChanged(ref _UnitOfMeasurement, value);
      }

      private MarkerType _MarkerType;
      public MarkerType       MarkerType
      {
         get => _MarkerType;
         set => this.RaiseAndSetIfChanged(ref _MarkerType, value);
      }

      private double _MarkerSize;
      public double MarkerSize
      {
         get => _MarkerSize;
         set => this.RaiseAndSetIfChanged(ref _MarkerSize, value);
      }

      private System.Windows.Media.Color _MarkerColor = System.Windows.Media.Colors.White;
      public System.Windows.Media.Color MarkerColor
      {
         get => _MarkerColor;
         set => this.RaiseAndSetIfChanged(ref _MarkerColor, value);
      }

      private double _MarkerStrokeThickness;
      public double MarkerStrokeThickness
      {
         get => _MarkerStrokeThickness;
         set => this.RaiseAndSetIfChanged(ref _MarkerStrokeThickness, value);
      }

      private string _TrackerFormatString;
      public string TrackerFormatString
      {
         get => _TrackerFormatString;
         set => this.RaiseAndSetIfChanged(ref _TrackerFormatString, value);
      }

      private IObservable<System.Windows.Media.Color> _Color;
      /// <summary>
      /// The colour stream is left out of JSON serialization.
      /// </summary>
      [JsonIgnore]
      public IObservable<System.Windows.Media.Color> Color
      {
         get => _Color;
         set => this.RaiseAndSetIfChanged(ref _Color, value);
      }

      private IObservable<System.Windows.Media.Color> _MarkerStroke;
      [JsonIgnore]
      public IObservable<System.Windows.Media.Color> MarkerStroke
      {
         get => _MarkerStroke;
         set => this.RaiseAndSetIfChanged(ref _MarkerStroke, value);
      }

      /// <summary>
      /// The constructor replaces this initial list with the list from `initialContents`.
      /// </summary>
      public ReactiveUI.Legacy.ReactiveList<double> Data { get; } = new ReactiveUI.Legacy.ReactiveList<double>();
      public ReactiveCommand<Unit, IEnumerable<ScatterPoint>> CalculatePoints;
      public ReactiveUI.Legacy.ReactiveList<ScatterPoint> Points { get; } = new ReactiveUI.Legacy.ReactiveList<ScatterPoint>();
      public object Key { get; set; }

      public ReactiveCommand<Unit, Unit> Invalidate { get; }
      
      #endregion

      #region Private Methods

      /// <summary>
      /// `Defer` postpones `calculatePoints` until subscription, so the work runs on the task-pool
      /// scheduler rather than on the caller's thread.
      /// </summary>
      private IObservable<IEnumerable<ScatterPoint>> calculatePointsAsync()
         => Observable.Defer(() => Observable.Return(calculatePoints()))
            .SubscribeOn(RxApp.TaskpoolScheduler);

      private IEnumerable<ScatterPoint> calculatePoints()
      {
         // Empty data gives an empty point set, which still goes through `Points.Fill`.
         if(Data == null || Data.Count() < 1)
            return Enumerable.Empty<ScatterPoint>();

         // The transform is applied to each value before pairing, so the plotted X values are the
         // transformed ones.
         var probitPairs = (_transform != null)
            ? Probit.ProbitPairs(Data.Select(_transform))
            : Probit.ProbitPairs(Data);

         // X is the value and Y is its probability.
         return probitPairs.Select(x => new ScatterPoint(x.Value, x.Probability));
      }
      #endregion
   }
}
