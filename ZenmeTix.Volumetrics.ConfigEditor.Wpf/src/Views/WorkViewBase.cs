/*
 * Declares an empty reactive user-control base typed to MainViewModel.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using ZenmeTix.Extensions;


namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views {
  public class WorkViewBase : ReactiveUserControl<MainViewModel> { }
}
