/*
 * Builds the editing panel for one stratigraphic level: a summary card, a list of included zones,
 * two free-text boxes and nine combo boxes. On activation it points DataContext at the view model
 * and binds the card one way to the level model. It then fills each combo box from the text-input
 * library and binds every text field both ways to the level's TextInputs. All bindings go into the
 * activation's disposables, so they are removed on deactivation and rebuilt on the next
 * activation. The combo boxes are filled and patched before their Text bindings are created.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    /// <summary>
    /// Gives the XAML partial class a non-generic base type, since ReactiveUserControl&lt;T&gt; is
    /// generic.
    /// </summary>
    public class StratigraphicTextInputsBase : ReactiveUserControl<StratigraphicTextInputsViewModel>
    { }

    /// <summary>
    /// Interaction logic for StratigraphicTextInputs.xaml
    /// </summary>
    public partial class StratigraphicTextInputs : StratigraphicTextInputsBase
    {
        public StratigraphicTextInputs()
        {
            InitializeComponent();

            // The body reads ViewModel directly, for example ViewModel.TextInputLibrary, so a view
            // model must be set before the view activates.
            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext, so the XAML's own bindings use the same
                // object as the ReactiveUI bindings, including later replacements.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                #region Bind the card to the view model and vice versa

                // Dims the card for an inactive level: IsActive true gives opacity 1, and false
                // gives 0.42.
                this.OneWayBind(ViewModel,
                    vm => vm.Model.IsActive,
                    v => v.StratigraphicLevelTextInputsCard.Opacity,
                    (bool a) => a ? 1 : 0.42)
                    .DisposeWith(disposables);

                // The card gets the prospect's Data as NotesHaver. This follows the view model's
                // Prospect, which never takes a null prospect.
                this.OneWayBind(ViewModel,
                    vm => vm.Prospect.Data,
                    v => v.StratigraphicLevelTextInputsCard.NotesHaver)
                    .DisposeWith(disposables);

                // Gives the card the level's Guid as its Namespace, so the value stays the same
                // when the level is renamed.
                this.OneWayBind(ViewModel,
                    vm => vm.Model.Guid,
                    v => v.StratigraphicLevelTextInputsCard.Namespace)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.Model.Name,
                    v => v.StratigraphicLevelTextInputsCard.SubTitle)
                    .DisposeWith(disposables);

                // ColorToBrushConverter turns the level's ColorHex into the brush for the card
                // header.
                this.OneWayBind(ViewModel,
                    vm => vm.Model.ColorHex,
                    v => v.StratigraphicLevelTextInputsCard.HeaderBackgroundBrush,
                    ColorToBrushConverter.Instance)
                    .DisposeWith(disposables);

                // The level name is shown twice: as the card subtitle and in StratigraphicName.
                // Both are one-way from the model.
                this.OneWayBind(ViewModel,
                    vm => vm.Model.Name,
                    v => v.StratigraphicName.Text)
                    .DisposeWith(disposables);

                #endregion Bind the card to the view model and vice versa

                // The view model clears and refills this same ReactiveList, so this one
                // ItemsSource picks up each rebuild through collection notifications.
                this.OneWayBind(ViewModel,
                    vm => vm.ZoneNamesAndColors,
                    v => v.IncludedZones.ItemsSource)
                    .DisposeWith(disposables);

                // The item lists are assigned once, not bound, so these are the same Items
                // collections that the checks below extend.
                PlayTypeList.ItemsSource = ViewModel.TextInputLibrary.PlayType.Items;
                ReservoirPeriodList.ItemsSource = ViewModel.TextInputLibrary.SL_ReservoirPeriod.Items;
                ReservoirEpochList.ItemsSource = ViewModel.TextInputLibrary.SL_ReservoirEpoch.Items;
                ReservoirAgeList.ItemsSource = ViewModel.TextInputLibrary.SL_ReservoirAge.Items;
                ReservoirLithologyList.ItemsSource = ViewModel.TextInputLibrary.SL_ReservoirLithology.Items;
                ReservoirDepositionalList.ItemsSource = ViewModel.TextInputLibrary.SL_ReservoirDepositional.Items;
                FracturedReservoirList.ItemsSource = ViewModel.TextInputLibrary.SL_FracturedReservoir.Items;
                SealTypeList.ItemsSource = ViewModel.TextInputLibrary.SL_SealType.Items;
                SourceRockTypeList.ItemsSource = ViewModel.TextInputLibrary.SL_SourceRockType.Items;

                // Fill the combo boxes if the prospect is opened from a saved file
                // with non-default values.  Only add the item if it does not exist
                // in the combo box.
                if (!ViewModel.TextInputLibrary.PlayType.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.PlayType)))
                {
                    // Contains gets a new StringItem, so whether the saved value counts as present
                    // depends on how StringItem defines equality. The entry is added to the
                    // library's Items, the list the combo box shows, so it stays there after this
                    // view deactivates.
                    ViewModel.TextInputLibrary.PlayType.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.PlayType));
                }

                // The same check-and-add runs for ReservoirPeriod and each field below, each
                // against its own library list.
                if (!ViewModel.TextInputLibrary.SL_ReservoirPeriod.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.ReservoirPeriod)))
                {
                    ViewModel.TextInputLibrary.SL_ReservoirPeriod.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.ReservoirPeriod));
                }

                if (!ViewModel.TextInputLibrary.SL_ReservoirEpoch.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.ReservoirEpoch)))
                {
                    ViewModel.TextInputLibrary.SL_ReservoirEpoch.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.ReservoirEpoch));
                }

                if (!ViewModel.TextInputLibrary.SL_ReservoirAge.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.ReservoirAge)))
                {
                    ViewModel.TextInputLibrary.SL_ReservoirAge.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.ReservoirAge));
                }

                if (!ViewModel.TextInputLibrary.SL_ReservoirLithology.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.ReservoirLithology)))
                {
                    ViewModel.TextInputLibrary.SL_ReservoirLithology.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.ReservoirLithology));
                }

                if (!ViewModel.TextInputLibrary.SL_ReservoirDepositional.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.ReservoirDepositional)))
                {
                    ViewModel.TextInputLibrary.SL_ReservoirDepositional.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.ReservoirDepositional));
                }

                if (!ViewModel.TextInputLibrary.SL_FracturedReservoir.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.FracturedReservoir)))
                {
                    ViewModel.TextInputLibrary.SL_FracturedReservoir.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.FracturedReservoir));
                }

                if (!ViewModel.TextInputLibrary.SL_SealType.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.SealType)))
                {
                    ViewModel.TextInputLibrary.SL_SealType.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.SealType));
                }

                if (!ViewModel.TextInputLibrary.SL_SourceRockType.Items.Contains(
                    new StringItem(ViewModel.Model.TextInputs.SourceRockType)))
                {
                    ViewModel.TextInputLibrary.SL_SourceRockType.Items.Add(
                        new StringItem(ViewModel.Model.TextInputs.SourceRockType));
                }

                // Bind is two-way. Typing updates Model.TextInputs, and a new Model on the view
                // model refreshes the box.
                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.PlayName,
                    v => v.PlayName.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.FormationName,
                    v => v.FormationName.Text)
                    .DisposeWith(disposables);

                // Combo boxes are bound by Text, so the stored value is the combo box text, not a
                // selected item object. That is why saved values are added to the lists before
                // these bindings.
                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.PlayType,
                    v => v.PlayTypeList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.ReservoirAge,
                    v => v.ReservoirAgeList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.ReservoirPeriod,
                    v => v.ReservoirPeriodList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.ReservoirEpoch,
                    v => v.ReservoirEpochList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.ReservoirLithology,
                    v => v.ReservoirLithologyList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.ReservoirDepositional,
                    v => v.ReservoirDepositionalList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.FracturedReservoir,
                    v => v.FracturedReservoirList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.SealType,
                    v => v.SealTypeList.Text)
                    .DisposeWith(disposables);

                // SourceRockType is the last of the nine combo fields. A new combo field needs its
                // ItemsSource line, its check-and-add block and a Bind here.
                this.Bind(ViewModel,
                    vm => vm.Model.TextInputs.SourceRockType,
                    v => v.SourceRockTypeList.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
