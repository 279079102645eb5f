/*
 * Abstract base for portfolio configuration that holds the aggregation option, writes it to JSON
 * by enum name, and raises PropertyChanged when it is set.
 */
using System;
using System.ComponentModel;

using ZenmeTix.Annotations;
using ZenmeTix.Extensions;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenmeTix
{
    public abstract class PortfolioConfig : IPortfolioConfig
    {
        private AggregationOptions _AggregationOption;

        /// <summary>
        /// Gets or sets the way that this analysis is to be aggregated.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AggregationOptions AggregationOption
        {
            get => _AggregationOption;
            // The setter goes through MutateAndNotify with RaisePropertyChanged, which invokes
            // PropertyChanged with this object as sender.
            set => this.MutateAndNotify(ref _AggregationOption, value, RaisePropertyChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged =>
            args => PropertyChanged?.Invoke(this, args);
    }
}
