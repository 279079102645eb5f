using System;
using System.ComponentModel;
using System.Linq;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// A Prospect is the "assessment case" - an entire document. A Prospect consists of multiple "Zones" - just as a house consists of multiple rooms.
    /// All of the work is usually performed at the level of a "Zone", and then Prospects are composed of Zones according to rules.
    /// Prospects can then be composed into Portfolios.
    /// </summary>
    public class Prospect : MonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>, IProspect
    {
        /// <summary>
        /// When no appConfig is given, it is taken from the running application, which must then be
        /// a ZenmeTix.App&lt;IProspect, IAppConfig&gt;.
        /// </summary>
        public static Prospect CreateDefault(string name = "New Prospect", DateTime? referenceDate = null, IAppConfig appConfig = null)
        {
            appConfig = appConfig ?? App.Current.Config;
            return new Prospect(ProspectData.CreateDefault(name, referenceDate, appConfig));
        }

        public Prospect(IProspectData data = null, IProspectConfig config = null, IDistributionMap distributions = null, ICorrelationList correlations = null, IProspectResult results = null)
            : base(distributions, correlations)
        {
            this.Data = data ?? new ProspectData();
            this.Config = config ?? new ProspectConfig();
            // The default result is built from this prospect, so it is wired to it from the start.
            this.Results = results ?? new ProspectResult(this);
        }

        public void ResetResults()
        {
            this.Results = new ProspectResult(this);
        }

        public Prospect Copy()
        {
            // Correlations are passed by reference, while data, config, distributions and results
            // are copied.
            var copy = new Prospect((IProspectData)this.Data.Copy(), this.Config.Copy(), this.Distributions.Copy(), this.Correlations, this.Results.Copy());
            copy.Path = this.Path;

            // Basic means like MixedModel, Correlations, etc. are reference types and can be copied by reference because they are immutable

            // "Zone" type contains intrinsically a "Prospect" property by composition - so zones must be copied individually to avoid unexpected side effects
            // Ideally we would loop over IHasPortfolio to cover all cases like this because it is "part of the whole" not a "related artifact" in OOP terms
            foreach (var zone in copy.Data.Zones)
            {
                zone.SetProspect(copy);
                // Each copied zone looks up its colour through SourceUid in the source zones, so
                // every copied zone must map back to an existing source.
                zone.ColorHex = this.Data.Zones[zone.SourceUid].ColorHex;
            }
            copy.Results.Prospect = copy;
            foreach (var zoneResult in copy.Results.ZoneResults)
            {
                // Each zone result is rebound to the copied zone with the same SourceUid. When no
                // such zone exists it is bound to null.
                zoneResult.SetZone(copy.Data.Zones.Where(x => x.SourceUid == zoneResult.SourceUid).FirstOrDefault());
            }
            return copy;
        }

        IProspect ICopiesByValue<IProspect>.Copy()
        {
            return this.Copy();
        }

        /// <summary>
        /// A copy whose metadata text marked [Anonymize] is emptied.
        /// </summary>
        public override IPortfolio Anonymize()
        {
            var copy = this.Copy();
            var metadata = copy.Data.Metadata;
            foreach (var property in metadata.GetType().GetProperties()
                .Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.IsDefined(typeof(ZenmeTix.Annotations.AnonymizeAttribute), true)))
            {
                property.SetValue(metadata, string.Empty);
            }
            return copy;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected      Action<PropertyChangedEventArgs> RaisePropertyChanged { get { return args => this.PropertyChanged?.Invoke(this, args); } }
    }
}
