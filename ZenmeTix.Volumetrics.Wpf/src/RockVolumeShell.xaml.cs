/*
 * Shows one zone's rock volume inputs. The user picks an evaluation method from a list, and the
 * zone's RockVolumeEvaluationMethod decides which of three child view models RockVolumeViewHost
 * displays. All bindings and the method subscription live only while the control is active, and a
 * click handler keeps the primary checkbox from being left cleared.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Extensions;

using ZenmeTix.Volumetrics.Models.Volume;
using System.Windows.Controls;
using Controls = System.Windows.Controls;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
  /// <summary>
  /// Non-generic base that gives the XAML partial class a ReactiveUserControl typed to
  /// RockVolumeShellViewModel.
  /// </summary>
  public class RockVolumeShellBase : ReactiveUserControl<RockVolumeShellViewModel>
  {
  }

  /// <summary>
  /// Interaction logic for RockVolumeShell.xaml
  /// </summary>
  public partial class RockVolumeShell : RockVolumeShellBase
  {
    public RockVolumeShell()
    {
      InitializeComponent();

      this.WhenActivated(disposables =>
      {
        this.WhenAnyValue(v => v.ViewModel)
              .BindTo(this, v => v.DataContext)
              .DisposeWith(disposables);

        // The list shows MainMethods, and its selection is bound two-way to SelectedMethod, whose
        // DisplayName feeds the label below.
        this.OneWayBind(ViewModel, vm => vm.MainMethods, v => v.RockVolumeMethodsList.ItemsSource)
          .DisposeWith(disposables);

        this.Bind(ViewModel, vm => vm.SelectedMethod, v => v.RockVolumeMethodsList.SelectedItem)
             .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.SelectedMethod.DisplayName, v => v.RockVolumeMethodLabel.Text)
          .DisposeWith(disposables);

        // WhenAnyValue emits the current method on subscribe, so activation alone also makes this
        // zone's rock volume distributions inactive. Any method other than net rock volume or area
        // times net pay shows AvDVM.
        this.WhenAnyValue(x => x.ViewModel.Zone.Volume.RockVolumeEvaluationMethod)
             .Subscribe(a =>
             {
               DistributionMapHelpers.MakeRockVolumeDistributionsInactive(ViewModel.Zone.Guid);

               if (a == VolumeEvaluationMethod.NetRockVolume)
               {
                 RockVolumeViewHost.ViewModel = ViewModel.NRVVM;
               }
               else if (a == VolumeEvaluationMethod.AreaXNet)
               {
                 RockVolumeViewHost.ViewModel = ViewModel.AxNPVM;
               }
               else
               {
                 RockVolumeViewHost.ViewModel = ViewModel.AvDVM;
               }
             })
             .DisposeWith(disposables);

        // Comparable and primary flags are bound two-way, so ticking either box writes straight to
        // the view model.
        this.Bind(ViewModel, vm => vm.IsComparable, v => v.ComparableCheckBox.IsChecked)
          .DisposeWith(disposables);

        this.Bind(ViewModel, vm => vm.IsPrimary, v => v.PrimaryCheckBox.IsChecked)
          .DisposeWith(disposables);

      });
    }

    /// <summary>
    /// A click that leaves IsPrimary false puts the tick back, and the two-way binding then carries
    /// true to IsPrimary, so clicking does not leave the box cleared.
    /// </summary>
    private void PrimaryCheckBox_Click(object sender, RoutedEventArgs e)
    {
      if(!ViewModel.IsPrimary)
      {
        PrimaryCheckBox.IsChecked = true;
      }
    }
  }
}
