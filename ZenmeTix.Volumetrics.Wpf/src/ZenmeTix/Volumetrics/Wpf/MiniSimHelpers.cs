using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using System.Linq;

namespace ZenmeTix.Volumetrics.Wpf
{
    public static class MiniSimHelpers
    {
        public static ICorrelationList Subset(this ICorrelationList correlations,
            string subsetPath,
            string newRoot = "x")
        {
            // A blank subset path yields an empty list rather than every correlation.
            if (string.IsNullOrWhiteSpace(subsetPath))
                return new CorrelationList();

            // A correlation is kept only when every one of its parameters lies under the subset
            // path; the separator is required, so a sibling whose name merely begins the same is
            // not taken.
            var correlationMatch = correlations
                .Where(corr => corr.Parameters.All(x => x.DataPath.ToString().StartsWith(subsetPath + ".")))
                .Select(x => x.Copy())
                .ToList();

            // The copies are renamed, so the input list keeps its original paths.
            if (!string.IsNullOrWhiteSpace(newRoot))
            {
                foreach (var corr in correlationMatch)
                    for (var index = 0; index < corr.Parameters.Count; index++)
                        corr.Parameters[index].DataPath = corr.Parameters[index].DataPath.Replace(subsetPath, newRoot);
            }

            // Always a new list, even when nothing matches.
            var output = new CorrelationList();
            output.AddRange(correlationMatch);
            return output;
        }
    }
}
