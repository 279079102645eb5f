/*
 * Lets the user choose how a zone's rock volume is evaluated, and keeps one child view model for
 * that method in step with the zone's volume model. Setting Zone, or Book, which wraps it, selects
 * the MainMethods entry that matches the zone's stored method. Changing SelectedMethod rebuilds
 * one of AvDVM, NRVVM or AxNPVM for the current zone, clears the other two, and makes that method
 * the zone's evaluation method. IsComparable is read from the chosen method's model on each
 * selection and is written back whenever the flag changes.
 */
using System;
using System.Linq.Expressions;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD;
using ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP;
using ReactiveUI;
using ReactiveUI.Legacy;
using System.Linq;
using ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views {
    public class RockVolumeShellViewModel : ReactiveObject, IZoneViewModel, IBookDataViewModel {
        /// <summary>
        /// Each read builds a fresh list of new entries. Entries from separate reads are different
        /// objects but compare equal by Key, so lookups and re-selections still match. The three
        /// AvD options all lead to the same AvD child view model.
        /// </summary>
        public ReactiveList<RockVolumeMethodSelectionViewModel> MainMethods => new ReactiveList<RockVolumeMethodSelectionViewModel> {
            new RockVolumeMethodSelectionViewModel(VolumeEvaluationMethod.AvDTopDepth, "Top", "AvD (Top Surface ONLY)"),
            new RockVolumeMethodSelectionViewModel(VolumeEvaluationMethod.AvDTopAndBaseDepth, "Base", "AvD (Top and Base Surfaces)"),
            new RockVolumeMethodSelectionViewModel(VolumeEvaluationMethod.AvDGRV, "GRV", "GRVvD"),
            new RockVolumeMethodSelectionViewModel(VolumeEvaluationMethod.AreaXNet, "AxNP", "Area x Net Pay"),
            new RockVolumeMethodSelectionViewModel(VolumeEvaluationMethod.NetRockVolume, "NRV", "Net Rock Volume")
        };

        private RockVolumeMethodSelectionViewModel _SelectedMethod;
        private IZone _Zone;

        /// <summary>
        /// At most one of these three is non-null at a time, because both handlers null all three
        /// before creating the one that fits the selection.
        /// </summary>
        private AreaVsDepthViewModel _AvDVM;
        private AreaByNetPayViewModel _AxNPVM;
        private NetRockVolumeViewModel _NRVVM;

        public RockVolumeShellViewModel() {
            // Choosing the entry that matches the zone's stored method re-enters the
            // SelectedMethod setter, and also its subscription if the Key changed. The child view
            // model is then rebuilt here anyway. That rebuild matters when the Key is unchanged:
            // the other handler does not fire, and the child would otherwise keep the previous
            // zone.
            this.WhenAnyValue(x => x.Zone)
                .WhereNotNull()
                .Subscribe(_ => {
                    SelectedMethod = MainMethods.FirstOrDefault(x => x.MainOption == Zone.Volume.RockVolumeEvaluationMethod);
              
                    AvDVM = null;
                    NRVVM = null;
                    AxNPVM = null;
                    if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopDepth) {
                        AvDVM = new AreaVsDepthViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopAndBaseDepth) {
                        AvDVM = new AreaVsDepthViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDGRV) {
                        AvDVM = new AreaVsDepthViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.NetRockVolume) {
                        NRVVM = new NetRockVolumeViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.AreaXNet) {
                        AxNPVM = new AreaByNetPayViewModel(Zone);
                    }
                    
                    
                });
            
            // WhenAnyValue emits on subscription, so this also runs once at construction, when
            // Zone is null and the call returns early. After that, every change of the flag,
            // including one made by SetMethodVM, is pushed into the selected method's model.
            this.WhenAnyValue(x => x.IsComparable)
                .Subscribe(_ => {
                    SetMethodIsComparable();
                });
            
            
            
            // The setter raises the change before it sets IsPrimary and calls SetMethodVM, so this
            // handler runs first. It rebuilds the child view model and then makes the selection
            // the zone's evaluation method.
            this.WhenAnyValue(x => x.SelectedMethod)
                .WhereNotNull()
                .Subscribe(_ => {
                    AvDVM = null;
                    NRVVM = null;
                    AxNPVM = null;
                    if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopDepth) {
                        AvDVM = new AreaVsDepthViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopAndBaseDepth) {
                        AvDVM = new AreaVsDepthViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDGRV) {
                        AvDVM = new AreaVsDepthViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.NetRockVolume) {
                        NRVVM = new NetRockVolumeViewModel(Zone);
                    } else if (SelectedMethod.MainOption == VolumeEvaluationMethod.AreaXNet) {
                        AxNPVM = new AreaByNetPayViewModel(Zone);
                    }
                    
                    SetMethodPrimary();
                });
        }

        public IZone Zone {
            get => _Zone;
            set {
                this.RaiseAndSetIfChanged(ref _Zone, value);
                // Book is only a view of Zone, so its listeners are notified too, even when the
                // zone is unchanged.
                this.RaisePropertyChanged(nameof(Book));
            }
        }

        public IBook Book {
            get => Zone;
            // Only a concrete Zone survives the cast. Any other IBook clears Zone, and the Zone
            // handler ignores null.
            set => Zone = value as Zone;
        }

        public AreaVsDepthViewModel AvDVM {
            get => _AvDVM;
            set => this.RaiseAndSetIfChanged(ref _AvDVM, value);
        }
        
        public AreaByNetPayViewModel AxNPVM {
            get => _AxNPVM;
            set => this.RaiseAndSetIfChanged(ref _AxNPVM, value);
        }
        
        public NetRockVolumeViewModel NRVVM {
            get => _NRVVM;
            set => this.RaiseAndSetIfChanged(ref _NRVVM, value);
        }

        public RockVolumeMethodSelectionViewModel SelectedMethod {
            get => _SelectedMethod;
            set {
                // Detaches the view model held by the outgoing entry.
                if (_SelectedMethod != null) {
                    _SelectedMethod.ViewModel = null;
                }

                this.RaiseAndSetIfChanged(ref _SelectedMethod, value);
                // Expects Zone and value to be non-null. By the time this line runs, the
                // subscription has already written the new method into the zone, so the flag comes
                // out true.
                IsPrimary = Zone.Volume.RockVolumeEvaluationMethod == value.MainOption;
                SetMethodVM();
            }
        }

        /// <summary>
        /// For the three AvD variants, which share one AvD model, this records the chosen variant
        /// in MainMethod. For each option it then copies that model's IsComparable into the shell,
        /// and the IsComparable subscription writes the same value back. Example: choosing GRV sets
        /// AvDRockVolume.MainMethod to AvDGRV and takes IsComparable from AvDRockVolume.
        /// </summary>
        private void SetMethodVM() {
            if (Zone == null) return;

            if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopDepth ||
                SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                SelectedMethod.MainOption == VolumeEvaluationMethod.AvDGRV) {
                
                
                Zone.Volume.AvDRockVolume.MainMethod = SelectedMethod.MainOption;
                IsComparable = Zone.Volume.AvDRockVolume.IsComparable;
            }

            if (SelectedMethod.MainOption == VolumeEvaluationMethod.NetRockVolume) {
                IsComparable = Zone.Volume.NetRockVolume.IsComparable;
            }

            if (SelectedMethod.MainOption == VolumeEvaluationMethod.AreaXNet) {
                IsComparable = Zone.Volume.AreaXNetPayRockVolume.IsComparable;
            }
        }

        public bool IsComparable {
            get => _IsComparable;
            set => this.RaiseAndSetIfChanged(ref _IsComparable, value);
        }

        /// <summary>
        /// Copies the shell's flag into the selected method's model of the current zone.
        /// </summary>
        private void SetMethodIsComparable() {
            if (Zone == null) return;
            
            if (SelectedMethod == null) return;

            if (SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopDepth ||
                SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                SelectedMethod.MainOption == VolumeEvaluationMethod.AvDGRV) {
                // Writes through the shell's own zone, so a child view model still holding the
                // previous zone is not touched.
                Zone.Volume.AvDRockVolume.IsComparable = IsComparable;
            }

            if (SelectedMethod.MainOption == VolumeEvaluationMethod.NetRockVolume) {
                Zone.Volume.NetRockVolume.IsComparable = IsComparable;
            }

            if (SelectedMethod.MainOption == VolumeEvaluationMethod.AreaXNet) {
                Zone.Volume.AreaXNetPayRockVolume.IsComparable = IsComparable;
            }
        }

        public bool IsPrimary {
            get => _IsPrimary;
            set {
                this.RaiseAndSetIfChanged(ref _IsPrimary, value);

                // Only true writes through; false leaves the zone's method unchanged. When true,
                // Zone and SelectedMethod must be set.
                if (value) {
                    Zone.Volume.RockVolumeEvaluationMethod = SelectedMethod.MainOption;
                }
            }
        }
        
        /// <summary>
        /// Does nothing until a zone is set.
        /// </summary>
        private void SetMethodPrimary() {
            if (Zone != null) {
                Zone.Volume.RockVolumeEvaluationMethod = SelectedMethod.MainOption;
            }
        }
        
        private bool _IsComparable = false;
        private bool _IsPrimary = false;
        
        

        public IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }
        public object RockVolumeEvaluationMethod { get; private set; }
    }

    /// <summary>
    /// One entry of the method picker. Its identity is Key alone, so two entries with the same Key
    /// compare equal and hash alike whatever their other values.
    /// </summary>
    public class RockVolumeMethodSelectionViewModel {
        
        public RockVolumeMethodSelectionViewModel(VolumeEvaluationMethod option, string key, string displayName,  IZoneViewModel vm = null) {
            MainOption = option;
            Key = key;
            DisplayName = displayName;
            ViewModel = vm;
        }

        public string Key { get; }
        public VolumeEvaluationMethod MainOption { get; }
        public string DisplayName { get; }

        /// <summary>
        /// The shell sets this to null when the entry stops being the selection.
        /// </summary>
        public IZoneViewModel ViewModel { get; set; }
        
        public bool IsComparable { get; set; }

        #region Equatable

        public bool Equals(RockVolumeMethodSelectionViewModel other) {
            // Uses an ordinal, case-sensitive comparison: an entry keyed "Top" equals any other
            // "Top" entry, but not one keyed "top".
            return !(other is null) && other.Key == Key;
        }

        public override bool Equals(object obj) => Equals(obj as RockVolumeMethodSelectionViewModel);

        public override int GetHashCode() => Key.GetHashCode();

        public static bool operator ==(RockVolumeMethodSelectionViewModel lhs, RockVolumeMethodSelectionViewModel rhs) {
            if (lhs is null || rhs is null) {
                // Equals handles null on both sides, and cases of only one null.
                return object.Equals(lhs, rhs);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(RockVolumeMethodSelectionViewModel lhs, RockVolumeMethodSelectionViewModel rhs) {
            return !(lhs == rhs);
        }

        #endregion

    }
}
