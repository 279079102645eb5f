using System.Linq;

namespace ZenmeTix.MonteCarlo.Distributions
{
    /// <summary>
    /// Carries the values of one set of distribution parameters over to another set, e.g. when the
    /// distribution type of an input is changed.
    /// </summary>
    public static class TransferHelpers
    {
        /// <summary>
        /// Every value of the source that the target has under the same name and type (Value1,
        /// Percentile2, Minimum, Maximum ...) is set on the target; the rest of the target is kept.
        /// </summary>
        public static void TransferTo(this IDistributionParameters source, IDistributionParameters target)
        {
            if (source == null || target == null)
            {
                return;
            }

            var sourceProperties = source.GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && (p.PropertyType == typeof(double) || p.PropertyType == typeof(int)))
                .ToDictionary(p => p.Name);

            foreach (var targetProperty in target.GetType().GetProperties()
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0))
            {
                if (sourceProperties.TryGetValue(targetProperty.Name, out var sourceProperty)
                    && sourceProperty.PropertyType == targetProperty.PropertyType)
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
                }
            }
        }
    }
}
