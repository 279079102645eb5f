/*
 * Reveals the help section that matches the prospect's yield units by making one of three named
 * elements visible.
 */
using ZenmeTix.Volumetrics.Models.Options;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield._HelpViews
{
    /// <summary>
    /// Interaction logic for YieldInformationView.xaml
    /// </summary>
    public partial class YieldInformationView : UserControl
    {
        public YieldInformationView(ProspectUnitsModel units)
        {
            // Must run first, because the named elements are only created here.
            InitializeComponent();
            // units must not be null, since its YieldUnits is read directly.
            if (units.YieldUnits == ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet)
            {
                Imperial.Visibility = Visibility.Visible;
            }
            else
            {
                if (units.YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
                {
                    Metric_ha.Visibility = Visibility.Visible;
                }
                else
                {
                    // Any other unit value leaves all three elements as the XAML set them.
                    if (units.YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
                    {
                        Metric_km.Visibility = Visibility.Visible;
                    }
                }
            }
        }
    }
}
