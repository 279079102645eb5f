using ZenmeTix.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;

namespace ZenmeTix.Volumetrics.Models
{
    public class ProspectData : IProspectData
    {
        /// <summary>
        /// Initializes all the data in the prospect
        /// </summary>
        /// <param name="name">The name of the prospect.</param>
        /// <param name="referenceDate">The reference date.</param>
        /// <param name="appConfig">The application configuration.</param>
        /// <returns>The new prospect data.</returns>
        public static IProspectData CreateDefault(string name = "New Prospect", 
            DateTime? referenceDate = null, IAppConfig appConfig = null)
        {
            // Get app config if not provided
            appConfig = appConfig ?? App.Current.Config;

            // Initialize prospect
            var prospecData = new ProspectData();
            prospecData.Metadata.Name = name;
            prospecData.Date = referenceDate ?? DateTime.Now;

            // Add default products
            prospecData.Products.AddRange(ZenmeTix.Products.DefaultProductList);

            // Add universal default shared chance
            prospecData.SharedChance = appConfig.SharedChanceTemplates["Universal"];

            return prospecData;
        }

        #region Model stuff

        /// <summary>
        /// Initializes a new instance of the <see cref="ProspectData"/> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="zones">The zones.</param>
        public ProspectData(IZoneCollection zones = null, IProspectMetadata metadata = null, IProductList products = null, INoteCollection notes =null)
        {
            // Set zones
            this.Zones = zones ?? new ZoneCollection();

            // Set metadata
            this.Metadata = metadata ?? new ProspectMetadata();

            // Set products
            this.Products = products ?? new ProductList();

            // Set notes
            this.Notes = notes ?? new NoteCollection();
        }

        #endregion

        /// <summary>
        /// Get Prospect Stratigraphic Levels Data
        /// </summary>
        /// <value>
        /// The StratigraphicLevelDataClassList
        /// </value>
        public List<StratigraphicLevelModel> StratigraphicLevels { get; set; } = new List<StratigraphicLevelModel>();

        /// <summary>
        /// Gets or sets the output prospect segment data class list.
        /// </summary>
        /// <value>
        /// The output prospect segment data class list.
        /// </value>
        public List<ProspectSegmentModel> ProspectSegments { get; set; } = new List<ProspectSegmentModel>();

        /// <summary>
        /// Gets or sets the output well data class list.
        /// </summary>
        /// <value>
        /// The output well data class list.
        /// </value>
        public List<WellModel> Wells { get; set; } = new List<WellModel>();

        /// <summary>
        /// Gets or sets the prospect text inputs data.
        /// </summary>
        /// <value>
        /// The prospect text inputs data.
        /// </value>
        public ProspectTextInputsModel ProspectTextInputs { get; set; } = new ProspectTextInputsModel();

        /// <summary>
        /// Gets or sets the shared chance.
        /// </summary>
        /// <value>
        /// The shared chance.
        /// </value>
        public AggregateChance<AggregateChance<SimpleChance>> SharedChance { get; set; } = new AggregateChance<AggregateChance<SimpleChance>>();

        /// <summary>
        /// Get or sets Prospect Portfolio RA Data
        /// </summary>
        public ProspectPortfolioRAData PortfolioRAData { get; set; } = new ProspectPortfolioRAData();
        
        /// <summary>
        /// Get or sets Prospect Apprasical data
        /// </summary>
        public ProspectAppraData AppraData { get; set; } = new ProspectAppraData();
        
        /// <summary>
        /// Gets the zones of the prospect.
        /// </summary>
        public IZoneCollection Zones { get; }

        /// <summary>
        /// Gets the books prospect section's zone categories.
        /// </summary>
        IBookCollection<IZone> IPortfolioData<IZone>.Books => Zones;

        /// <summary>
        /// Gets the books prospect section's zone categories.
        /// </summary>
        IEnumerable<IBook> IPortfolioData.Books => Zones;

