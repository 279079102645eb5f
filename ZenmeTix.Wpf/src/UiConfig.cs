/*
 * Holds user-interface preferences that are serialized with Newtonsoft.Json, writing enum values
 * as their names rather than numbers. Every enum setter passes its backing field, the new value
 * and RaisePropertyChanged to MutateAndNotify, which is the only path to PropertyChanged here.
 * That is how views bound to these settings learn of changes. UiAliases carries the display words
 * for books and portfolios and raises no notifications of its own.
 */
using System.ComponentModel;
using ZenmeTix.Wpf.Controls;
using Newtonsoft.Json;
using ZenmeTix.Extensions;
using Newtonsoft.Json.Converters;
using System.Windows;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf
{
    public class UiConfig : INotifyPropertyChanged
    {
        #region Properties

        private DistributionParameterViewType _DistributionParameterViewType;
        /// <summary>
        /// StringEnumConverter writes the member name. A saved file therefore survives reordering
        /// of the enum, but renaming a member makes older files fail to map.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DistributionParameterViewType DistributionParameterViewType
        {
            get { return _DistributionParameterViewType; }
            set
            {
                // The field is passed by ref so that MutateAndNotify can assign it before calling
                // RaisePropertyChanged.
                this.MutateAndNotify(ref _DistributionParameterViewType, value, RaisePropertyChanged);
            }
        }

        private DistributionLimitOptions _LimitsAutoCalculationOption;
        [JsonConverter(typeof(StringEnumConverter))]
        public DistributionLimitOptions DistributionLimitsAutoCalculationOption
        {
            get { return _LimitsAutoCalculationOption; }
            set
            {
                this.MutateAndNotify(ref _LimitsAutoCalculationOption, value, RaisePropertyChanged);
            }
        }

        private CurrentInputAutoUpdateOptions _CurrentInputAutoUpdateOption;
        [JsonConverter(typeof(StringEnumConverter))]
        public CurrentInputAutoUpdateOptions CurrentInputAutoUpdateOption
        {
            get { return _CurrentInputAutoUpdateOption; }
            set
            {
                this.MutateAndNotify(ref _CurrentInputAutoUpdateOption, value, RaisePropertyChanged);
            }
        }

        private MeanCalculationMethod _WindowedPercentileFilter_MeanCalculationMethod;
        [JsonConverter(typeof(StringEnumConverter))]
        public MeanCalculationMethod WindowedPercentileFilter_MeanCalculationMethod
        {
            get { return _WindowedPercentileFilter_MeanCalculationMethod; }
            set
            {
                this.MutateAndNotify(ref _WindowedPercentileFilter_MeanCalculationMethod, value, RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Starts as Collapsed; the other enum fields start at their enum's zero value.
        /// </summary>
        private Visibility _DistributionPopout_StDevVisibility = Visibility.Collapsed;
        [JsonConverter(typeof(StringEnumConverter))]
        public Visibility DistributionPopout_StDevVisibility
        {
            get => _DistributionPopout_StDevVisibility;
            set
            {
                this.MutateAndNotify(ref _DistributionPopout_StDevVisibility, value, RaisePropertyChanged);
            }
        }

        /// <summary>
        /// There is no setter, so on deserialization Newtonsoft fills the existing UiAliases
        /// instance in place. Changing an alias raises no PropertyChanged, because UiAliases does
        /// not implement INotifyPropertyChanged.
        /// </summary>
        [JsonProperty]
        public UiAliases Aliases { get; } = new UiAliases();
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each read builds a new delegate that reads PropertyChanged only when invoked. Handlers
        /// added later are still reached, and with no subscribers the call does nothing.
        /// </summary>
        protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged =>
            (PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
        #endregion

    }

    /// <summary>
    /// Each default is a singular and plural pair; a loaded config may replace any of the four
    /// strings independently.
    /// </summary>
    public class UiAliases
    {
        public string Book { get; set; } = "Book";
        public string Books { get; set; } = "Books";

        public string Portfolio { get; set; } = "Portfolio";
        public string Portfolios { get; set; } = "Portfolios";
    }
}
