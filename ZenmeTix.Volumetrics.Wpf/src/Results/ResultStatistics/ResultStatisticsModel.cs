/*
 * Holds one bindable row of result statistics: descriptive text, key, unit, category, number
 * format, the computed IDistributionStatistics, the raw sample array, a PropertyStatus and an
 * optional distribution shape. Each notifying setter passes its backing field, the new value and
 * its own name to MutateAndNotify together with RaisePropertyChanged, which feeds
 * INotifyPropertyChanged. IsInput is derived rather than set, and it becomes true whenever
 * DistributionShape is non-blank. Copy builds a new instance through the parameterless constructor
 * and assigns Data and Statistics by reference, so the copy shares the same sample array and
 * statistics object.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using static ZenmeTix.Volumetrics.Models.Zone;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class ResultStatisticsModel : INotifyPropertyChanged
    {
        private string _LongDescription;
        public string LongDescription
        {
            get => _LongDescription;
            set => this.MutateAndNotify(ref _LongDescription, value, RaisePropertyChanged, nameof(LongDescription));
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set => this.MutateAndNotify(ref _Name, value, RaisePropertyChanged, nameof(Name));
        }

        private string _ToolTip;
        public string ToolTip
        {
            get => _ToolTip;
            set => this.MutateAndNotify(ref _ToolTip, value, RaisePropertyChanged, nameof(ToolTip));
        }

        private string _Key;
        public string Key
        {
            get => _Key;
            set => this.MutateAndNotify(ref _Key, value, RaisePropertyChanged, nameof(Key));
        }

        private string _Unit;
        public string Unit
        {
            get => _Unit;
            set => this.MutateAndNotify(ref _Unit, value, RaisePropertyChanged, nameof(Unit));
        }

        private string _Category;
        public string Category
        {
            get => _Category;
            set => this.MutateAndNotify(ref _Category, value, RaisePropertyChanged, nameof(Category));
        }

        private string _NumberFormat;
        public string NumberFormat
        {
            get => _NumberFormat;
            set => this.MutateAndNotify(ref _NumberFormat, value, RaisePropertyChanged, nameof(NumberFormat));
        }

        private IDistributionStatistics _Statistics;
        public IDistributionStatistics Statistics
        {
            get => _Statistics;
            set => this.MutateAndNotify(ref _Statistics, value, RaisePropertyChanged, nameof(Statistics));
        }
   
        /// <summary>
        /// Setting Data does not recompute Statistics, so the two match only if whoever sets them
        /// assigns both.
        /// </summary>
        private double[] _Data;
        public double[] Data
        {
            get => _Data;
            set => this.MutateAndNotify(ref _Data, value, RaisePropertyChanged, nameof(Data));
        }

        private PropertyStatus _PropertyStatus;
        public PropertyStatus PropertyStatus
        {
            get => _PropertyStatus;
            set => this.MutateAndNotify(ref _PropertyStatus, value, RaisePropertyChanged, nameof(PropertyStatus));
        }

        private string _DistributionShape;
        public string DistributionShape
        {
            get => _DistributionShape;
            set
            {
                this.MutateAndNotify(ref _DistributionShape, value, RaisePropertyChanged, nameof(DistributionShape));
                // Setting the shape also recomputes IsInput and notifies for it. Empty or
                // whitespace-only text counts as no shape, so both "" and "  " make IsInput false.
                this.MutateAndNotify(ref _IsInput, !string.IsNullOrWhiteSpace(value), RaisePropertyChanged, nameof(IsInput));
            }
        }

        /// <summary>
        /// Has no setter, so the DistributionShape setter is the only place it is written.
        /// </summary>
        private bool _IsInput;
        public bool IsInput
        {
            get => _IsInput;
        }


        private bool _MeanOverride;
        public bool MeanOverride
        {
            get => _MeanOverride;
            set => this.MutateAndNotify(ref _MeanOverride, value, RaisePropertyChanged, nameof(MeanOverride));
        }

        /// <summary>
        /// A plain auto-property, so changing it raises no PropertyChanged and bindings to it do
        /// not refresh.
        /// </summary>
        public string CorrelString { get; set; }
       

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Builds a fresh delegate on each read. The delegate looks up PropertyChanged only when it
        /// is invoked, so handlers attached after it was created still receive events. With no
        /// handlers attached the call does nothing.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        { get { return new Action<PropertyChangedEventArgs>((args) => PropertyChanged?.Invoke(this, args)); } }

        /// <summary>
        /// Leaves Statistics and every string null and IsInput false; Copy starts from this state
        /// and then assigns the properties.
        /// </summary>
        public ResultStatisticsModel()
        {
        }

        /// <summary>
        /// A null stats argument is replaced by an empty DistributionStatistics, so rows built here
        /// never hold a null Statistics. Assigning DistributionShape also sets IsInput from the
        /// shape argument, and the default "" gives a non-input row.
        /// </summary>
        public ResultStatisticsModel(string key = "", string name = "", string unit = "", string category = "", string numberFormat = "N1", IDistributionStatistics stats = null, PropertyStatus propertyStatus = PropertyStatus.unused, string shape = "", bool hideEmpty = false, bool meanOverride = false, string correlString = null) 
        {
            Key = key;
            Name = name;
            Unit = unit;
            Category = category;
            NumberFormat = numberFormat;
            Statistics = stats ?? new DistributionStatistics();
            PropertyStatus = propertyStatus;
            DistributionShape = shape;
            MeanOverride = meanOverride;
            CorrelString = correlString;
        }

        /// <summary>
        /// The same as the constructor above, without a status or shape. Here the row always starts
        /// as a non-input with PropertyStatus.unused.
        /// </summary>
        public ResultStatisticsModel(string key = "", string name = "", string unit = "", string category = "", string numberFormat = "N1", IDistributionStatistics stats = null, bool hideEmpty = false, bool meanOverride = false, string correlString = null)
        {
            Key = key;
            Name = name;
            Unit = unit;
            Category = category;
            NumberFormat = numberFormat;
            Statistics = stats ?? new DistributionStatistics();
            PropertyStatus = PropertyStatus.unused;
            DistributionShape = "";
            MeanOverride = meanOverride;
            CorrelString = correlString;
        }

        /// <summary>
        /// Create a new instance of ResultStatisticsModel from existing instance
        /// </summary>
        public ResultStatisticsModel Copy()
            => new ResultStatisticsModel()
            {
                LongDescription = LongDescription,
                Name = Name,
                Key = Key,
                Unit = Unit,
                Category = Category,
                NumberFormat = NumberFormat,
                ToolTip = ToolTip,
                Data = Data,
                CorrelString = CorrelString,
                Statistics = Statistics,
                PropertyStatus = PropertyStatus,
                DistributionShape = DistributionShape,
                MeanOverride = MeanOverride
            };
    }
}
