/*
 * View model for the gas yield view. It holds the zone being edited, a rock volume model, a GEF
 * method selection and the condensate recovery type choice. When Zone changes, a subscription set
 * up in the constructor copies the zone's gas yield condensate recovery type into
 * SelectedCondensateRecoveryType. Book is a second view of Zone, and setting GEFMethod also
 * replaces SelectedGEFMethod with a one-item list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using ReactiveUI.Legacy;
using R = ZenmeTix.Volumetrics.Wpf.Properties.Resources;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.Gas_Views
{
  public class GasViewModel : ReactiveObject
  {
      /// <summary>
      /// Starts empty and is never filled by this class.
      /// </summary>
      public ReactiveList<FVFGEFMethodSelectionViewModel> GEFMethods { get; } = new ReactiveList<FVFGEFMethodSelectionViewModel>();

      IZone _Zone;
      IRockVolumeModel _RockVolumeModel;
      IObservable<bool> _DisableProbabalisticInputsUpdate;
      FVFGEFMethodSelectionViewModel _GEFMethod;
      List<FVFGEFMethodSelectionViewModel> _SelectedGEFMethod;
      CondensateRecoveryType _SelectedCondensateRecoveryType;
      public GasViewModel()
      {
          var config = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config as IProspectConfig;

          // WhenAnyValue fires once on subscription while Zone is still null, hence the guard.
          // After that, each new Zone overwrites the selected recovery type with the zone's stored
          // value.
          this.WhenAnyValue(x => x.Zone)
              .Subscribe(_ =>
              {
                  if (Zone is null)
                      return;
                  SelectedCondensateRecoveryType = Zone.Yield.GasYield.CondensateRecoveryType;
              });
      }
      
      public IZone Zone
      {
          get => _Zone;
          set
          {
              this.RaiseAndSetIfChanged(ref _Zone, value);
              // Book reads through Zone, so its change is raised on every set, even when
              // RaiseAndSetIfChanged found no change.
              this.RaisePropertyChanged(nameof(Book));
          }
      }

      public IBook Book
      {
          get => Zone;
          // The as cast to the concrete Zone class means any IBook that is not a Zone sets Zone to
          // null.
          set => Zone = value as Zone;
      }

      public IRockVolumeModel RockVolumeModel
      {
          get => _RockVolumeModel;
          set => this.RaiseAndSetIfChanged(ref _RockVolumeModel, value);
      }

      public IObservable<bool> DisableProbabalisticInputsUpdate
      {
          get => _DisableProbabalisticInputsUpdate;
          set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
      }

      public FVFGEFMethodSelectionViewModel GEFMethod
      {
          get => _GEFMethod;
          set
          {
              // A non-null value replaces the selection with a one-item list holding a new copy
              // with the same Key, DisplayName and ViewModel. Null leaves the previous selection
              // in place. The selection is updated before GEFMethod's own notification.
              if (value != null) SelectedGEFMethod = new List<FVFGEFMethodSelectionViewModel> { new FVFGEFMethodSelectionViewModel(value.Key, value.DisplayName, value.ViewModel) };
              this.RaiseAndSetIfChanged(ref _GEFMethod, value);
          }
      }

      public List<FVFGEFMethodSelectionViewModel> SelectedGEFMethod
      {
          get => _SelectedGEFMethod;
          set => this.RaiseAndSetIfChanged(ref _SelectedGEFMethod, value);
      }

      /// <summary>
      /// Builds a new list on each read containing every CondensateRecoveryType value, ordered by
      /// underlying value.
      /// </summary>
      public IList<CondensateRecoveryType> CondensateRecoveryTypes =>
          Enum.GetValues(typeof(CondensateRecoveryType)).Cast<CondensateRecoveryType>().ToList();

      /// <summary>
      /// Initialised from the zone whenever Zone changes; changes made here are not written back to
      /// the zone within this class.
      /// </summary>
      public CondensateRecoveryType SelectedCondensateRecoveryType
    {
          get => _SelectedCondensateRecoveryType;
          set => this.RaiseAndSetIfChanged(ref _SelectedCondensateRecoveryType, value);
      }
  }
}
