/*
 * Keeps eleven free-text descriptions of a stratigraphic level (play, formation,
 * chronostratigraphy, lithology, seal and source rock) as bindable properties. Each property
 * routes its setter through MutateAndNotify with RaisePropertyChanged, so subscribers to
 * PropertyChanged can learn of edits. Copy produces an independent object with the same text.
 * GetExportList flattens the fields into key/name/unit/value tuples in a fixed order for export. A
 * separate EnumDescriptionTypeConverter turns enum values into display strings taken from their
 * Description attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// ICopiesByValue is satisfied by Copy below.
    /// </summary>
    public class StratigraphicLevelTextInputsModel : INotifyPropertyChanged, ICopiesByValue<StratigraphicLevelTextInputsModel>
    {

        #region Properties

        private string _PlayName;
        public string PlayName { get { return _PlayName; } set { this.MutateAndNotify(ref _PlayName, value, this.RaisePropertyChanged); } }

        private string _PlayType;
        public string PlayType { get { return _PlayType; } set { this.MutateAndNotify(ref _PlayType, value, this.RaisePropertyChanged); } }

        private string _FormationName;
        public string FormationName { get { return _FormationName; } set { this.MutateAndNotify(ref _FormationName, value, this.RaisePropertyChanged); } }

        private string _ReservoirPeriod;
        public string ReservoirPeriod { get { return _ReservoirPeriod; } set { this.MutateAndNotify(ref _ReservoirPeriod, value, this.RaisePropertyChanged); } }

        private string _ReservoirEpoch;
        public string ReservoirEpoch { get { return _ReservoirEpoch; } set { this.MutateAndNotify(ref _ReservoirEpoch, value, this.RaisePropertyChanged); } }

        private string _ReservoirAge;
        public string ReservoirAge { get { return _ReservoirAge; } set { this.MutateAndNotify(ref _ReservoirAge, value, this.RaisePropertyChanged); } }

        private string _ReservoirLithology;
        public string ReservoirLithology { get { return _ReservoirLithology; } set { this.MutateAndNotify(ref _ReservoirLithology, value, this.RaisePropertyChanged); } }

        private string _ReservoirDepositional;
        public string ReservoirDepositional { get { return _ReservoirDepositional; } set { this.MutateAndNotify(ref _ReservoirDepositional, value, this.RaisePropertyChanged); } }

        private string _FracturedReservoir;
        public string FracturedReservoir { get { return _FracturedReservoir; } set { this.MutateAndNotify(ref _FracturedReservoir, value, this.RaisePropertyChanged); } }

        private string _SealType;
        public string SealType { get { return _SealType; } set { this.MutateAndNotify(ref _SealType, value, this.RaisePropertyChanged); } }

        private string _SourceRockType;
        public string SourceRockType { get { return _SourceRockType; } set { this.MutateAndNotify(ref _SourceRockType, value, this.RaisePropertyChanged); } }

        #endregion

        #region Functions

        /// <summary>
        /// Strings are immutable, so copying each reference gives the new object values that cannot
        /// change through the old one. All eleven properties are carried over.
        /// </summary>
        public StratigraphicLevelTextInputsModel Copy()
        {
            return new StratigraphicLevelTextInputsModel
            {
                PlayName = this.PlayName,
                PlayType = this.PlayType,
                FormationName = this.FormationName,
                ReservoirPeriod = this.ReservoirPeriod,
                ReservoirEpoch = this.ReservoirEpoch,
                ReservoirAge = this.ReservoirAge,
                ReservoirLithology = this.ReservoirLithology,
                ReservoirDepositional = this.ReservoirDepositional,
                FracturedReservoir = this.FracturedReservoir,
                SealType = this.SealType,
                SourceRockType = this.SourceRockType
            };
        }

        #endregion

        #region ComponentModel Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                // Returns a fresh lambda each time. When no handler is attached, the null check
                // turns raising into a no-op.
                return args =>
                {
                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, args);
                };
            }
        }

        #endregion

        #region Export

        /********************************************
         * ItemKey is the text property name, in English, 
         * with no spaces, and is used only by computers.
         * 
         * ItemName is the property name that will be exported
         * from this application. For internal use it can be in
         * another language, and have spaces etc.
         * 
         * ItemUnit is the units. If the property is 
         * unitless, supply an empty string.
         * 
         * ItemValue is the value that will be 
         * exported from this application along
         * with its natural units.
         * 
         * ********************************************/

        /// <summary>
        /// Gets a list of name/value pairs that can later be exported out of the
        /// application
        /// </summary>
        /// <returns></returns>
        public List<(string ItemKey, string ItemName, string ItemUnit, string ItemValue)> GetExportList()
        {
            // The order of the Add calls below fixes the order of exported rows. Keep it in step
            // with any consumer that relies on position.
            var exportList = new List<(string ItemKey, string ItemName, string ItemUnit, string ItemValue)>();

            // Every unit is an empty string because these are unitless text items. ItemValue is
            // null for any property never set, since the backing fields start as null.
            exportList.Add(("PlayName", "Play Name", "", this.PlayName));
            exportList.Add(("PlayType", "Play Type", "", this.PlayType));
            exportList.Add(("FormationName", "Formation Name", "", this.FormationName));
            exportList.Add(("ReservoirPeriod", "Reservoir Chronostratigraphy: Period", "", this.ReservoirPeriod));
            exportList.Add(("ReservoirEpoch", "Reservoir Chronostratigraphy: Epoch", "", this.ReservoirEpoch));
            exportList.Add(("ReservoirAge", "Reservoir Chronostratigraphy: Age", "", this.ReservoirAge));
            exportList.Add(("ReservoirLithology", "Reservoir Lithology", "", this.ReservoirLithology));
            exportList.Add(("ReservoirDepositional", "Reservoir Depositional Environment", "", this.ReservoirDepositional));
            exportList.Add(("FracturedReservoir", "Fractured Reservoir", "", this.FracturedReservoir));
            exportList.Add(("SealType", "Seal Type", "", this.SealType));
            exportList.Add(("SourceRockType", "Source Rock Type", "", this.SourceRockType));

            // A new list is built on every call, so callers may change it without affecting this
            // model.
            return exportList;
        }
        #endregion

    }
    /// <summary>
    /// Converts enum values to strings using the text in each member's DescriptionAttribute,
    /// falling back to the member name. It can be attached to an enum through
    /// TypeConverterAttribute so bound controls show readable labels.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only string conversion is customised here. Every other target type is left to
            // EnumConverter.
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // GetField finds the public static field named by a defined member. For a
                    // value with no single member name, such as a numeric string like "5" or a
                    // flags combination like "A, B", it returns null, and the method falls through
                    // to an empty string.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        DescriptionAttribute[] attributes = ((DescriptionAttribute[])(fi.GetCustomAttributes(typeof(DescriptionAttribute), false)));
                        // Only the first DescriptionAttribute declared directly on the field is
                        // read. For example, a member Gas marked [Description("Dry gas")] yields
                        // "Dry gas", while Gas with no attribute, or with an empty description,
                        // yields "Gas".
                        return ((attributes.Length > 0) && (!String.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                }
                // Reached for a null value or when no field matches, so a string request never
                // returns null.
                return string.Empty;
            }
            // Non-string targets keep EnumConverter's standard behaviour, which may throw if the
            // conversion is unsupported.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
