/*
 * Shows Pwell chance statistics for one zone by binding view-model values into named text blocks
 * and panels each time the view is activated. Probabilities are formatted as percentages, dip
 * direction becomes "Updip "/"Downdip " text and decides whether the no-regrets panels are
 * visible, and resource values get one or two decimals depending on the area unit. Unit labels and
 * the threshold are read from the active prospect's configuration and written once per activation,
 * so they do not follow configuration changes while the view stays active. Two click handlers save
 * the control as a PNG or open a help window.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
   /// <summary>
   /// Interaction logic for PwellChanceStatistics_ZoneView.xaml
   /// </summary>
   /// 
   /// This container is for creating a usercontrol derived class;
   /// It will be the base class, instead of UserControl
   /// XAML inheritance is supported by Visual Studio from version 2012
   public class PwellChanceStatistics_ZoneViewBase : ReactiveUserControl<PwellChanceStatistics_ZoneViewModel>
   {
      public PwellChanceStatistics_ZoneViewBase ( )
      {
      }
   }

   public partial class PwellChanceStatistics_ZoneView : PwellChanceStatistics_ZoneViewBase
   {
      #region creation and destruction

      public PwellChanceStatistics_ZoneView ( )
      {
         // InitializeComponent creates the named elements, such as ChanceHeader and Trials, that
         // the activation block writes to, so it has to run first.
         this.InitializeComponent ( );

         // Everything in this block runs again on each activation, and every subscription added to
         // disposables ends on deactivation.
         this.WhenActivated ( disposables =>
         {
            // Copying ViewModel into DataContext lets any XAML bindings resolve against the same
            // view model, including after it is replaced.
            this.WhenAnyValue ( v => v.ViewModel )
               .BindTo ( this, v => v.DataContext )
               .DisposeWith ( disposables );

            this.OneWayBind ( ViewModel,
                              vm => vm.Title,
                              v => v.ChanceHeader.Text )
               .DisposeWith ( disposables );

            // The abbreviation is read once here, so the label keeps this unit until the view is
            // activated again.
            string effectiveAreaUnits = ZenmeTixApp.GetCurrent<Volumetrics.App> ( )
                                              .Prospects.Active.Config.ProspectUnits.AreaUnitsStringAbrv;

            PwellAreaLabel.Text = "Pwell Area (" + effectiveAreaUnits + ")";

            this.OneWayBind ( ViewModel,
                              vm => vm.PwellArea,
                              v => v.PwellArea.Text )
               .DisposeWith ( disposables );

            // Dip1 to Dip4 get the same prefix, and any direction other than DipDirection.Up shows
            // "Downdip ".
            this.OneWayBind ( ViewModel,
                              vm => vm.Direction,
                              v => v.Dip1.Text,
                              a => a == DipDirection.Up ? "Updip " : "Downdip " )
               .DisposeWith ( disposables );

            this.OneWayBind ( this.ViewModel,
                              vm => vm.Direction,
                              v => v.Dip2.Text,
                              a => a == DipDirection.Up ? "Updip " : "Downdip " )
               .DisposeWith ( disposables );

            this.OneWayBind ( this.ViewModel,
                              vm => vm.Direction,
                              v => v.Dip3.Text,
                              a => a == DipDirection.Up ? "Updip " : "Downdip " )
               .DisposeWith ( disposables );

            this.OneWayBind ( this.ViewModel,
                              vm => vm.Direction,
                              v => v.Dip4.Text,
                              a => a == DipDirection.Up ? "Updip " : "Downdip " )
               .DisposeWith ( disposables );

            // Only PwellTrialsCount is watched, so a change to TotalSuccessTrialsCount alone does
            // not refresh the text. With 120 and 400 the text reads "120 / 400".
            this.WhenAnyValue ( x => x.ViewModel.PwellTrialsCount )
                .Subscribe ( _ =>
                {
                   Trials.Text = ViewModel.PwellTrialsCount + " / " + ViewModel.TotalSuccessTrialsCount;
                } )
               .DisposeWith ( disposables );

            // "P01" multiplies by 100 and keeps one decimal, so 0.1234 shows as about "12.3 %",
            // with spacing and symbol set by the current culture.
            this.OneWayBind ( ViewModel,
                              vm => vm.PwellPg,
                              v => v.PwellPg.Text,
                              x => x.ToString ( "P01" ) )
               .DisposeWith ( disposables );

            this.OneWayBind ( ViewModel,
                              vm => vm.PwellPc,
                              v => v.PwellPc.Text,
                              x => x.ToString ( "P01" ) )
               .DisposeWith ( disposables );

            this.OneWayBind ( ViewModel,
                              vm => vm.Pmcfs,
                              v => v.PwellPmcfs.Text,
                              x => x.ToString ( "P01" ) )
               .DisposeWith ( disposables );

            // When the prospect threshold is inactive, 0 is shown instead of its limit. The value
            // is built with the default double formatting, so 5 gives "5 " followed by the unit
            // abbreviation.
            double threshold = Lookup.ActiveProspect ( ).Config.ProspectThreshold.IsActive
                                          ? Lookup.ActiveProspect ( ).Config.ProspectThreshold.MMBOE_Limit
                                          : 0;

            PwellThreshold.Text = threshold + " "
                                     + Lookup.ActiveProspect ( ).Config.ProspectUnits.EquivalentUnitStringAbrv;

            #region Charge Model & Trap Model

            // The no-regrets value and its label panel are shown only for updip zones. Collapsed
            // takes them out of the layout, so no empty space is left.
            this.OneWayBind ( ViewModel,
                              vm => vm.Direction,
                              v => v.NoRegretsResourcePanel.Visibility,
                              a => a == DipDirection.Up
                                      ? Visibility.Visible
                                      : Visibility.Collapsed )
               .DisposeWith ( disposables );

            this.OneWayBind ( ViewModel,
                              vm => vm.Direction,
                              v => v.NoRegretsResourceLabelPanel.Visibility,
                              a => a == DipDirection.Up
                                      ? Visibility.Visible
                                      : Visibility.Collapsed )
               .DisposeWith ( disposables );

            // The leading space separates the unit from the number shown next to it.
            NoRegretsResourceUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App> ( )
                                                     .Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;

            // The area unit is checked once per activation, and the result selects the number
            // format of both no-regrets bindings below.
            bool isKM2 = ZenmeTixApp.GetCurrent<Volumetrics.App> ( )
                               .Prospects.Active.Config.ProspectUnits.AreaUnits == ProspectUnitsTypes.AreaUnits.SquareKm;

            // Square kilometres get two decimals and other area units one, so 3.456 shows as
            // "3.46" or "3.5".
            this.OneWayBind ( ViewModel,
                              vm => vm.NoRegretsResource,
                              v => v.NoRegretsResource.Text,
                              x => x.ToString ( isKM2 ? "N2" : "N1" ) )
                .DisposeWith ( disposables );

            this.OneWayBind ( ViewModel,
                              vm => vm.Direction,
                              v => v.NoRegretsResourceInPlacePanel.Visibility,
                              a => a == DipDirection.Up
                                      ? Visibility.Visible
                                      : Visibility.Collapsed )
               .DisposeWith ( disposables );

            this.OneWayBind ( ViewModel,
                              vm => vm.Direction,
                              v => v.NoRegretsResourceInPlaceLabelPanel.Visibility,
                              a => a == DipDirection.Up
                                      ? Visibility.Visible
                                      : Visibility.Collapsed )
               .DisposeWith ( disposables );

            NoRegretsResourceInPlaceUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App> ( )
                                                            .Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;

            // This uses the same rule as the no-regrets resource: "N2" for square kilometres,
            // otherwise "N1", with group separators added by the culture.
            this.OneWayBind ( ViewModel,
                              vm => vm.NoRegretsResourceInPlace,
                              v => v.NoRegretsResourceInPlace.Text,
                              x => x.ToString ( isKM2 ? "N2" : "N1" ) )
               .DisposeWith ( disposables );

            #endregion
         } );
      }

      /// <summary>
      /// Renders this whole control, not just the clicked button, to a PNG through the shared
      /// helper.
      /// </summary>
      private void ScreenShot_Click ( object sender,
                                      RoutedEventArgs e ) { UiHelpers.SaveUIElementAsPng ( this ); }

      /// <summary>
      /// Opens a new NoRegretsResourceHelp view in a separate window titled "No Regrets Resource",
      /// with this control passed as the first argument.
      /// </summary>
      private void ShowHelp_Click ( object sender,
                                    RoutedEventArgs e ) { DialogHelpers.ShowViewInNewWindow ( this, new NoRegretsResourceHelp ( ), "No Regrets Resource" ); }

      #endregion
   }
}
