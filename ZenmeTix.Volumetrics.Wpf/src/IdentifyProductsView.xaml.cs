/*
 * Keeps a zone's product list, its product checkboxes and the CO2 and shrinkage panels in step
 * with each other. On activation it subscribes to the view model's zone and to each product
 * checkbox. Each checkbox change edits the zone's product list directly, then reruns the shrinkage
 * rules and, for primary products, the oil-proportion and secondary-product rules. A radio group
 * writes the zone's CO2 storage method, and SetCO2Rules rewrites the product list and panel
 * visibility for that method. SetOilProp also reaches outside the zone, into the active prospect's
 * distributions and the zone's rock-volume samples.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ProspectUnitsTypes = ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for IdentifyProducts.xaml.
    /// </summary>
    public partial class IdentifyProductsView : IdentifyProductsViewBase
    {
        /// <summary>
        /// All wiring sits inside WhenActivated so that each subscription added to the disposables
        /// ends when the view is deactivated.
        /// </summary>
        public IdentifyProductsView() 
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext so plain XAML bindings see the same object as
                // the ReactiveUI bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                //Bind the zone identification fields
                this.WhenAnyValue(v => v.ViewModel.Zone)
                    .WhereNotNull()
                    .Subscribe(zone =>
                    {
                        // Order matters here: checkboxes first, then shrinkage, then oil
                        // proportion and secondaries, because the later steps read the product
                        // list. Setting OilOption or GasOption here fires their handlers below
                        // only when the value actually changes after their first emission.
                        SetPrimaryProducts((zone as Zone));
                        SetShrinkage();
                        SetOilPropAndScondaryProducts();

                        // CO2 rules are reapplied on zone load only for a real storage method.
                        // With None the loaded product list is kept as it is, although SetCO2Rules
                        // would otherwise have reset it to oil only.
                        if (ViewModel.Zone.Yield.CO2Yield.CO2_Method != CO2InjectionStorageMethod.None)
                        { 
                            SetCO2Rules();
                        }

                    })
                    .DisposeWith(disposables);

                // Skip(1) drops the value WhenAnyValue emits on subscription, so opening the view
                // does not add or remove products. Only later changes, by the user or by code
                // setting IsChecked, reach the handler.
                this.WhenAnyValue(v => v.OilOption.IsChecked)                          
                    .Skip(1)
                    .Subscribe(isChecked =>
                    {
                        // IsChecked is a nullable bool, so an indeterminate null matches neither
                        // branch and leaves the list untouched. The rules below still run.
                        if (isChecked == true)
                        {
                            // Primary products go in through AddSafely, while the secondary
                            // handlers further down use plain Add.
                            ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.PrimaryOil);
                        }

                        if (isChecked == false)
                        {
                            ViewModel.Zone.ProductIdentification.Products.Remove(Products.PrimaryOil);
                        }

                        // Shrinkage availability and the secondary checkboxes both depend on which
                        // primaries are present, so both are recomputed after every toggle.
                        SetShrinkage();
                        SetOilPropAndScondaryProducts();
                    })
                    .DisposeWith(disposables);

                // Same pattern as the oil handler, for PrimaryGas.
                this.WhenAnyValue(v => v.GasOption.IsChecked)                          
                    .Skip(1)
                    .Subscribe(isChecked =>
                    {
                        if (isChecked == true)
                        {
                            ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.PrimaryGas);
                        }

                        if (isChecked == false)
                        {
                            ViewModel.Zone.ProductIdentification.Products.Remove(Products.PrimaryGas);
                        }

                        SetShrinkage();
                        SetOilPropAndScondaryProducts();
                    })
                    .DisposeWith(disposables);

                //Bind the secondary products
                this.WhenAnyValue(x => x.ViewModel.ProductsModel)
                    .WhereNotNull()
                    .Subscribe(zone =>
                    {
                        // The secondary checkboxes are restored from ViewModel.ProductsModel, not
                        // from Zone. If a value differs from the checkbox's current state, the
                        // handlers below fire and edit the Zone's list.
                        SolutionGasOption.IsChecked = ViewModel.ProductsModel.Products.Contains(Products.SolutionGas);
                        CondensateFreeGasOption.IsChecked = ViewModel.ProductsModel.Products.Contains(Products.CondensateFromFreeGas);
                        CondensatesolutionGasOption.IsChecked=ViewModel.ProductsModel.Products.Contains(Products.CondensateFromSolutionGas);                              

                    })
                    .DisposeWith(disposables);
                
                // Solution gas gates the condensate-from-solution-gas checkbox. Checking it
                // enables that box, and unchecking clears and disables it.
                this.WhenAnyValue(v => v.SolutionGasOption.IsChecked)                          
                    .Skip(1)
                    .Subscribe(isChecked =>
                    {

                        if (isChecked == true)
                        {
                            // Plain Add here, unlike the AddSafely used for the primary products.
                            ViewModel.Zone.ProductIdentification.Products.Add(Products.SolutionGas);
                            CondensatesolutionGasOption.IsEnabled = true;
                        }

                        if (isChecked == false)
                        {
                            // Removing solution gas also drops its dependent condensate, so this
                            // path never leaves condensate from solution gas in the list without
                            // solution gas. Setting the checkbox to false below fires that
                            // checkbox's handler, which removes it again and reruns SetShrinkage.
                            ViewModel.Zone.ProductIdentification.Products.Remove(Products.SolutionGas);
                            ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromSolutionGas);
                            CondensatesolutionGasOption.IsChecked = false;
                            CondensatesolutionGasOption.IsEnabled = false;
                        }

                        // Secondary products do not affect oil proportion, so only the shrinkage
                        // rules are rerun.
                        SetShrinkage();
                    })
                    .DisposeWith(disposables);

                // Adds or removes condensate from free gas, which alone is enough to turn
                // condensate shrinkage on in SetShrinkage.
                this.WhenAnyValue(v => v.CondensateFreeGasOption.IsChecked)                         
                    .Skip(1)
                    .Subscribe(isChecked =>
                    {

                        if (isChecked == true)
                        {
                            ViewModel.Zone.ProductIdentification.Products.Add(Products.CondensateFromFreeGas);
                        }

                        if (isChecked == false)
                        {
                            ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromFreeGas);
                        }

                        SetShrinkage();
                    })
                    .DisposeWith(disposables);

                // Adds or removes condensate from solution gas. This box is enabled or disabled by
                // the solution gas handler and by SetSecondaryProducts.
                this.WhenAnyValue(v => v.CondensatesolutionGasOption.IsChecked)
                    .Skip(1)
                    .Subscribe(isChecked =>
                    {

                        if (isChecked == true)
                        {
                            ViewModel.Zone.ProductIdentification.Products.Add(Products.CondensateFromSolutionGas);
                        }

                        if (isChecked == false)
                        {
                            ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromSolutionGas);
                        }

                        SetShrinkage();
                    })
                    .DisposeWith(disposables);
                //Bind the shrinkage factor fields
                this.Bind(ViewModel, vm => vm.Zone.ProductIdentification.CondensateShrinkage, x => x.CondensateShrinkageOption.IsChecked)
                    .DisposeWith(disposables);
                // These are two-way bindings, so when SetShrinkage clears the surface-loss flags
                // on the model, the change flows back to these checkboxes.
                this.Bind(ViewModel, vm => vm.Zone.ProductIdentification.SurfaceLossFuelFlared, v => v.SurfaceLossFuelFlaredOption.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.Zone.ProductIdentification.SurfaceLossInerts, v => v.SurfacelossInertsOption.IsChecked)
                    .DisposeWith(disposables);

                //Bind the gas factor fields
                this.BindTextInput(ViewModel,
                                   vm => vm.Zone.GasConversionFactor,
                                   v => v.GasConversion.Text)
                    .DisposeWith(disposables);

                //If the project is locked at "Lock in identify Products" then this cannot be changed
                this.OneWayBind(ViewModel,
                    vm => vm.Zone.Prospect.Config.ProspectUnits.IsGasConversionFactorLocked,
                    v => v.GasConversionFactorPanel.IsEnabled, a =>
                    {
                        // Inverts the lock flag. When IsGasConversionFactorLocked is true, the
                        // panel is disabled, and when it is false, the panel is editable.
                        if (a == false)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    })
                    .DisposeWith(disposables);
                
                //CO2 sequestration methods
                var rhb = new RadioButtonHelper<CO2InjectionStorageMethod>();
                // Each radio button is paired with the storage method it stands for. The helper
                // uses these pairs to map between the selection and the method value.
                rhb.Register(this.CO2None, CO2InjectionStorageMethod.None);
                rhb.Register(this.SalineAquiferOpenSystemOption, CO2InjectionStorageMethod.SalineAquiferOpenSystem);
                rhb.Register(this.SalineAquiferClosedSystemOption, CO2InjectionStorageMethod.SalineAquiferClosedSystem);
                rhb.Register(this.DepletedGasReservoirResidualGasZoneOption, CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone);
                rhb.Register(this.DepletedOilReservoirResidualOilZoneOption, CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone);
                rhb.Register(this.CO2EnhancedOilRecoveryOption, CO2InjectionStorageMethod.CO2EnhancedOilRecovery);
                rhb.Register(this.BrineFilledTrapOption, CO2InjectionStorageMethod.BrineFilledTrap);
                rhb.Register(this.ShaleOption, CO2InjectionStorageMethod.Shale);

                // Hands the helper the zone's current method as an observable, plus a callback
                // that stores a method chosen in the UI back on the zone.
                rhb.Bind(this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.CO2_Method),
                x =>
                {
                    ViewModel.Zone.Yield.CO2Yield.CO2_Method = x;
                });

                // Skip(1) keeps the method's initial value from triggering SetCO2Rules here.
                // Initial application happens in the zone subscription above, and only for methods
                // other than None.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.CO2_Method)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        SetCO2Rules();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone)
                     .WhereNotNull()
                     .Subscribe((_) =>
                     {

                         //Update measured in text-blocks dynamically
                         if (ViewModel.Zone.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres ||
                              ViewModel.Zone.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres ||
                               ViewModel.Zone.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                         {
                             // Only the three cubic-metre gas units show "Cubic Metre". Every
                             // other gas unit falls through to "MCF".
                             this.GasIsMeasuredInLabel.Text = "Cubic Metre";
                         }
                         else
                         {
                             this.GasIsMeasuredInLabel.Text = "MCF";
                         }

                         if (ViewModel.Zone.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO ||
                              ViewModel.Zone.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                         {
                             // MBO and MMBO show "Barrel", and any other liquid unit shows "Cubic
                             // Metre".
                             this.OilIsMeasuredInLabel.Text = "Barrel";
                         }
                         else
                         {
                             this.OilIsMeasuredInLabel.Text = "Cubic Metre";
                         }
                     })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        // Both the prospect's CO2 switch and the view model's permission must be
                        // true to show the section. This is evaluated only when Zone changes, not
                        // when either flag changes later.
                        if (ViewModel.Zone.Prospect.Config.IsCO2Enabled && ViewModel.AllowCO2Sequestration)
                        {
                            this.CO2MethodsSection.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.CO2MethodsSection.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Handles two cases only. For an oil-only list it disables the zone's OilProp
        /// distributions and pins the oil-proportion sample to 1.0 on the three rock-volume models;
        /// for a gas-only list it does the same with 0.0. Any other list, such as oil and gas
        /// together, changes nothing.
        /// </summary>
        private void SetOilProp(ProductList products)
        {
            var project = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active;

            // Picks the active prospect's distributions whose Property text contains the zone's
            // name. The oil-proportion ones are then matched by a further "OilProp" substring
            // check.
            var distributions = project?.Distributions.Where(x => x.Property.Contains(ViewModel.Zone.Name));
           
            // Oil only: the proportion is no longer a free distribution, so the matching
            // distributions are switched off and a fixed sample is used instead.
            if (Products.IsPrimaryOilOnly(products))
            {
                foreach (var distribution in distributions)
                {
                    if (distribution.Property.Contains("OilProp"))
                    {
                        distribution.IsEnabled = false;
                    }

                }
                // Each volume model gets the fixed sample and is marked as updated, so it picks up
                // the new value.
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample =  1.0 ;
                ViewModel.Zone.Volume.AvDRockVolume.DistributionUpdated = true;
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 1.0 ;
                ViewModel.Zone.Volume.NetRockVolume.DistributionUpdated = true;
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 1.0 ;
                // AreaXNetPayRockVolume marks its update by incrementing DistributionUpdated,
                // where the other two models set a flag to true.
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.DistributionUpdated++;
                return;
            }
            // Gas only mirrors the oil-only branch but pins the sample to 0.0.
            if (Products.IsPrimaryGasOnly(products))
            {
                foreach (var distribution in distributions)
                {
                    if (distribution.Property.Contains("OilProp"))
                    {
                        distribution.IsEnabled = false;
                    }

                }
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0.0 ;
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 0.0 ;
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0.0 ;
                ViewModel.Zone.Volume.AvDRockVolume.DistributionUpdated = true;
                ViewModel.Zone.Volume.NetRockVolume.DistributionUpdated = true;
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.DistributionUpdated++;
                return;
            }
        }

        /// <summary>
        /// Copies the primary products in the list onto the two checkboxes. Called on zone load and
        /// at the end of every SetCO2Rules branch, so any change in a checkbox value fires its
        /// handler and reruns the dependent rules.
        /// </summary>
        public void SetPrimaryProducts(Zone zone)
        {
            OilOption.IsChecked = zone.ProductIdentification.Products.HasPrimaryOil();
            GasOption.IsChecked = zone.ProductIdentification.Products.HasPrimaryGas();
        }

        /// <summary>
        /// Derives both the shrinkage options and their model flags from the current product list.
        /// It is called after every product checkbox change.
        /// </summary>
        public void SetShrinkage()
        {
            // Condensate shrinkage is forced to match the presence of condensate. For example,
            // with CondensateFromFreeGas in the list, the checkbox is enabled and the flag is set
            // to true even if the user had cleared it; with neither condensate, the checkbox is
            // disabled and the flag is false.
            if (ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas) || ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas))
            {
                CondensateShrinkageOption.IsEnabled = true;
                ViewModel.Zone.ProductIdentification.CondensateShrinkage = true;
            }
            else
            {
                CondensateShrinkageOption.IsEnabled = false;
                ViewModel.Zone.ProductIdentification.CondensateShrinkage = false;
            }

            // The surface-loss options are available when there is solution gas, any oil or any
            // gas. Existing choices are kept in that case; otherwise both flags are cleared and
            // both checkboxes disabled.
            if (ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas) || ViewModel.Zone.ProductIdentification.Products.HasOil() || ViewModel.Zone.ProductIdentification.Products.HasGas())
            {
                SurfaceLossFuelFlaredOption.IsEnabled = true;
                SurfacelossInertsOption.IsEnabled = true;
            }
            else
            {
                ViewModel.Zone.ProductIdentification.SurfaceLossFuelFlared = false;
                ViewModel.Zone.ProductIdentification.SurfaceLossInerts = false;
                SurfaceLossFuelFlaredOption.IsEnabled = false;
                SurfacelossInertsOption.IsEnabled = false;
            }
        }

        /// <summary>
        /// A false argument unchecks and disables its checkbox, while true only enables it and
        /// leaves its checked state alone. Unchecking fires that checkbox's handler, which removes
        /// the product from the list.
        /// </summary>
        public void SetSecondaryProducts(bool condensateFreeGas, bool solutionGas, bool condensateSolutionGas)
        {
            if (condensateFreeGas == false)
            {
                CondensateFreeGasOption.IsChecked = false;
            }

            if (solutionGas == false)
            {
                SolutionGasOption.IsChecked = false;
            }

            if (condensateSolutionGas == false)
            {
                CondensatesolutionGasOption.IsChecked = false;
            }

            CondensateFreeGasOption.IsEnabled = condensateFreeGas;
            SolutionGasOption.IsEnabled = solutionGas;
            CondensatesolutionGasOption.IsEnabled = condensateSolutionGas;
        }

        /// <summary>
        /// With oil only, solution gas and condensate from solution gas are offered and condensate
        /// from free gas is not; with gas only, it is the reverse; with both, all three are
        /// offered. If none of the three tests match, for example with an empty list, nothing
        /// changes.
        /// </summary>
        public void SetOilPropAndScondaryProducts()
        {
            if (Products.IsPrimaryOilOnly((ViewModel.Zone.ProductIdentification.Products)))
            {
                SetOilProp(ViewModel.Zone.ProductIdentification.Products);
                SetSecondaryProducts(false, true, true);
            }

            if (Products.IsPrimaryGasOnly((ViewModel.Zone.ProductIdentification.Products)))
            {
                SetOilProp(ViewModel.Zone.ProductIdentification.Products);
                SetSecondaryProducts(true, false, false);
            }

            if (Products.IsPrimaryOilAndGas((ViewModel.Zone.ProductIdentification.Products)))
            {
                SetOilProp(ViewModel.Zone.ProductIdentification.Products);
                SetSecondaryProducts(true, true, true);
            }
        }
        
        /// <summary>
        /// Rewrites the zone's product list for the selected CO2 storage method, then shows the
        /// panels that apply to it. It ends by syncing the primary checkboxes so their handlers see
        /// the rewritten list.
        /// </summary>
        public void SetCO2Rules()
        {
            if (ViewModel.Zone == null)
            {
                return;
            }
            // The gas conversion panel is hidden up front, and only the None branch shows it
            // again.
            GasConversionFactorPanel.Visibility = System.Windows.Visibility.Collapsed;
            if (ViewModel.Zone.Yield.CO2Yield.CO2_Method == CO2InjectionStorageMethod.None)
            {

                // No CO2 storage resets the zone to oil as the only primary product. CO2 and every
                // secondary product are removed, so the user starts from a known state.
                ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.PrimaryOil);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.PrimaryGas);       
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.CO2);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.SolutionGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromFreeGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromSolutionGas);

              
                PrimaryProductsPanel.Visibility = System.Windows.Visibility.Visible;
                PrimaryProductsPanel.IsEnabled = true;
                SecondaryProductsPanel.Visibility = System.Windows.Visibility.Visible;

                // Runs after the list rewrite, so the oil-only case applies and the oil-proportion
                // sample is pinned to 1.0.
                SetOilProp(ViewModel.Zone.ProductIdentification.Products);
                SetSecondaryProducts(false, true, true);

                ShrinkageProductsPanel.Visibility = System.Windows.Visibility.Visible;
                CO2PrimaryProductsPanel.Visibility = System.Windows.Visibility.Collapsed;


                // Syncing the checkboxes here checks Oil and unchecks Gas. Any resulting change
                // fires their handlers, which rerun shrinkage and the secondary rules.
                SetPrimaryProducts(ViewModel.Zone as Zone);
                GasConversionFactorPanel.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            else if (ViewModel.Zone.Yield.CO2Yield.CO2_Method == CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
            {
                // A depleted gas reservoir yields CO2 plus primary gas, with no oil or
                // secondaries.
                ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.CO2);
                ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.PrimaryGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.PrimaryOil);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.SolutionGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromFreeGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromSolutionGas);

                // With gas as the only primary, SetOilProp pins the oil-proportion sample to 0.0.
                SetOilProp(ViewModel.Zone.ProductIdentification.Products);
                PrimaryProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                SecondaryProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                PrimaryProductsPanel.IsEnabled = false;
                SetSecondaryProducts(false, false, false);
                ShrinkageProductsPanel.Visibility = System.Windows.Visibility.Visible;
                CO2PrimaryProductsPanel.Visibility = System.Windows.Visibility.Visible;
                // Only the "produces gas" message is shown for this method. Shrinkage stays
                // visible because gas is still produced.
                CO2ProducesGasMessage.Visibility = System.Windows.Visibility.Visible;
                CO2ProducesOilMessage.Visibility = System.Windows.Visibility.Collapsed;
                CO2ProducesNothingMessage.Visibility = System.Windows.Visibility.Collapsed;
                SetPrimaryProducts(ViewModel.Zone as Zone);

                return;
            }

            else if (ViewModel.Zone.Yield.CO2Yield.CO2_Method == CO2InjectionStorageMethod.CO2EnhancedOilRecovery)
            {
                // CO2 enhanced oil recovery yields CO2 plus primary oil, with no gas or
                // secondaries.
                ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.CO2);
                ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.PrimaryOil);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.PrimaryGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.SolutionGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromFreeGas);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.CondensateFromSolutionGas);

                // With oil as the only primary, SetOilProp pins the oil-proportion sample to 1.0.
                SetOilProp(ViewModel.Zone.ProductIdentification.Products);
                PrimaryProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                SecondaryProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                ShrinkageProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                PrimaryProductsPanel.IsEnabled = false;
                SetSecondaryProducts(false, false, false);
                CO2PrimaryProductsPanel.Visibility = System.Windows.Visibility.Visible;
                CO2ProducesGasMessage.Visibility = System.Windows.Visibility.Collapsed;
                // Only the "produces oil" message is shown, and the shrinkage panel is hidden for
                // this method.
                CO2ProducesOilMessage.Visibility = System.Windows.Visibility.Visible;
                CO2ProducesNothingMessage.Visibility = System.Windows.Visibility.Collapsed;
                SetPrimaryProducts(ViewModel.Zone as Zone);
            }
            else
            {
                // Every other storage method produces only CO2, so both primaries are removed.
                // Secondaries are not removed directly here; SetSecondaryProducts unchecks their
                // checkboxes, and the handlers remove those that were checked.
                ViewModel.Zone.ProductIdentification.Products.AddSafely(Products.CO2);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.PrimaryOil);
                ViewModel.Zone.ProductIdentification.Products.Remove(Products.PrimaryGas);
                PrimaryProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                SecondaryProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                ShrinkageProductsPanel.Visibility = System.Windows.Visibility.Collapsed;
                SetSecondaryProducts(false, false, false);
                CO2PrimaryProductsPanel.Visibility = System.Windows.Visibility.Visible;
                CO2ProducesGasMessage.Visibility = System.Windows.Visibility.Collapsed;
                CO2ProducesOilMessage.Visibility = System.Windows.Visibility.Collapsed;
                CO2ProducesNothingMessage.Visibility = System.Windows.Visibility.Visible;
                // Both primary checkboxes end up unchecked. SetOilProp is not called in this
                // branch, so the oil-proportion samples keep their previous values.
                SetPrimaryProducts(ViewModel.Zone as Zone);
            }
        }
    }
}
