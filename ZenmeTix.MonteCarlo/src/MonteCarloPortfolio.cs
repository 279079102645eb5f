/*
 * Base class for persisted Monte Carlo portfolios that hold data, configuration, a distribution
 * map and correlations, while results stay in memory only. Null distributions or correlations
 * passed to the constructor are replaced by empty collections, and both properties are get-only,
 * so they are never null afterwards. TrySaveToDisk writes the whole object as JSON, honouring the
 * JsonIgnore and JsonProperty attributes on its members.
 */
using System;
using System.IO;

using ZenmeTix.Json;

using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
   public abstract class MonteCarloPortfolio<TData, TResults, TConfig, TBook, TBookResult>
      : IMonteCarloPortfolio<TData, TResults, TConfig, TBook, TBookResult>
      where TData : IPortfolioData<TBook>
      where TResults : IPortfolioResult<TBookResult>
      where TConfig : IMonteCarloPortfolioConfig
      where TBook : IBook
      where TBookResult : IBookResult
   {
      public abstract IPortfolio Anonymize();

      protected MonteCarloPortfolio(IDistributionMap distributions, ICorrelationList correlations)
      {
         Distributions = distributions ?? new DistributionMap();
         Correlations = correlations ?? new CorrelationList();
         // Each instance gets a new identity; Uid is not serialized, so it is not carried through
         // a save.
         Uid = Guid.NewGuid();
      }

      [JsonIgnore]
      public Guid Uid { get; }

      [JsonIgnore]
      public string Path { get; set; }

      /// <summary>
      /// Type names are written for Data and Config, so the concrete runtime types behind the
      /// generic declarations are recorded in the JSON.
      /// </summary>
      [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
      public TData Data { get; protected set; }

      IPortfolioData IPortfolio.Data => Data;

      [JsonIgnore]
      public TResults Results { get; set; }

      [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
      public TConfig Config { get; set; }

      IPortfolioConfig IPortfolio.Config => Config;

      IMonteCarloPortfolioConfig IMonteCarloPortfolio.Config => Config;

      [JsonProperty]
      public IDistributionMap Distributions { get; }

      [JsonProperty]
      public ICorrelationList Correlations { get; }

      public virtual bool TrySaveToDisk(string path = null, JsonSerializer serializer = null)
      {
         try
         {
            // Settings come from the given serializer, otherwise from the application's
            // serializer, otherwise plain defaults; converters are kept in both of the first two
            // cases.
            var settings = (serializer != null ? JsonSerializerExtensions.Settings(serializer, JsonSerializerExtensions.ShouldKeepConverters.Yes) : null)
               ?? JsonSerializerExtensions.Settings(_LognormalApp.Current.Serializer, JsonSerializerExtensions.ShouldKeepConverters.Yes)
               ?? new JsonSerializerSettings();

            var json = JsonConvert.SerializeObject(this, settings);

            // The path argument takes precedence over Path; any failure, including a null target
            // path or an IO error, returns false instead of throwing.
            File.WriteAllText(path ?? Path, json);

            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }
   }
}
