/*
 * Ties a prospect's descriptive, location, interest and economics inputs to a view model through
 * ReactiveUI bindings, all created inside one activation block and disposed together when the view
 * deactivates. On activation it creates a view model, mirrors it into DataContext, and passes the
 * prospect data to the notes card. Each time Model is replaced, most dropdowns get the model's
 * current value added to their suggestion lists if it is absent, and then those lists become the
 * item sources. Numeric fields use BindTextInput with format hints and converters, and interest
 * and probability fields are checked to lie between 0 and 1. Two further subscriptions swap the
 * state/province and terrain lists according to the country and onshore/offshore values, and try
 * to keep what the box showed before the swap.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs {
    using ZenmeTix.Extensions;
    using ZenmeTix.Utility;
    using ZenmeTix.Volumetrics.Models;
    using ZenmeTix.Volumetrics.Models.Options;
    using ZenmeTix.Wpf.Controls;
    using ZenmeTix.Wpf.Converters;
    using ReactiveUI;
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    public partial class ProspectTextInputs : ProspectTextInputsBase {
        /// <summary>
        /// Builds the visual tree and registers all bindings and subscriptions to run on
        /// activation; nothing is bound until the view is activated.
        /// </summary>
        public ProspectTextInputs() {
            // Must run before WhenActivated's callback fires, because every subscription below
            // reads named controls that InitializeComponent creates.
            InitializeComponent();
            // The lambda runs on each activation, and everything added to disposables is torn down
            // on deactivation, so each binding exists only while the view is active and is rebuilt
            // on the next activation.
            this.WhenActivated(
                disposables => {
                    // A new view model is assigned on every activation, so anything held only by
                    // an earlier view model instance is not carried into the new one.
                    this.ViewModel = new ProspectTextInputsViewModel();
                    // WhenAnyValue emits the current ViewModel at once and again on each change,
                    // so DataContext always points at the same object the ReactiveUI bindings use,
                    // and XAML bindings resolve against it.
                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);
                    // One-way only: the notes card receives the prospect's Data object whenever
                    // Prospect or Data changes, and nothing flows back through this binding.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.Prospect.Data,
                            v => v.ProspectTextInputsCard.NotesHaver
                        )
                        .DisposeWith(disposables);
                    // WhereNotNull holds the unit labels back until a prospect exists, and
                    // ObserveOn moves the label writes onto the WPF dispatcher thread, where
                    // control properties must be set.
                    this.WhenAnyValue(x => x.ViewModel.Prospect)
                        .WhereNotNull()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(_ => {
                            // The null-conditional on ProspectUnits means a missing units object
                            // yields just the brackets "()"; with a unit string of "ft" the label
                            // reads "(ft)".
                            this.ElevationUnit.Text = "(" + this.ViewModel.Prospect?.Config.ProspectUnits?.DepthAndThicknessUnitsString + ")";
                            // Water depth shows the same depth-and-thickness unit string as
                            // elevation, so both labels change together when the prospect changes.
                            this.WaterDepthUnit.Text = "(" + this.ViewModel.Prospect?.Config.ProspectUnits?.DepthAndThicknessUnitsString + ")";
                        })
                        .Subscribe()
                        .DisposeWith(disposables);
                    // WhenAnyValue emits the current Model on subscription; Skip(1) drops that
                    // first emission, so if Model is already set at this point the lists are only
                    // filled when Model is next replaced. WhereNotNull skips null models.
                    this.WhenAnyValue(x => x.ViewModel.Model)
                        .Skip(1)
                        .WhereNotNull()
                        .Subscribe(_ => {
                            // Contains is called with a newly built StringItem, so whether an
                            // existing entry counts as a match depends on StringItem's equality.
                            // When the model's saved business unit is not in the library list, it
                            // is appended so the saved value can be shown and chosen.
                            if (!this.ViewModel.TextInputLibrary.Prospect_BusinessUnit.Items.Contains(new StringItem(this.ViewModel.Model.BusinessUnit))) this.ViewModel.TextInputLibrary.Prospect_BusinessUnit.Items.Add(new StringItem(this.ViewModel.Model.BusinessUnit));
                            if (!this.ViewModel.TextInputLibrary.Prospect_Country.Items.Contains(new StringItem(this.ViewModel.Model.Country))) this.ViewModel.TextInputLibrary.Prospect_Country.Items.Add(new StringItem(this.ViewModel.Model.Country));
                            if (!this.ViewModel.TextInputLibrary.Prospect_BasinName.Items.Contains(new StringItem(this.ViewModel.Model.BasinName))) this.ViewModel.TextInputLibrary.Prospect_BasinName.Items.Add(new StringItem(this.ViewModel.Model.BasinName));
                            if (!this.ViewModel.TextInputLibrary.Prospect_BasinType.Items.Contains(new StringItem(this.ViewModel.Model.BasinType))) this.ViewModel.TextInputLibrary.Prospect_BasinType.Items.Add(new StringItem(this.ViewModel.Model.BasinType));
                            if (!this.ViewModel.TextInputLibrary.Prospect_SeismicType.Items.Contains(new StringItem(this.ViewModel.Model.SeismicCoverType))) this.ViewModel.TextInputLibrary.Prospect_SeismicType.Items.Add(new StringItem(this.ViewModel.Model.SeismicCoverType));
                            // The Stage library list receives the model's LeadOrProspect value, so
                            // the list name and the model property differ here.
                            if (!this.ViewModel.TextInputLibrary.Prospect_Stage.Items.Contains(new StringItem(this.ViewModel.Model.LeadOrProspect))) this.ViewModel.TextInputLibrary.Prospect_Stage.Items.Add(new StringItem(this.ViewModel.Model.LeadOrProspect));
                            if (!this.ViewModel.TextInputLibrary.Prospect_ReadyToDrill.Items.Contains(new StringItem(this.ViewModel.Model.ReadyToDrill))) this.ViewModel.TextInputLibrary.Prospect_ReadyToDrill.Items.Add(new StringItem(this.ViewModel.Model.ReadyToDrill));
                            if (!this.ViewModel.TextInputLibrary.Prospect_ProspectType.Items.Contains(new StringItem(this.ViewModel.Model.ProspectType))) this.ViewModel.TextInputLibrary.Prospect_ProspectType.Items.Add(new StringItem(this.ViewModel.Model.ProspectType));
                            if (!this.ViewModel.TextInputLibrary.Prospect_DiscoveryOrDryHole.Items.Contains(new StringItem(this.ViewModel.Model.DiscoveryOrDryHole))) this.ViewModel.TextInputLibrary.Prospect_DiscoveryOrDryHole.Items.Add(new StringItem(this.ViewModel.Model.DiscoveryOrDryHole));
                            if (!this.ViewModel.TextInputLibrary.Prospect_SuccessFailureStatus.Items.Contains(new StringItem(this.ViewModel.Model.SuccessFailureStatus))) this.ViewModel.TextInputLibrary.Prospect_SuccessFailureStatus.Items.Add(new StringItem(this.ViewModel.Model.SuccessFailureStatus));
                            // The model's OnShoreOffShore value is appended even when it is
                            // neither "Onshore" nor "Offshore"; the terrain subscription below
                            // treats such values as having no terrain list.
                            if (!this.ViewModel.TextInputLibrary.Prospect_OnshoreOffShore.Items.Contains(new StringItem(this.ViewModel.Model.OnShoreOffShore))) this.ViewModel.TextInputLibrary.Prospect_OnshoreOffShore.Items.Add(new StringItem(this.ViewModel.Model.OnShoreOffShore));
                            // LeaseType is the last field that gets this append step. TaxRegime,
                            // State and Terrain are not appended here.
                            if (!this.ViewModel.TextInputLibrary.Prospect_LeaseType.Items.Contains(new StringItem(this.ViewModel.Model.LeaseType))) this.ViewModel.TextInputLibrary.Prospect_LeaseType.Items.Add(new StringItem(this.ViewModel.Model.LeaseType));

                            // Item sources are assigned only after the appends above, so each list
                            // already contains the model's value when the combo box receives it.
                            // The assignment repeats on every model change.
                            this.BusinessUnitList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_BusinessUnit.Items;
                            this.CountryList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_Country.Items;
                            this.BasinNameList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_BasinName.Items;
                            this.BasinTypeList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_BasinType.Items;
                            // The seismic combo box reads the library's Prospect_SeismicType list
                            // but binds to the model's SeismicCoverType.
                            this.SeismicCoverageTypeList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_SeismicType.Items;
                            this.LeadOrProspectList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_Stage.Items;
                            this.ReadyToDrillList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_ReadyToDrill.Items;
                            this.ProspectTypeList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_ProspectType.Items;
                            this.DiscoveryOrDryHoleList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_DiscoveryOrDryHole.Items;
                            this.SuccessFailureList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_SuccessFailureStatus.Items;
                            this.OnshoreOffshoreList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_OnshoreOffShore.Items;
                            this.LeaseTypeList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_LeaseType.Items;
                            // Tax regime gets its list without the append step, so a saved tax
                            // regime that is not in the library is not added to its suggestions.
                            this.TaxRegimeList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_TaxRegime.Items;
                        })
                        .DisposeWith(disposables);
                    // The prospect name is the only two-way field bound to Prospect.Data.Metadata
                    // rather than to Model, so renaming edits the prospect's metadata directly.
                    this.Bind(ViewModel, vm => vm.Prospect.Data.Metadata.Name, v => v.ProspectName.Text)
                        .DisposeWith(disposables);
                    // The combo box binds Text rather than SelectedItem, so the model stores the
                    // string shown in the box, whether or not it matches a list entry.
                    this.Bind(ViewModel, vm => vm.Model.BusinessUnit, v => v.BusinessUnitList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.Country, v => v.CountryList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.BasinName, v => v.BasinNameList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.BasinType, v => v.BasinTypeList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.SeismicCoverType, v => v.SeismicCoverageTypeList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.LeadOrProspect, v => v.LeadOrProspectList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.ReadyToDrill, v => v.ReadyToDrillList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.ProspectType, v => v.ProspectTypeList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.DiscoveryOrDryHole, v => v.DiscoveryOrDryHoleList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.SuccessFailureStatus, v => v.SuccessFailureList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.OnShoreOffShore, v => v.OnshoreOffshoreList.Text)
                        .DisposeWith(disposables);
                    // Terrain is bound by text like the other combo boxes; its item list is set by
                    // the OnShoreOffShore subscription at the end of the block.
                    this.Bind(ViewModel, vm => vm.Model.Terrain, v => v.TerrainList.Text)
                        .DisposeWith(disposables);
                    // The NumericConverter override applies only from view model to view; text
                    // typed by the user goes through BindTextInput's default parsing. "N0" is the
                    // .NET grouped whole-number format, so 1234.5 would show as "1,235" under
                    // en-US.
                    this.BindTextInput(ViewModel, vm => vm.Model.Elevation, v => v.Elevation.Text, conversionHint: "N0", vmToViewConverterOverride: NumericConverter.Instance)
                        .DisposeWith(disposables);
                    // Formatted the same way as elevation, and shown with the same unit label set
                    // from the prospect's config.
                    this.BindTextInput(ViewModel, vm => vm.Model.WaterDepth, v => v.WaterDepth.Text, conversionHint: "N0", vmToViewConverterOverride: NumericConverter.Instance)
                        .DisposeWith(disposables);
                    // Bound by text; whether the box offers US states, Canadian provinces or no
                    // list is decided by the Country subscription below.
                    this.Bind(ViewModel, vm => vm.Model.State, v => v.StateProvinceList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.County, v => v.CountyParish.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.Township, v => v.Township.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.FieldName, v => v.FieldName.Text)
                        .DisposeWith(disposables);
                    // "0.######" shows up to six decimal places and drops trailing zeros, so
                    // 29.1234567 shows as "29.123457" and 29.5 as "29.5".
                    this.BindTextInput(ViewModel, vm => vm.Model.Latitude, v => v.Latitude.Text, conversionHint: "0.######", vmToViewConverterOverride: NumericConverter.Instance)
                        .DisposeWith(disposables);
                    this.BindTextInput(ViewModel, vm => vm.Model.Longitude, v => v.Longitude.Text, conversionHint: "0.######", vmToViewConverterOverride: NumericConverter.Instance)
                        .DisposeWith(disposables);
                    // BlockName goes through BindTextInput without a format hint or converter
                    // overrides, so it uses that helper's default handling.
                    this.BindTextInput(ViewModel, vm => vm.Model.BlockName, v => v.BlockName.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.TaxRegime, v => v.TaxRegimeList.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.Operator, v => v.Operator.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.Concession, v => v.Concession.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.LeaseType, v => v.LeaseTypeList.Text)
                        .DisposeWith(disposables);
                    // Date pickers bind SelectedDate, which is a nullable DateTime, so a cleared
                    // picker produces no date.
                    this.Bind(ViewModel, vm => vm.Model.LeaseStartDate, v => v.LeaseStartDate.SelectedDate)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.LeaseExpirationDate, v => v.LeaseExpirationDate.SelectedDate)
                        .DisposeWith(disposables);
                    // The model holds the interest as a fraction, so 0.125 appears as about "12.50
                    // %" under the "P2" format (the exact text depends on culture). The validator
                    // tests that fraction: below 0.0 is rejected as under 0%, and above 1.0 as
                    // over 100%.
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.CompanyWorkingInterest,
                        v => v.CompanyWorkingInterest.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                    .DisposeWith(disposables);
                    // Uses the same percentage converter and the same 0-to-1 limits as the company
                    // working interest.
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.NetRevenueBPO,
                        v => v.NetRevenueInterestBPO.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                        )
                    .DisposeWith(disposables);
                    // Same converter and limits again; this field and the one above are validated
                    // independently of each other.
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.NetRevenueAPO,
                        v => v.NetRevenueInterestAPO.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                        .DisposeWith(disposables);
                    // Partner names are plain two-way text bindings. Each is followed by that
                    // partner's working interest.
                    this.Bind(ViewModel, vm => vm.Model.Partner1, v => v.Partner1.Text)
                        .DisposeWith(disposables);
                    // Each partner share is checked only against 0 and 1; the check does not look
                    // at the company's or any other partner's interest.
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.Partner1WorkingInterest,
                        v => v.Partner1WorkingInterest.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                        .DisposeWith(disposables);
                    // The name-then-interest pair repeats unchanged for partners 2 through 5.
                    this.Bind(ViewModel, vm => vm.Model.Partner2, v => v.Partner2.Text)
                        .DisposeWith(disposables);
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.Partner2WorkingInterest,
                        v => v.Partner2WorkingInterest.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                        .DisposeWith(disposables);
                    // Third partner name, plain text.
                    this.Bind(ViewModel, vm => vm.Model.Partner3, v => v.Partner3.Text)
                        .DisposeWith(disposables);
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.Partner3WorkingInterest,
                        v => v.Partner3WorkingInterest.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                        .DisposeWith(disposables);
                    // Fourth partner name, plain text.
                    this.Bind(ViewModel, vm => vm.Model.Partner4, v => v.Partner4.Text)
                        .DisposeWith(disposables);
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.Partner4WorkingInterest,
                        v => v.Partner4WorkingInterest.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                        .DisposeWith(disposables);
                    // Fifth partner name, plain text.
                    this.Bind(ViewModel, vm => vm.Model.Partner5, v => v.Partner5.Text)
                        .DisposeWith(disposables);
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.Partner5WorkingInterest,
                        v => v.Partner5WorkingInterest.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                        .DisposeWith(disposables);
                    // Probability of occurrence is stored as a fraction and limited to 0–1 by the
                    // same validator as the interests; the view control's name is used as it
                    // stands.
                    this.BindTextInput(
                        ViewModel,
                        vm => vm.Model.ProbabilityOfOccurrence,
                        v => v.ProbilityOfOccurence.Text,
                        conversionHint:   "P2",
                        vmToViewConverterOverride:      PercentageConverter.Instance,
                        viewToVmConverterOverride:     PercentageConverter.Instance,
                        validator:       new Validator<double>(x =>
                                             x < 0.0
                                                ? new ValidationResult(false, "Must be ≥ 0%")
                                                : (x > 1.0
                                                    ? new ValidationResult(false, "Must be ≤ 100%")
                                                    : ValidationResult.Successful
                                                ))
                    )
                        .DisposeWith(disposables);
                    // NPV uses the "C" currency format with CurrencyConverter in both directions.
                    // No validator is passed, so negative amounts are not rejected here.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.Model.NPV,
                            v => v.NPV.Text,
                            conversionHint: "C",
                            vmToViewConverterOverride: CurrencyConverter.Instance,
                            viewToVmConverterOverride: CurrencyConverter.Instance
                        )
                        .DisposeWith(disposables);
                    // EMV is handled exactly like NPV, with no range check.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.Model.EMV,
                            v => v.EMV.Text,
                            conversionHint: "C",
                            vmToViewConverterOverride: CurrencyConverter.Instance,
                            viewToVmConverterOverride: CurrencyConverter.Instance
                        )
                        .DisposeWith(disposables);
                    // IRR uses the percentage converter but has no validator, unlike the interest
                    // fields, so negative values or values above 100% are accepted.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.Model.IRR,
                            v => v.IRR.Text,
                            conversionHint: "P2",
                            vmToViewConverterOverride: PercentageConverter.Instance,
                            viewToVmConverterOverride: PercentageConverter.Instance
                        )
                        .DisposeWith(disposables);
                    // Risked IRR follows the same unvalidated percentage pattern as IRR.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.Model.IRR_Risked,
                            v => v.IRR_Risked.Text,
                            conversionHint: "P2",
                            vmToViewConverterOverride: PercentageConverter.Instance,
                            viewToVmConverterOverride: PercentageConverter.Instance
                        )
                        .DisposeWith(disposables);
                    // Commitments and promotes are free-text fields with no conversion.
                    this.Bind(ViewModel, vm => vm.Model.Commitments, v => v.Commitments.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.Promotes, v => v.Promotes.Text)
                        .DisposeWith(disposables);
                    // The identifier fields that follow are plain two-way text bindings, each
                    // mapped to a control whose name differs from the model property.
                    this.Bind(ViewModel, vm => vm.Model.CompanyUniqueID, v => v.CompanyID.Text)
                        .DisposeWith(disposables);
                    // RoseID binds to the RoseRA_ID text box.
                    this.Bind(ViewModel, vm => vm.Model.RoseID, v => v.RoseRA_ID.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.CompanyProjectID, v => v.CompanyProjectID.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.PlanningID, v => v.PlanningID.Text)
                        .DisposeWith(disposables);
                    this.Bind(ViewModel, vm => vm.Model.BlockID, v => v.BlockID.Text)
                        .DisposeWith(disposables);
                    // There is no Skip here, so the handler also runs for the country already set
                    // when the view activates, and again on each change. ObserveOn keeps the
                    // control updates on the UI thread.
                    this.WhenAnyValue(x => x.ViewModel.Model.Country)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => {
                            // The current text is saved first, because replacing a combo box's
                            // ItemsSource can reset its selection and the text shown with it.
                            var preTmp = StateProvinceList.Text;
                            // The comparison is exact and case-sensitive, so "usa" or "United
                            // States" falls through to the branch with no list.
                            if (this.ViewModel.Model.Country == "USA") {
                                this.StateProvinceList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_State.Items;
                                // The saved text is matched against item Values. For example,
                                // "Texas" selects its entry if the list contains it; if nothing
                                // matches, FirstOrDefault returns null and nothing is selected.
                                this.StateProvinceList.SelectedItem = this.ViewModel.TextInputLibrary.Prospect_State.Items.FirstOrDefault(x => x.Value == preTmp);
                            }
                            else {
                                // Canada gets the province list and uses the same value matching
                                // as the USA case.
                                if (this.ViewModel.Model.Country == "Canada") {
                                    this.StateProvinceList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_Province.Items;
                                    this.StateProvinceList.SelectedItem = this.ViewModel.TextInputLibrary.Prospect_Province.Items.FirstOrDefault(x => x.Value == preTmp);
                                }
                                else {
                                    // Any other country has no list. The saved text is written
                                    // back so the state or province stays as typed free text.
                                    this.StateProvinceList.ItemsSource = null;
                                    this.StateProvinceList.Text = preTmp;
                                }
                            }
                        })
                        .DisposeWith(disposables);
                    // Mirrors the country handler, but selects the terrain list from the
                    // onshore/offshore value. It also runs for the value present at activation.
                    this.WhenAnyValue(x => x.ViewModel.Model.OnShoreOffShore)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => {
                            // The terrain text is saved before the item source is swapped, for the
                            // same reason as the state box.
                            var preTmp = this.TerrainList.Text;
                            // Only the exact strings "Onshore" and "Offshore" choose a list; any
                            // other value, including null, leaves the box with no list.
                            if (this.ViewModel.Model.OnShoreOffShore == "Onshore") {
                                this.TerrainList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_Terrain_Onshore.Items;
                                // Restores the previous terrain only if it appears among the
                                // onshore items' Values; otherwise the selection is null.
                                this.TerrainList.SelectedItem = this.ViewModel.TextInputLibrary.Prospect_Terrain_Onshore.Items.FirstOrDefault(x => x.Value == preTmp);
                            }
                            else {
                                if (this.ViewModel.Model.OnShoreOffShore == "Offshore") {
                                    this.TerrainList.ItemsSource = this.ViewModel.TextInputLibrary.Prospect_Terrain_Offshore.Items;
                                    // Same matching against the offshore list.
                                    this.TerrainList.SelectedItem = this.ViewModel.TextInputLibrary.Prospect_Terrain_Offshore.Items.FirstOrDefault(x => x.Value == preTmp);
                                }
                                else {
                                    // Unlike the state case, the saved text is not written back
                                    // after the list is cleared.
                                    this.TerrainList.ItemsSource = null;
                                }
                            }
                        })
                        .DisposeWith(disposables);
                }
            );
        }
    }
}
