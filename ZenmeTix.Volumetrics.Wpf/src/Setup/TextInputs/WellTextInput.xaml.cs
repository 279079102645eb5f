/*
 * Connects a well's setup card to its view model so the descriptive, schedule and economic fields
 * of the well's text inputs can be viewed and edited. All wiring happens inside the activation
 * callback, and each disposable binding is released when the view deactivates. Card header
 * bindings are one-way, while most field bindings are two-way. Numeric fields go through formatted
 * text bindings with converters, and the interest fields also have range validators. The view also
 * keeps the rig release date in step with the spud date and the expected drilling days.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public partial class WellTextInput : WellTextInputBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WellTextInput"/> class.
        /// </summary>
        public WellTextInput()
        {
            this.InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Mirrors the ViewModel into DataContext so plain XAML bindings in the markup
                // resolve against the same object as these code bindings.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                // Inactive wells are dimmed to 0.42 opacity rather than hidden, so the card stays
                // visible but reads as disabled.
                this.OneWayBind(this.ViewModel, vm => vm.Model.IsActive, v => v.WellTextInputsCard.Opacity, a => a ? 1.00 : 0.42).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Prospect.Data, v => v.WellTextInputsCard.NotesHaver).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Model.Guid, v => v.WellTextInputsCard.Namespace).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Model.Name, v => v.WellTextInputsCard.SubTitle).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Model.ColorHex, v => v.WellTextInputsCard.HeaderBackgroundBrush, ColorToBrushConverter.Instance).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Model.Name, v => v.WellName.Text).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.ZoneNamesAndColors, v => v.IncludedZones.ItemsSource).DisposeWith(disposables);
                // These unit labels are set once per activation, not bound, so a change to the
                // prospect's units only shows after the view is activated again.
                this.TotalDepthMDUnit.Text = "(" + this.ViewModel.Prospect.Config.ProspectUnits.DepthAndThicknessUnitsString + ")";
                this.TotalDepthTVDUnit.Text = "(" + this.ViewModel.Prospect.Config.ProspectUnits.DepthAndThicknessUnitsString + ")";
                this.WaterDepthUnit.Text = "(" + this.ViewModel.Prospect.Config.ProspectUnits.DepthAndThicknessUnitsString + ")";

                // The three pick lists share item collections from the view model's text input
                // library, so anything added below is also seen wherever else those lists are
                // used.
                this.WellReadyToDrillList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_ReadyToDrill.Items;
                this.WellClassificationList.ItemsSource = this.ViewModel.TextInputLibrary.WL_WellClass.Items;
                this.DiscretionaryCapitalList.ItemsSource = this.ViewModel.TextInputLibrary.WL_DiscretionaryCapital.Items;
                // When the model's saved value is not reported as present in its list, it is added
                // before the Text bindings below run, so the editable list can show and offer a
                // value that came from the data rather than the library.
                if (this.ViewModel.TextInputLibrary.Prospect_ReadyToDrill.Items.Contains(new StringItem(this.ViewModel.Model.TextInputs.ReadyToDrill)) == false)
                {
                    this.ViewModel.TextInputLibrary.Prospect_ReadyToDrill.Items.Add(new StringItem(this.ViewModel.Model.TextInputs.ReadyToDrill));
                }
                if (this.ViewModel.TextInputLibrary.WL_WellClass.Items.Contains(new StringItem(this.ViewModel.Model.TextInputs.APIWellClassification)) == false)
                {
                    this.ViewModel.TextInputLibrary.WL_WellClass.Items.Add(new StringItem(this.ViewModel.Model.TextInputs.APIWellClassification));
                }
                if (this.ViewModel.TextInputLibrary.WL_DiscretionaryCapital.Items.Contains(new StringItem(this.ViewModel.Model.TextInputs.DiscretionaryCapital)) == false)
                {
                    this.ViewModel.TextInputLibrary.WL_DiscretionaryCapital.Items.Add(new StringItem(this.ViewModel.Model.TextInputs.DiscretionaryCapital));
                }
                this.Bind(this.ViewModel, vm => vm.Model.Name, v => v.WellName.Text).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.APIWellClassification, v => v.WellClassificationList.Text).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.DiscretionaryCapital, v => v.DiscretionaryCapitalList.Text).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.ReadyToDrill, v => v.WellReadyToDrillList.Text).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.Operator, v => v.Operator.Text).DisposeWith(disposables);
                // "N0" is a standard .NET numeric format with zero decimals and group separators,
                // so a stored depth of 12345.6 displays as 12,346 under a culture that groups with
                // commas.
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.WaterDepth, v => v.WaterDepth.Text, null, "N0", NumericConverter.Instance).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.TotalDepthMD, v => v.TotalDepthMD.Text, null, "N0", NumericConverter.Instance).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.TotalDepthTVD, v => v.TotalDepthTVD.Text, null, "N0", NumericConverter.Instance).DisposeWith(disposables);
                // "0.######" keeps up to six decimals and drops trailing zeros, so 29.760400
                // displays as 29.7604 and 30 displays as 30.
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.Latitude, v => v.Latitude.Text, null, "0.######", NumericConverter.Instance).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.Longitude, v => v.Longitude.Text, null, "0.######", NumericConverter.Instance).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.BudgetYear, v => v.BudgetYear.Text).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.SpudDate, v => v.SpudDate.SelectedDate).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.ExpectedDaysToDrill, v => v.ExpectedDaysToDrill.Text, null, "N0", NumericConverter.Instance).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.CalculatedRigReleaseDate, v => v.RigreleaseDateDate.SelectedDate).DisposeWith(disposables);
                // "C3" shows a currency value with three decimals; no converter or validator is
                // passed for these cost fields.
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.DryHoleCost, v => v.DryHoleCost.Text, null, "C3").DisposeWith(disposables);
                // The stored value is a fraction that "P2" shows as a percentage, e.g. 0.25 shows
                // as 25.00%. The validator rejects values below 0 or above 1, so 1.2 (120%) fails
                // with the upper-bound message.
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.CostInterest, v => v.CostInterest.Text, null, "P2", PercentageConverter.Instance, PercentageConverter.Instance, x => x < 0 ? new ValidationResult(false, "Must be ≥ 0%") : x > 1 ? new ValidationResult(false, "Must be ≤ 100%") : new ValidationResult(true, null)).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.RevenueInterest, v => v.RevenueInterest.Text, null, "P2", PercentageConverter.Instance, PercentageConverter.Instance, x => x < 0 ? new ValidationResult(false, "Must be ≥ 0%") : x > 1 ? new ValidationResult(false, "Must be ≤ 100%") : new ValidationResult(true, null)).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.API_UWINumber, v => v.API_UWINumber.Text).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.AFENumber, v => v.AFENumber.Text).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.AFEAmount, v => v.AFEAmount.Text, null, "C3").DisposeWith(disposables);
                // NPV and EMV use the same converter in both directions so the currency text typed
                // in the box is turned back into the stored number.
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.NPV, v => v.NPV.Text, null, "C", CurrencyConverter.Instance, CurrencyConverter.Instance).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.EMV, v => v.EMV.Text, null, "C", CurrencyConverter.Instance, CurrencyConverter.Instance).DisposeWith(disposables);
                // The IRR fields share the percentage formatting and converters but have no range
                // validator, so negative rates or rates over 100% are accepted.
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.IRR, v => v.IRR.Text, null, "P2", PercentageConverter.Instance, PercentageConverter.Instance).DisposeWith(disposables);
                this.BindTextInput(this.ViewModel, vm => vm.Model.TextInputs.IRR_Risked, v => v.IRR_Risked.Text, null, "P2", PercentageConverter.Instance, PercentageConverter.Instance).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.Commitments, v => v.Commitments.Text).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.Model.TextInputs.Promotes, v => v.Promotes.Text).DisposeWith(disposables);

                // WhenAnyValue emits once with the current values and again whenever either
                // property changes, so the release date is computed on activation and after each
                // edit to the spud date or the expected days.
                this.WhenAnyValue(x => x.ViewModel.Model.TextInputs.SpudDate, y => y.ViewModel.Model.TextInputs.ExpectedDaysToDrill).Subscribe(_ =>
                {
                    // The day count is added to the spud date, so 45 expected days puts the
                    // release date 45 days after spud. The result reaches the release date picker
                    // through its binding above.
                    this.ViewModel.Model.TextInputs.CalculatedRigReleaseDate = this.ViewModel.Model.TextInputs.SpudDate.AddDays(this.ViewModel.Model.TextInputs.ExpectedDaysToDrill);
                });
            });
        }
    }
}