        /// <summary>
        /// Gets the metadata for the investigation.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects)]
        public IProspectMetadata Metadata { get; }

        /// <summary>
        /// Gets the metadata for the investigation.
        /// </summary>
        IPortfolioMetadata IPortfolioData<IZone>.Metadata => Metadata;

        /// <summary>
        /// Gets the metadata for the prospect.
        /// </summary>
        IProspectMetadata IProspectData.Metadata => Metadata;

        /// <summary>
        /// Gets or sets the date and time the project was created or refreshed. 
        /// Set by the user and used by the EUR Risking Process. 
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets the product collection
        /// </summary>
        public IProductList Products { get; }

        /// <summary>
        /// Gets or sets Prospect dependence factor
        /// </summary>
        public double DependenceValue { get; set; }

        /// <summary>
        /// Gets or sets Prospect chance dependence model
        /// </summary>
        public ChanceDependence ProspectChanceDependence { get; set; }

        /// <summary>
        /// Gets or sets Prospect component dependence factors
        /// </summary>
        public List<double> ComponentDependenceValues { get; set; }

        /// <summary>
        /// Gets or sets Prospect component dependence values
        /// </summary>
        public List<double> ComponentDependenceResults { get; set; }

        /// <summary>
        /// Get or sets Prospect ComponentImpliedSharedChance
        /// </summary>
        public double ComponentImpliedSharedChance { get; set; }

        /// <summary>
        /// Get or sets Prospect Variable Chance Dependence
        /// </summary>
        public double ProspectVariableChanceDependence { get; set; }

        /// <summary>
        /// Get or sets Prospect Aggregate Chance
        /// </summary>
        public double ProspectAggregateChance { get; set; }

        /// <summary>
        /// Get or sets Gambler's ruin number of trials
        /// </summary>
        public double NumberOfGamblersRuinTrials { get; set; }

        /// <summary>
        /// The collection of application notes
        /// </summary>
        public INoteCollection Notes { get; }

        /// <summary>
        /// Creates a copy of this object that has the property values of this 
        /// instance.  
        /// </summary>
        /// <returns>The new instance of the object.</returns>
        public IProspectData Copy()
        {
            // Create new collection
            var prospectData = new ProspectData(this.Zones.Copy(), this.Metadata.Copy(), this.Products, this.Notes.Copy())
            {
                // Copy prospect lists
                StratigraphicLevels = this.StratigraphicLevels,
                ProspectSegments = this.ProspectSegments,
                Wells = this.Wells,

                // Copy prospect text inputs
                ProspectTextInputs = this.ProspectTextInputs.Copy(),

                // Copy data for prospect
                SharedChance = this.SharedChance.Copy(),
                ProspectAggregateChance = this.ProspectAggregateChance,
                DependenceValue = this.DependenceValue,
                ProspectChanceDependence = this.ProspectChanceDependence,
                ComponentDependenceValues = this.ComponentDependenceValues?.ToList() ?? new List<double>(),
                ComponentDependenceResults = this.ComponentDependenceResults?.ToList() ?? new List<double>(),
                ComponentImpliedSharedChance = this.ComponentImpliedSharedChance,
                ProspectVariableChanceDependence = this.ProspectVariableChanceDependence,
                NumberOfGamblersRuinTrials = this.NumberOfGamblersRuinTrials,
                PortfolioRAData = this.PortfolioRAData,
                AppraData = this.AppraData,
                Date = this.Date
            };

            // Return the collection
            return prospectData;
        }

        /// <summary>        
        /// Creates our copy for the interface.
        /// </summary>
        /// <returns>The new instance of the object.</returns>
        IPortfolioData<IZone> ICopiesByValue<IPortfolioData<IZone>>.Copy()
        {
            return Copy();
        }

        /// <summary>
        /// Validates the collection.  Always passes for now.
        /// </summary>
        public ValidationResult Validate()
        {
            return ValidationResult.Successful;
        }
    }
}
