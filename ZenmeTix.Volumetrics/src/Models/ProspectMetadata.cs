using ZenmeTix.Utility;
using Newtonsoft.Json;
using System;

namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// The metadata for a prospect.
    /// </summary>
    public class ProspectMetadata : PortfolioMetadataBase, IProspectMetadata
    {
        #region Fields
        private string _AppVersion;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the ProspectMetadata class
        /// </summary>
        public ProspectMetadata() : this(null, null, null)
        {
        }
        /// <summary>
        /// Instantiates a new instance of the PropspectMetadata class.
        /// </summary>
        public ProspectMetadata(IProspectMetadata metadata, Guid? uniqueID, DateTime? creationDate)
            : base(metadata, uniqueID, creationDate)
        {
        }
        #endregion

        /// <summary>
        /// The application version that the prospect was updated with last.
        /// </summary>
        [JsonProperty]
        public override string AppVersion
        {
            get
            {
                // If no version has been set, use the version of the running
                // application.
                if (_AppVersion == null)
                {
                    _AppVersion = App.Current.AppVersion;
                }

                return _AppVersion;
            }
        }

        /// <summary>
        /// Sets the version of the app that was used to generate the investigation 
        /// to the specified value.
        /// </summary>
        /// <param name="version">The version to use.</param>
        public void SetAppVersion(string version)
        {
            _AppVersion = version;
        }

        /// <summary>
        /// Creates a copy of this object that has the property values of this 
        /// instance.
        /// </summary>
        /// <returns>The new instance of the object.</returns>
        public IProspectMetadata Copy()
        {
            return new ProspectMetadata(this, UniqueId, CreationDate);
        }
    }
}
