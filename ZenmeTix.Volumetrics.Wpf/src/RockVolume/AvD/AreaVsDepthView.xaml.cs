/*
 * Code-behind that connects an area-versus-depth rock volume view model to its controls each time
 * the view is activated. First it picks the initial main method and water-contact sub-option from
 * the zone's stored AvD volume settings. Then it binds them two-way to the on-screen lists, with
 * the Method property turning the stored MainMethod into a list selection. After the first
 * emission, any change to the zone's product identification recalculates the volume. The first
 * time building a mini sim becomes possible, the build command runs once, and every non-null
 * resulting view model is shown in the mini sim view.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Controls;


namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// XAML cannot name a generic base class, so this non-generic subclass fixes the view model
    /// type for the partial class below.
    /// </summary>
    public class AreaVsDepthViewBase : ReactiveUserControl<AreaVsDepthViewModel> { }

    /// <summary>
    /// Interaction logic for AreaVsDepthView.xaml
    /// </summary>
    public partial class AreaVsDepthView : AreaVsDepthViewBase
    {
        public AreaVsDepthView()
        {
            this.InitializeComponent();

            // Bind the view to it's data context.
            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext so that plain XAML bindings see the same
                // object as the ReactiveUI bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Select the main method
                if (this.ViewModel.MainMethods != null)
                {
                    // Uses the entry whose MainOption equals the stored MainMethod, and falls back
                    // to the first entry when none matches.
                    this.ViewModel.SelectedMethod =
                        this.ViewModel.MainMethods.FirstOrDefault(x => x.MainOption == this.ViewModel.Zone.Volume.AvDRockVolume.MainMethod) ??
                        this.ViewModel.MainMethods[0];
                }

                // Select the water contact option
                if (this.ViewModel.WaterContactMethods != null)
                {
                    // Searches only the sub-options of the method chosen above; if no
                    // ContactOption equals the stored WaterContactSample, the result is null.
                    this.ViewModel.SelectedSubMethod = this.ViewModel.SelectedMethod.SubOptions
                                                           .FirstOrDefault(x => x.ContactOption == this.ViewModel.Zone.Volume.AvDRockVolume.Options.WaterContactSample);
                }

                //Setting up Area Vs Depth Options

                this.OneWayBind(this.ViewModel, vm => vm.SelectedMethod.DisplayName, v => v.SubMethodLabel.Text)
                    .DisposeWith(disposables);
                // This is two-way, so a pick in the list updates SelectedSubMethod, and setting it
                // in code moves the list selection.
                this.Bind(this.ViewModel, vm => vm.SelectedSubMethod, v => v.WaterContactOptionsList.SelectedItem)
                    .DisposeWith(disposables);

                // The stored value flows into the Method setter below, which changes
                // SelectedMethod, so a change to the model's MainMethod also switches the shown
                // method.
                this.Bind(this.ViewModel, vm => vm.Zone.Volume.AvDRockVolume.MainMethod, v => v.Method)
                    .DisposeWith(disposables);
                // Changing SelectedMethod swaps both the grid inputs view and the sub-option list
                // below.
                this.OneWayBind(this.ViewModel, vm => vm.SelectedMethod.ViewModel, v => v.GridInputsViewHost.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.SelectedMethod.SubOptions, v => v.WaterContactOptionsList.ItemsSource)
                    .DisposeWith(disposables);

                // Clearing the host before assigning ensures its ViewModel property actually
                // changes, even when the new sub-option carries the same view model object.
                this.WhenAnyValue(x => x.ViewModel.SelectedSubMethod).WhereNotNull()
                    .Subscribe(a => { ProbablisticInputsViewHost.ViewModel = null; ProbablisticInputsViewHost.ViewModel = a.ViewModel; })
                    .DisposeWith(disposables);


                // Setting up Area Vs Depth Options

                // DisplayOptions
                this.OneWayBind(this.ViewModel, vm => vm.Options, v => v.OptionsList.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(this.ViewModel, vm => vm.SelectedOption, v => v.OptionsList.SelectedItem)
                    .DisposeWith(disposables);

                //Recalculate upon changing rounding options in Product Identification
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification).Skip(1)
                    .Subscribe(_ => this.ViewModel.Zone.Volume.AvDRockVolume.Calculate())
                    .DisposeWith(disposables);

                // Command to build new MiniSims to view for the user.
                this.WhenAnyObservable(x => x.ViewModel.CanBuildAvDRockVolumeMiniSimViewModel).Where(canBuild => canBuild).FirstAsync().ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.BuildAvDRockVolumeMiniSim);

                // Display a new Mini Sim.
                this.WhenAnyValue(x => x.ViewModel.AvDRockVolumeMiniSimViewModel).WhereNotNull()
                    .BindTo(this, x => x.AvDRockVolumeMiniSimView.ViewModel);
            });
        }

        // Used by specialized import interface to copy 
        // estimating methods from external product list
        public void CopyEstimatingMethods()
        {
            // The volume receives the result of Products.Copy applied to the zone's
            // ProductIdentification products, replacing its previous Products value.
            ViewModel.Zone.Volume.AvDRockVolume.Products = Products.Copy(ViewModel.Zone.ProductIdentification.Products);
        }

        private VolumeEvaluationMethod _Method;
        /// <summary>
        /// AvDTopDepth, AvDTopAndBaseDepth and AvDGRV map to MainMethods positions 0, 1 and
        /// 2, so that list's order must match; any other value changes only the backing field.
        /// </summary>
        public VolumeEvaluationMethod Method
        {
            get { return _Method; }
            set
            {
                if (value == VolumeEvaluationMethod.AvDTopDepth)
                {
                    this.ViewModel.SelectedMethod = this.ViewModel.MainMethods[0];
                }
                if (value == VolumeEvaluationMethod.AvDTopAndBaseDepth)
                {
                    this.ViewModel.SelectedMethod = this.ViewModel.MainMethods[1];
                }
                if (value == VolumeEvaluationMethod.AvDGRV)
                {
                    this.ViewModel.SelectedMethod = this.ViewModel.MainMethods[2];
                }
                // The getter returns only what was last assigned here, not the view model's
                // current MainMethod.
                _Method = value;
            }
        }
    }
}
