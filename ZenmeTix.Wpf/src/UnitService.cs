/*
 * Resolves units of measurement, equivalent units, product lists and percentile labels for the WPF
 * layer. It also exposes attached properties that write that text into TextBlocks, Spans, Runs
 * and, for percentiles, ContentControls. Each lookup takes an optional explicit argument, then
 * tries the static provider delegates, then ZenmeTixApp.Current, then a built-in default. In
 * design mode, fixed design values are returned instead. The attached-property callbacks append
 * one Run per kind of text and remember it in a private attached property, so later changes edit
 * that Run instead of adding another.
 */
using ZenmeTix.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace ZenmeTix.Wpf
{
    public class UnitService : DependencyObject
    {
        /// <summary>
        /// Returned by Resolve and AvailableUnits whenever AppHelpers.IsInDesignMode() is true.
        /// </summary>
        public static UnitOfMeasurement DesignUnit = new UnitOfMeasurement("design unit", "unit", 1, UnitOfMeasurementType.Volume);
        public static IEnumerable<UnitOfMeasurement> DesignUnits = new List<UnitOfMeasurement>() { DesignUnit };

        /// <summary>
        /// Shared static overrides. When one is null, the lookups skip it and fall through to
        /// ZenmeTixApp.Current.
        /// </summary>
        public static Func<EquivalentUnit> EquivalentUnitProvider { get; set; }
        public static Func<IUnitsConfig> AppConfigProvider { get; set; }
        public static Func<IProductList> ProductListProvider { get; set; }

        /// <summary>
        /// Returns the argument if given, otherwise the provider's config, otherwise the app
        /// config. It throws ArgumentNullException naming config when all three are null.
        /// </summary>
        static IUnitsConfig getUnitsConfig(IUnitsConfig config)
        {
            var cfg = config;
            if (cfg is null)
            {
                cfg = AppConfigProvider?.Invoke();
                if (cfg is null) cfg = ZenmeTixApp.Current.Config ?? throw new ArgumentNullException(nameof(config));
            }
            return cfg;
        }

        /// <summary>
        /// Falls back from the argument to the provider's Units, then the app config's Units, and
        /// finally UnitOfMeasurementCollection.Default.
        /// </summary>
        static IUnitOfMeasurementCollection getUnitsCollection(IUnitOfMeasurementCollection units = null)
        {
            var unitCollection = units;
            if (unitCollection is null)
            {
                unitCollection = AppConfigProvider?.Invoke().Units;
                if (unitCollection is null)
                {
                    unitCollection = ZenmeTixApp.Current.Config?.Units;
                    if (unitCollection is null)
                    {
                        unitCollection = ZenmeTix.Units.UnitOfMeasurementCollection.Default;
                    }
                }
            }
            return unitCollection;
        }

        /// <summary>
        /// The first non-null source wins. For example, with no argument and no
        /// EquivalentUnitProvider, a config returned by AppConfigProvider supplies the unit before
        /// the app config is tried.
        /// </summary>
        static EquivalentUnit getEquivalentUnit(EquivalentUnit equivalentUnit = null)
            => equivalentUnit
            ?? EquivalentUnitProvider?.Invoke()
            ?? AppConfigProvider?.Invoke()?.EquivalentUnit
            ?? ZenmeTixApp.Current.Config?.EquivalentUnit
            ?? EquivalentUnit.Default;

        /// <summary>
        /// The active portfolio's products come before Products.DefaultProductList, so unit names
        /// follow whichever portfolio is active at call time.
        /// </summary>
        static IProductList getProductList(IProductList products = null)
            => products
            ?? ProductListProvider?.Invoke()
            ?? ZenmeTixApp.Current.Portfolios.Active?.Data?.Products
            ?? Products.DefaultProductList;

        public static IEnumerable<UnitOfMeasurement> UnitsForProduct(Product product, IUnitsConfig config = null)
        {
            config = getUnitsConfig(config);
            if (config is null) return Enumerable.Empty<UnitOfMeasurement>();
            return UnitHelpers.UnitsForProduct(product, config.Units);
        }
        
        /// <summary>
        /// In design mode, DesignUnits is returned whatever the type. Type None gives a list
        /// holding only UnitOfMeasurement.Empty. A type with no matching unit also yields Empty
        /// through FallbackIfEmpty, so callers always get at least one item.
        /// </summary>
        public static IEnumerable<UnitOfMeasurement> AvailableUnits(UnitOfMeasurementType type, IList<UnitOfMeasurement> units)
        {
            Ensure.ArgumentNotNull(units, nameof(units));
            if (AppHelpers.IsInDesignMode())
            {
                return DesignUnits;
            }
            if (type != UnitOfMeasurementType.None)
            {
                return units.Where(u => u.Type == type).FallbackIfEmpty(UnitOfMeasurement.Empty);
            }
            return new List<UnitOfMeasurement> { UnitOfMeasurement.Empty };
        }

        public static void SetUnit(UnitOfMeasurement newUnit, IUnitOfMeasurementCollection units = null)
        {
            units = getUnitsCollection(units);
            if (units is null) return;
            // ToList takes a snapshot first, so units are removed while iterating the copy rather
            // than the live collection. The collection ends with exactly one unit of newUnit's
            // type, the new one.
            units.Where(x => x.Type == newUnit.Type).ToList().ForEach(u => units.Remove(u));
            units.Add(newUnit);
        }

        /// <summary>
        /// Success is judged by abbreviation: any resolved unit whose abbreviation equals Empty's
        /// counts as not found.
        /// </summary>
        public static bool TryResolve(out UnitOfMeasurement unit, UnitOfMeasurementType? type, Product product)
        {
            UnitOfMeasurement u = Resolve(type, product);
            unit = u;
            return u.Abbreviation != UnitOfMeasurement.Empty.Abbreviation;
        }

        public static UnitOfMeasurement Resolve(Product product)
            => Resolve(null, product);

        

        public static UnitOfMeasurement Resolve(Product product, IUnitOfMeasurementCollection units)
            => Resolve(null, product, units);

        public static UnitOfMeasurement Resolve(Product product, IProductList products)
            => Resolve(null, product, null, products);
        
        /// <summary>
        /// Precedence runs in this order: design mode applies only when the caller passed no units,
        /// then a set type other than None, then the Equivalent product, then a product name looked
        /// up in the product list. For example, Resolve(Volume, someProduct) returns the first
        /// Volume unit and ignores the product.
        /// </summary>
        public static UnitOfMeasurement Resolve(UnitOfMeasurementType? type, Product? product = null, IUnitOfMeasurementCollection units = null, IProductList products = null)
        {
            if (units.IsNullOrEmpty() && AppHelpers.IsInDesignMode())
            {
                return DesignUnit;
            }
            units = getUnitsCollection(units);
            if (units.IsNullOrEmpty()) return UnitOfMeasurement.Empty;

            // A type of None does not return here; it falls through to the product checks.
            if (type.HasValue)
            {
                if (type != UnitOfMeasurementType.None) return units.Where(u => u.Type == type).FallbackIfEmpty(UnitOfMeasurement.Empty).First();
            }

            if (product.HasValue && product.Value == Products.Equivalent)
            {
                var equivUnit = getEquivalentUnit(null);
                // Builds a new unit that pairs Equivalent's name with the current equivalent
                // abbreviation, so a changed equivalent unit shows up on the next call.
                return new UnitOfMeasurement(UnitOfMeasurement.Equivalent.Name, equivUnit.Abbreviation);
            }

            // The product list maps the product to a unit name, and that name indexes the units
            // collection.
            if (product.HasValue) return units[getProductList(products).GetUnitOfMeasurementName(product.Value)];

            return UnitOfMeasurement.Empty;
        }

        public static EquivalentUnit ResolveEquivalent() => getEquivalentUnit(null);

        public static readonly DependencyProperty ShowEquivalentUnitsProperty =
            DependencyProperty.RegisterAttached("ShowEquivalentUnits", typeof(bool), typeof(UnitService),
                new PropertyMetadata(false, OnShowEquivalentChanged));

        public static void SetShowEquivalentUnits(DependencyObject element, bool value)
        {
            element.SetValue(ShowEquivalentUnitsProperty, value);
        }

        public static bool GetShowEquivalentUnits(DependencyObject element)
        {
            return (bool)element.GetValue(ShowEquivalentUnitsProperty);
        }

        /// <summary>
        /// Appends the abbreviation to text elements once; later changes replace that run's text, as
        /// they do a Run's text.
        /// </summary>
        static void OnShowEquivalentChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element is null) return;
            var equivUnit = getEquivalentUnit(null);
            if (equivUnit is null) return;
            string abbreviation = equivUnit.Abbreviation;
            if (element is System.Windows.Controls.TextBlock ctl)
            {
                setAppendedRun(ctl.Inlines, element, EquivalentRunProperty, $" {abbreviation}");
            }
            else if (element is Span spn)
            {
                setAppendedRun(spn.Inlines, element, EquivalentRunProperty, $" {abbreviation}");
            }
            else if (element is Run r)
            {
                // A Run receives the bare abbreviation, while TextBlocks and Spans get it with a
                // leading space, because it is appended after their existing text.
                r.Text = abbreviation ?? "";
            }
        }

        /// <summary>
        /// Converts by product name, using the first equivalent unit found by getEquivalentUnit.
        /// </summary>
        public static double ToEquivalent(Product product, double value, EquivalentUnit equivalentUnit = null)
        {
            equivalentUnit = getEquivalentUnit(equivalentUnit);
            if (equivalentUnit is null && AppHelpers.IsInDesignMode()) return 1.0;
            return equivalentUnit.ToEquivalent(product.Name, value);
        }

        /// <summary>
        /// Reads UnitType, Product and ScaleBy afresh on every change, so they can be set in any
        /// order. For example, a unit with abbreviation "bbl" and ScaleBy 1000 appends " Mbbl".
        /// </summary>
        static void OnUnitsChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element == null) return;
            var type = GetType(element);
            var product = GetProduct(element);
            var scalar = GetScaleBy(element);
            // When nothing resolves, the element keeps whatever text it last had.
            if (!TryResolve(out UnitOfMeasurement unit, type, product)) return;
            string value = ResolveScaledUnitString(unit, scalar);
            if (element is System.Windows.Controls.TextBlock ctl)
            {
                setAppendedRun(ctl.Inlines, element, UnitRunProperty, $" {value}");
            }
            else if (element is Span spn)
            {
                setAppendedRun(spn.Inlines, element, UnitRunProperty, $" {value}");
            }
            else if (element is Run r)
            {
                r.Text = value ?? "";
            }
        }

        /// <summary>
        /// One private slot per kind of text lets unit, equivalent and percentile Runs sit side by
        /// side on the same element.
        /// </summary>
        private static readonly DependencyProperty UnitRunProperty =
            DependencyProperty.RegisterAttached("UnitRun", typeof(Run), typeof(UnitService),
                new PropertyMetadata(null));

        private static readonly DependencyProperty EquivalentRunProperty =
            DependencyProperty.RegisterAttached("EquivalentRun", typeof(Run), typeof(UnitService),
                new PropertyMetadata(null));

        private static readonly DependencyProperty PercentileRunProperty =
            DependencyProperty.RegisterAttached("PercentileRun", typeof(Run), typeof(UnitService),
                new PropertyMetadata(null));

        private static void setAppendedRun(InlineCollection inlines, DependencyObject element, DependencyProperty runProperty, string text)
        {
            var run = element.GetValue(runProperty) as Run;
            // The stored Run is reused only while it is still in the collection. If the Inlines
            // were replaced, for example by setting TextBlock.Text, a new Run is added and
            // remembered.
            if (run != null && inlines.Contains(run))
            {
                run.Text = text;
                return;
            }
            run = new Run(text);
            inlines.Add(run);
            element.SetValue(runProperty, run);
        }

        /// <summary>
        /// UnitType, Product, UseAbbreviation and ScaleBy all share OnUnitsChanged, which fires
        /// only when a value actually changes from its current one.
        /// </summary>
        public static readonly DependencyProperty UnitTypeProperty =
            DependencyProperty.RegisterAttached("UnitType", typeof(UnitOfMeasurementType?), typeof(UnitService),
                new PropertyMetadata(null, OnUnitsChanged));

        public static readonly DependencyProperty ProductProperty =
            DependencyProperty.RegisterAttached("Product", typeof(Product), typeof(UnitService),
                new PropertyMetadata(Product.None, OnUnitsChanged));

        public static readonly DependencyProperty UseAbbreviationProperty =
            DependencyProperty.RegisterAttached("UseAbbreviation", typeof(bool), typeof(UnitService),
                new PropertyMetadata(true, OnUnitsChanged));

        public static readonly DependencyProperty ScaleByProperty =
            DependencyProperty.RegisterAttached("ScaleBy", typeof(double), typeof(UnitService),
                new PropertyMetadata(1.0, OnUnitsChanged));

        public static void SetUnitType(DependencyObject element, UnitOfMeasurementType? value)
        {
            element.SetValue(UnitTypeProperty, value);
        }

        public static UnitOfMeasurementType? GetType(DependencyObject element)
        {
            return (UnitOfMeasurementType?)element.GetValue(UnitTypeProperty);
        }

        public static void SetProduct(DependencyObject element, Product value)
        {
            element.SetValue(ProductProperty, value);
        }

        public static Product GetProduct(DependencyObject element)
        {
            return (Product)element.GetValue(ProductProperty);
        }

        public static void SetUseAbbreviation(DependencyObject element, bool value)
        {
            element.SetValue(UseAbbreviationProperty, value);
        }

        public static bool GetUseAbbreviation(DependencyObject element)
        {
            return (bool)element.GetValue(UseAbbreviationProperty);
        }

        public static double GetScaleBy(DependencyObject element)
        {
            return (double)element.GetValue(ScaleByProperty);
        }

        public static void SetScaleBy(DependencyObject element, double value)
        {
            element.SetValue(ScaleByProperty, value);
        }

        /// <summary>
        /// Keys match on exact double equality. A scale of 1000 prefixes "M" to the abbreviation,
        /// 0.001 gives "SCF" for any unit, and any other scale falls to "???".
        /// </summary>
        private static readonly Dictionary<ScalarCacheKey, Func<UnitOfMeasurement, string>> defaultScalars 
            = new Dictionary<ScalarCacheKey, Func<UnitOfMeasurement, string>>
        {
            { new ScalarCacheKey(1000), x => $"M{x.Abbreviation}" },
            { new ScalarCacheKey(0.001), x => "SCF" }
        };
            
        /// <summary>
        /// Design mode gives true. With no provider, the app config decides, defaulting to true; a
        /// set provider always decides.
        /// </summary>
        public static bool P10IsLargerValue
        {
            get
            {
                if (AppHelpers.IsInDesignMode()) return true;
                var provider = AppConfigProvider;
                if (provider is null) return ZenmeTixApp.Current.Config?.P10IsLargerValue ?? true;
                return provider().P10IsLargerValue;
            }
        }
        public static string GetPercentileString(double percentile, string formatString = "00")
        {
            // The scale is flipped when P10 is not the larger value. With the flag true, 0.1 gives
            // "P10"; with it false, 1 - 0.1 = 0.9 gives "P90", and the format string rounds away
            // float noise.
            percentile = P10IsLargerValue ? percentile : 1 - percentile;
            string percentileStringNumber = (percentile * 100).ToString(formatString);
            return $"P{percentileStringNumber}";
        }

        /// <summary>
        /// Gives "P10:P90" when P10IsLargerValue is true and "P90:P10" otherwise.
        /// </summary>
        public static string GetP10P90RatioString()
        {
            return GetPercentileString(0.1) + ":" + GetPercentileString(0.9);
        }

        /// <summary>
        /// Percentile text has no leading space, unlike unit text. For a ContentControl, the whole
        /// Content is replaced.
        /// </summary>
        static void OnPercentileChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element == null) return;
            string p = GetPercentileString(GetPercentile(element));
            if (element is System.Windows.Controls.TextBlock ctl)
            {
                setAppendedRun(ctl.Inlines, element, PercentileRunProperty, $"{p}");
            }
            else if (element is Span spn)
            {
                setAppendedRun(spn.Inlines, element, PercentileRunProperty, $"{p}");
            }
            else if (element is Run r)
            {
                r.Text = p ?? "";
            }
            else if (element is System.Windows.Controls.ContentControl cc)
            {
                cc.Content = p;
            }
        }

        /// <summary>
        /// The default is 0, so setting 0 triggers no callback. The first write happens only when a
        /// different value is set.
        /// </summary>
        public static readonly DependencyProperty PercentileProperty =
            DependencyProperty.RegisterAttached("Percentile", typeof(double), typeof(UnitService),
                new PropertyMetadata((double)0, OnPercentileChanged));

        public static void SetPercentile(DependencyObject element, double value)
        {
            element.SetValue(PercentileProperty, value);
        }

        public static double GetPercentile(DependencyObject element)
        {
            return (double)element.GetValue(PercentileProperty);
        }

        /// <summary>
        /// A scale of exactly 1.0 shows the unit unchanged; other scales go through defaultScalars.
        /// </summary>
        public static string ResolveScaledUnitString(UnitOfMeasurement unit, double scalar)
        {
            if (scalar == 1.0) return unit.ToString();
            if (defaultScalars.TryGetValue(new ScalarCacheKey(scalar), out var scalarFunc)) return scalarFunc(unit);
            return "???";
        }
    }

    /// <summary>
    /// Wraps a double as a dictionary key. Equality and hashing both come from the raw value.
    /// </summary>
    struct ScalarCacheKey : IEquatable<ScalarCacheKey>, IComparable<ScalarCacheKey>, IComparable
    {
        public ScalarCacheKey(double value)
        {
            this.Value = value;
        }

        public double Value { get; set; }

        public override string ToString()
        {
            return string.Format("{0}", Value);
        }

        /// <summary>
        /// Uses ==, so a NaN ScaleBy never matches a key and resolves to "???".
        /// </summary>
        public bool Equals(ScalarCacheKey other)
        {
            return this.Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ScalarCacheKey)
                return Equals((ScalarCacheKey)obj);
            return false;
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public static bool operator ==(ScalarCacheKey lhs, ScalarCacheKey rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ScalarCacheKey lhs, ScalarCacheKey rhs)
        {
            return !(lhs == rhs);
        }

        public int CompareTo(ScalarCacheKey other)
        {
            return Value.CompareTo(other.Value);
        }

        /// <summary>
        /// A null object sorts after this key; a non-key object throws ArgumentException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (!(obj is ScalarCacheKey))
                throw new ArgumentException("Object must be of type ScalarCacheKey");
            return CompareTo((ScalarCacheKey)obj);
        }
    }
}
