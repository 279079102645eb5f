using System;
using System.ComponentModel;

using ZenmeTix.Annotations;
using ZenmeTix.Extensions;

using Newtonsoft.Json;

namespace ZenmeTix
{
    #region ABC

    /// <summary>
    /// Implements most of the metadata interface and provides
    /// a constructor. Primarily included to provide a
    /// way to build portfolio layers on top of existing providers
    /// through the composite decorator pattern.
    /// </summary>
    public abstract class PortfolioMetadataBase : IPortfolioMetadata
    {
        private string _Name;
        private string _AnalystName;
        private string _Description;

        /// <inheritdoc />
        [JsonProperty]
        public abstract string AppVersion { get; }

        /// <summary>
        /// Metadata may be null. The text fields then start as empty strings. Passing uniqueId and
        /// creationDate keeps an existing identity; otherwise a new Guid and the current UTC time
        /// are used.
        /// </summary>
        protected PortfolioMetadataBase(IPortfolioMetadata metadata, Guid? uniqueId = null, DateTime? creationDate = null)
        {
            // Try to initialize as much as possible from an existing metadata object.
            Name = metadata?.Name ?? string.Empty;
            AnalystName = metadata?.AnalystName ?? string.Empty;
            Description = metadata?.Description ?? string.Empty;

            // Make the identification info.
            UniqueId = uniqueId ?? Guid.NewGuid();
            // Stored in UTC, not local time.
            CreationDate = creationDate ?? DateTime.UtcNow;
        }

        /// <inheritdoc />
        [Anonymize]
        [JsonProperty]
        public string Name
        {
            get => _Name;
            set => this.MutateAndNotify(ref _Name, value, RaisePropertyChanged);
        }

        /// <inheritdoc />
        [Anonymize]
        [JsonProperty]
        public string AnalystName
        {
            get => _AnalystName;
            set => this.MutateAndNotify(ref _AnalystName, value, RaisePropertyChanged);
        }

        /// <inheritdoc />
        [Anonymize]
        [JsonProperty]
        public string Description
        {
            get => _Description;
            set => this.MutateAndNotify(ref _Description, value, RaisePropertyChanged);
        }

        /// <inheritdoc />
        [JsonProperty]
        public DateTime CreationDate { get; private set; }

        /// <inheritdoc />
        [JsonProperty]
        public Guid UniqueId { get; private set; }

        /// <inheritdoc />
        public void RegenerateUniqueId()
        {
            // UniqueId is an auto-property, so regenerating it raises no PropertyChanged. The
            // private setters still let Json.NET restore both values.
            UniqueId = Guid.NewGuid();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged =>
            args => PropertyChanged?.Invoke(this, args);
    }

    #endregion
}
