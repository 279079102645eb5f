using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models.Volume;
using Microsoft.Win32;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public partial class MethodGRVViewBase : ReactiveUI.ReactiveUserControl<MethodGRVViewModel> { }
}
