using Serilog;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using SciChart.Charting.Model.DataSeries;
using System.Linq.Expressions;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
  //========================================================================================================================
  /// <summary>
  /// Filtered chart board view-model
  /// </summary>
  //========================================================================================================================
  public partial class FilteredChartBoardViewModel : ReactiveObject
  {
  }
}
