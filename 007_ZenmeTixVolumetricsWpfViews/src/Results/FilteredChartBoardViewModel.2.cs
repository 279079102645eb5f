using Serilog;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Controls.Testing;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Wpf.Controls.Charts;
using ZenmeTix.Volumetrics.Wpf.Controls;
using ZenmeTix.Wpf.Controls;
using SciChart.Charting.Model.DataSeries;
using System.Linq.Expressions;
using ZenmeTix.Data;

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
