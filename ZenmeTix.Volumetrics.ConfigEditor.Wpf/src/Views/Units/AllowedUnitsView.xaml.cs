/*
 * Edits which units the prospect configuration allows, by binding the view's checkboxes, a lock
 * toggle and two radio buttons two-way to the AllowedUnits model inside the application's shared
 * custom configuration. All wiring happens inside WhenActivated, so each activation creates a
 * fresh view model, makes it the DataContext, and attaches bindings and click handlers that are
 * disposed on deactivation. Because the view model points at the shared config rather than a copy,
 * every toggle writes straight into that config. The Select All and Select None buttons change
 * checkboxes directly, and the bindings carry those changes into the model.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Wpf;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Units
{
    public partial class AllowedUnitsView : AllowedUnitsViewBase
    {
        public AllowedUnitsView()
        {
            InitializeComponent();
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                // Keeps DataContext in step with whatever ViewModel is assigned, including the one
                // on the next line, so plain XAML bindings in the markup resolve against the same
                // object the code-behind binds to.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                // A new view model per activation rereads the app's CustomConfig, so reopening the
                // view shows any changes made elsewhere since it was last shown.
                ViewModel = new AllowedUnitsViewModel();

                // Sets IsChecked on every CheckBox that GetVisualChildren returns for this view,
                // and the two-way bindings below then write false into each bound IsAllowed_ flag,
                // so clearing the model needs no separate loop.
                SelectNoneButton.Events().Click.Subscribe((isSelected) =>
                {
                    this.GetVisualChildren<CheckBox>().ForEach(x => x.IsChecked = false);
                }).DisposeWith(disposables);

                // Mirror of Select None: each found checkbox becomes true and its bound flag
                // follows through its binding.
                SelectAllButton.Events().Click.Subscribe((isSelected) =>
                {
                    this.GetVisualChildren<CheckBox>().ForEach(x => x.IsChecked = true);
                }).DisposeWith(disposables);


                // Each Bind pairs one model flag with one checkbox's IsChecked in both directions;
                // because the property path runs through Config, CustomProspectConfig,
                // ProspectUnits and AllowedUnits, those objects must be non-null, which the view
                // model's constructor ensures for CustomProspectConfig and AllowedUnits.
                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Acres,
                    v => v.AcresOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Hectares,
                    v => v.HectaresOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_SquareKM,
                    v => v.SquareKMOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Feet,
                    v => v.FeetOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Metres,
                    v => v.MetersOption.IsChecked
                    ) .DisposeWith(disposables);


                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_AcreFeet,
                    v => v.AcreFeet.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_ThousandsOfAcreFeet,
                    v => v.ThousandsOfAcreFeetOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MillionsOfCubicMetres,
                    v => v.MillionsOfCubicMetresOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_BillionsOfCubicMetres,
                    v => v.BillionsOfCubicMetresOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_ThousandsOfCubicMetres,
                    v => v.ThousandsOfCubicMetresOption.IsChecked
                    ) .DisposeWith(disposables);


                // From here to the lock toggle the pattern is the same, so adding a unit means a
                // new IsAllowed_ flag on the model, a named checkbox in the markup, and one more
                // Bind registered with disposables.
                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_BblMCF_AcreFeet,
                    v => v.YieldAcreFeetOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MetresCubed_Hectare,
                    v => v.YieldMetresOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MetresCubed_KilometreSquared,
                    v => v.YieldKiloMetresOption.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MBO,
                    v => v.MBO_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MMBO,
                    v => v.MMBO_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MCubicMetres,
                    v => v.MCuM_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MMCubicMetres,
                    v => v.MMCuM_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_MMCubicF,
                    v => v.MMCF_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_BCubicF,
                    v => v.BCF_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Gas_MCubicMetres,
                    v => v.MCuM_Gas_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Gas_MMCubicMetres,
                    v => v.MMCuM_Gas_Option.IsChecked
                    ) .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_BCubicMetres,
                    v => v.BCuM_Gas_Option.IsChecked
                    ) .DisposeWith(disposables);

                // The lock flag is bound like the unit flags, but it sits apart from the radio
                // buttons below, which choose the locked resource; toggling one does not change
                // the other.
                this.Bind(
                    ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsLocked_EquivalentResource,
                    v => v.IsEquivUnitsLockedButton.IsChecked
                    ) .DisposeWith(disposables);


                // The helper maps each radio button to one EquivalentResource value: Oil for
                // Equiv_Oil_Option and Gas for Equiv_Gas_Option.
                var helper = new RadioButtonHelper<Models.Options.ProspectUnitsTypes.EquivalentResource>();
                helper.Register(this.Equiv_Oil_Option, Models.Options.ProspectUnitsTypes.EquivalentResource.Oil);
                helper.Register(this.Equiv_Gas_Option, Models.Options.ProspectUnitsTypes.EquivalentResource.Gas);
                // The helper is given the model's LockedEquivalentResource as an observable to
                // follow and a callback that writes the chosen value back to that same property on
                // the shared config.
                helper.Bind(
                       this.WhenAnyValue(x => x.ViewModel.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.LockedEquivalentResource),
                       x => { this.ViewModel.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.LockedEquivalentResource = x; });

            });
        }
    }
}
