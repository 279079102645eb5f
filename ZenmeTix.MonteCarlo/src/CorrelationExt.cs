/*
 * Extension methods that switch parameters of an ICorrelation on or off and query its parameters
 * by data path or code name. Each checks the correlation with ArgumentNotNull before touching
 * Parameters.
 */
using System.Linq;
using System.Numerics;
using System.Reactive.Linq;
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ZenmeTix.Helpers.Ensure;

namespace ZenmeTix.MonteCarlo
{
    public static class CorrelationExt
    {
        /// <summary>
        /// Only the first parameter with an equal DataPath changes; an unknown path is ignored.
        /// </summary>
        public static void ActivateParameter(this ICorrelation correl, DataPath dataPath)
        {
            ArgumentNotNull(correl, nameof(correl));
            var param = correl.Parameters.Find(x => x.DataPath == dataPath);
            if (param != null) param.IsActive = true;
        }

        /// <summary>
        /// Uses the same lookup as ActivateParameter; no match leaves everything as it is.
        /// </summary>
        public static void DectivateParameter(this ICorrelation correl, DataPath dataPath)
        {
            ArgumentNotNull(correl, nameof(correl));
            var param = correl.Parameters.Find(x => x.DataPath == dataPath);
            if(param != null) param.IsActive = false;
        }

        /// <summary>
        /// IsActive decides which parameters CorrelatedVariables keeps when it builds its working
        /// correlation.
        /// </summary>
        public static void ActivateAllParameters(this ICorrelation correlation)
        {
            ArgumentNotNull(correlation, nameof(correlation));
            correlation.Parameters.ForEach(x => x.IsActive = true);
        }

        public static void DeactivateAllParameters(this ICorrelation correlation)
        {
            ArgumentNotNull(correlation, nameof(correlation));
            correlation.Parameters.ForEach(x => x.IsActive = false);
        }

        public static bool ContainsDataPath(this ICorrelation correlation, DataPath dataPath)
        {
            ArgumentNotNull(correlation, nameof(correlation));
            return correlation.Parameters.Any(x => x.DataPath.Equals(dataPath));
        }

        public static bool ContainsCodeName(this ICorrelation correlation, string codeName)
        {
            ArgumentNotNull(correlation, nameof(correlation));
            // Code names match case-insensitively, whereas ContainsDataPath relies on
            // DataPath.Equals.
            return correlation.Parameters.Any(x => x.CodeName.Equals(codeName, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
