/*
 * Binds a zone's free-text and numeric inputs to its view model once the control is activated. On
 * activation it makes the view model the DataContext and points each drop-down at a shared list in
 * the text input library. Where the model's current value is missing from that list, it adds it.
 * Each field is then bound to the model, and a subscription to the zone's products picks the main
 * hydrocarbon entry. All bindings are tied to the activation's disposables, so they end when the
 * control deactivates.
 */
using System;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    /// <summary>
    /// Interaction logic for ZoneTextInputs.xaml
    /// </summary>
    public partial class ZoneTextInputs : ZoneTextInputsBase
    {
        public ZoneTextInputs()
        {
            InitializeComponent();

            // Everything below reads ViewModel directly, so a view model must be set before the
            // control is activated.
            this.WhenActivated(disposables =>
            {

                // Binding DataContext to ViewModel lets the XAML's own bindings resolve against
                // the view model and follow it if it is replaced.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // The lists are the library's own item collections, assigned by reference, so an
                // entry added below shows up in every view bound to the same library.
                PreDrillPostDrillList.ItemsSource = ViewModel.TextInputLibrary.Zone_PrePostDrill.Items;
                MainHydrocarbonList.ItemsSource   = ViewModel.TextInputLibrary.MainHydrocarbon.Items;
                SeismicAmplitudeList.ItemsSource  = ViewModel.TextInputLibrary.Zone_SeismicAmplitude.Items;


                PredictedUncertaintyTypeList.ItemsSource =
                    ViewModel.TextInputLibrary.Zone_PredictedUncertaintyType.Items;

                // A value is added only when no equal StringItem is already present, so a value
                // saved on the model stays among the offered choices even if the library lacks it;
                // the change is made to the shared library itself.
                if (!ViewModel.TextInputLibrary.Zone_PrePostDrill.Items
                             .Contains(new StringItem(ViewModel.Model.PreDrillPostDrill)))
                    ViewModel.TextInputLibrary.Zone_PrePostDrill.Items
                             .Add(new StringItem(ViewModel.Model.PreDrillPostDrill));

                if (!ViewModel.TextInputLibrary.MainHydrocarbon.Items
                             .Contains(new StringItem(ViewModel.Model.MainHydrocarbon)))
                    ViewModel.TextInputLibrary.MainHydrocarbon.Items.Add(new StringItem(ViewModel.Model.MainHydrocarbon));

                if (!ViewModel.TextInputLibrary.Zone_SeismicAmplitude.Items
                             .Contains(new StringItem(ViewModel.Model.SeismicAmplitude)))
                    ViewModel.TextInputLibrary.Zone_SeismicAmplitude.Items
                             .Add(new StringItem(ViewModel.Model.SeismicAmplitude));

                if (!ViewModel.TextInputLibrary.Zone_PredictedUncertaintyType.Items
                             .Contains(new StringItem(ViewModel.Model.PredictedUncertaintyType)))
                    ViewModel.TextInputLibrary.Zone_PredictedUncertaintyType.Items
                             .Add(new StringItem(ViewModel.Model.PredictedUncertaintyType));

                this.Bind(ViewModel, vm => vm.Model.ZoneName, v => v.ZoneName.Text)
                    .DisposeWith(disposables);

                this.BindTextInput(ViewModel, vm => vm.Model.ZoneNumber, v => v.ZoneNumber.Text, null, "N0",
                                   NumericConverter.Instance)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Model.PreDrillPostDrill, v => v.PreDrillPostDrillList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Model.SeismicAmplitude, v => v.SeismicAmplitudeList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Model.MainHydrocarbon, v => v.MainHydrocarbonList.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Model.PredictedUncertaintyType, v => v.PredictedUncertaintyTypeList.Text)
                    .DisposeWith(disposables);

                this.BindTextInput(ViewModel, vm => vm.Model.ZoneDepthMD, v => v.ZoneDepthMD.Text, null, "N0",
                                   NumericConverter.Instance)
                    .DisposeWith(disposables);

                this.BindTextInput(ViewModel, vm => vm.Model.ZoneDepthTVD, v => v.ZoneDepthTVD.Text, null, "N0",
                                   NumericConverter.Instance)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Model.EngineeringEstimator, v => v.EngineeringEstimator.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Model.AnalysisRunDate, v => v.AnalysisRunDate.SelectedDate)
                    .DisposeWith(disposables);

                // When the products change, the three checks run in turn, so if more than one
                // holds the last one's index wins, and if none holds the current selection is
                // kept. The indices are positions in MainHydrocarbon.Items.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products).Subscribe(_ =>
                {

                    if (Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
                    {
                        MainHydrocarbonList.SelectedIndex = 0;
                    }

                    if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
                    {
                        MainHydrocarbonList.SelectedIndex = 1;
                    }

                    if (Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
                    {
                        MainHydrocarbonList.SelectedIndex = 2;
                    }
                }).DisposeWith(disposables);
            });
        }

        
    }
}
