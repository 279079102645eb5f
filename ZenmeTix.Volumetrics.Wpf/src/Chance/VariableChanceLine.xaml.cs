/*
 * Displays one row of the chance-dependence editor for a VariableChanceLineViewModel: a title, a
 * slider and a text box for the dependence value, the implied shared chance, and a grid of
 * per-zone colour swatches with percent values. On activation it binds these controls to the
 * view-model and subscribes to its flags and its zone collection. Each slider move and each zone
 * rebuild calls ViewModel.UpdateChances. That method recomputes the values that the per-zone text
 * blocks read through bindings created in BuildZones. All subscriptions are disposed when the view
 * deactivates.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Converters;
using OxyPlot;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    using Zone = ZenmeTix.Volumetrics.Models.Zone;
    using ValidationResult = ZenmeTix.Utility.ValidationResult;

    public partial class VariableChanceLine : VariableChanceLineBase
    {
        /// <summary>
        /// Formats the shared chance for ImpliedSharedChance. The default "P02" gives a percent
        /// with two decimals, so 0.4567 shows as 45.67 with a percent sign. The binding calls this
        /// through the property on every update, so a replacement function applies to later values.
        /// </summary>
        public Func<double, string> InstanceToViewConversion { get; set; } = (x) => x.ToString("P02");

        public VariableChanceLine()
        {
            InitializeComponent();

            // Every binding and subscription below is created on activation and added to
            // disposables, so all of them are released together when the view deactivates.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Re-runs whenever the flag changes. The handler reads ViewModel directly, so
                // ViewModel must be set by the time the change fires.
                this.WhenAnyValue(v => v.ViewModel.ShowHeader)
                    .Subscribe(_ =>
                    {
                        SetHeaderVisibility();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.ViewModel.ShowSlider)
                    .Subscribe(_ =>
                    {
                        SetSliderVisibility();
                    }).DisposeWith(disposables);

                // bind name
                this.Bind(ViewModel,
                    vm => vm.Name,
                    v => v.Title.Text)
                        .DisposeWith(disposables);

                // bind dependence value slider
                this.Bind(ViewModel,
                    vm => vm.DependenceValue,
                    v => v.ChanceSlider.Value)
                        .DisposeWith(disposables);

                // bind dependence value input
                this.BindTextInput(ViewModel,
                    vm => vm.DependenceValue,
                    v => v.ChanceSliderValue.Text,
                    conversionHint: "N2",
                    vmToViewConverterOverride: NumericConverter.Instance,
                    validator: new Validator<double>((x) => 
                    {
                        // The text box accepts only values in [0, 1]. For example, 1.2 is rejected
                        // with a message here, whereas the view-model setter alone would clamp 1.2
                        // to 1 and ignore NaN.
                        if (x < 0) return new ValidationResult(false, "Must be >= 0");
                        if (x > 1) return new ValidationResult(false, "Must be <= 1");
                        return new ValidationResult(true, null);
                    }))
                    .DisposeWith(disposables);

                // implied shared chance
                this.OneWayBind(ViewModel,
                    vm => vm.SharedChance,
                    v => v.ImpliedSharedChance.Text,
                    x => InstanceToViewConversion(x))
                        .DisposeWith(disposables);

                // zones collection
                this.WhenAnyValue(v => v.ViewModel.Zones)
                    .WhereNotNull()
                    .Subscribe(_ => 
                    {
                        // Rebuilds the zone grids whenever a new zone collection is assigned.
                        // WhereNotNull means BuildZones never sees a null Zones from this path.
                        BuildZones();
                    })
                        .DisposeWith(disposables);

                // slider value
                this.WhenAnyValue(v => v.ChanceSlider.Value)
                    .Subscribe(_ =>
                    {
                        // Moving the slider recomputes the shared chance and the dependent chance
                        // of each active zone. The null check covers value changes raised before a
                        // view-model is attached.
                        if (ViewModel != null)
                            ViewModel.UpdateChances();
                    })
                        .DisposeWith(disposables);

            });

        }

        public bool ShowHeader { get; set; } = false;

        /// <summary>
        /// Collapsed removes the header from the layout entirely, so it leaves no blank space.
        /// </summary>
        private void SetHeaderVisibility()
        {
            if (ViewModel.ShowHeader == false)
            {
                Header.Visibility = Visibility.Collapsed;
                return;
            }

            Header.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The slider and its text input always share one visibility, and both are driven by
        /// ShowSlider.
        /// </summary>
        private void SetSliderVisibility()
        {
            if (ViewModel.ShowSlider == false)
            {
                ChanceSlider.Visibility = Visibility.Collapsed;
                ChanceSliderValue.Visibility = Visibility.Collapsed;
                return;
            }

            ChanceSlider.Visibility = Visibility.Visible;
            ChanceSliderValue.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rebuilds both grids from scratch. Each active zone gets one column in ZoneNames for its
        /// colour swatch and the same column index in ZoneValues for its percent, so each swatch
        /// sits above its value. For example, three active zones give columns 0, 1 and 2 in each
        /// grid, all in row 0.
        /// </summary>
        public void BuildZones()
        {
            ZoneValues.Children.Clear();
            ZoneValues.ColumnDefinitions.Clear();
            ZoneValues.RowDefinitions.Clear();
            ZoneNames.Children.Clear();
            ZoneNames.ColumnDefinitions.Clear();
            ZoneNames.RowDefinitions.Clear();

            // Both grids use a single row shared by all columns. The clears above removed the
            // previous row, so it is added again on every rebuild.
            ZoneValues.RowDefinitions.Add(new RowDefinition());
            ZoneNames.RowDefinitions.Add(new RowDefinition());

            foreach (Zone zone in ViewModel.Zones.Where(z => z.IsActive == true))
            {
                // title
                Border ZoneValue = new Border()
                {
                    CornerRadius = new System.Windows.CornerRadius(2),
                    Background = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom(zone.ColorHex),
                    Height = 10,
                    Width = 10,
                    ToolTip = zone.Name,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                ZoneNames.ColumnDefinitions.Add(new ColumnDefinition());
                ZoneNames.Children.Add(ZoneValue);
                // Count minus one is the index of the column just added.
                Grid.SetColumn(ZoneValue, ZoneNames.ColumnDefinitions.Count - 1);
                Grid.SetRow(ZoneValue, 0);

                // value
                TextBlock tb = new TextBlock()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };

                Binding _binding;
                // The value text binds to a different source for each line type: a component
                // entry's VariableChanceDependence, the zone's
                // Chances.ZoneVariableChanceDependence, or the geologic chance's
                // VariableChanceDependence. With Unset no binding is made and the text block stays
                // empty.
                if (ViewModel.Type == VariableChanceLineViewModel.LineType.Components)
                {
                    _binding = new Binding("VariableChanceDependence");
                    // Components is indexed by ComponentIndex, so the index must be valid for
                    // every active zone.
                    _binding.Source = zone.Chances.GeologicChance.Components[ViewModel.ComponentIndex];
                    _binding.StringFormat = "P2";
                    tb.SetBinding(TextBlock.TextProperty, _binding);
                }
                else if (ViewModel.Type == VariableChanceLineViewModel.LineType.Prospect)
                {
                    _binding = new Binding("Chances.ZoneVariableChanceDependence");
                    _binding.Source = zone;
                    _binding.StringFormat = "P2";
                    tb.SetBinding(TextBlock.TextProperty, _binding);
                }
                else if (ViewModel.Type == VariableChanceLineViewModel.LineType.Totals)
                {
                    _binding = new Binding("VariableChanceDependence");
                    _binding.Source = zone.Chances.GeologicChance;
                    _binding.StringFormat = "P2";
                    tb.SetBinding(TextBlock.TextProperty, _binding);
                }
                ZoneValues.ColumnDefinitions.Add(new ColumnDefinition());
                ZoneValues.Children.Add(tb);
                Grid.SetColumn(tb, ZoneValues.ColumnDefinitions.Count - 1);
                Grid.SetRow(tb, 0);
            }

            // Runs after the rebuild so that values are computed for the zone set now shown.
            ViewModel.UpdateChances();
        }
    }
}
