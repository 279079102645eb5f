/*
 * Matches DataPaths segment by segment, letting "<%...%>" templates in indexes and query values
 * stand for any concrete value. Structure must agree exactly: property name, protocol, segment
 * count, segment names and whether each segment is indexed. Hashing uses only the property name,
 * which every equal pair shares.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.MonteCarlo
{
    public class DataPathFuzzyEqualityComparer : EqualityComparer<DataPath>
    {
        public DataPathFuzzyEqualityComparer() : base()
        {
        }

        public override bool Equals(DataPath x, DataPath y)
        {
            // The last segment, index included, must match exactly here, before the template rules
            // below apply.
            if (x.PropertyName != y.PropertyName)
                return false;

            if (x.Protocol != y.Protocol)
                return false;

            string[] xSplitPath = x.Split();
            string[] ySplitPath = y.Split();

            if (xSplitPath.Length != ySplitPath.Length)
                return false;

            // E.g. "x.Data.Items[<%i%>].Rate" equals "x.Data.Items[3].Rate" but not
            // "x.Data.Items.Rate", where only one side is indexed.
            for (int i = 0; i < xSplitPath.Length; i++)
            {
                var (xPropertyName, xIndex) = splitIndexAndNameFromPart(xSplitPath[i]);
                bool xIsIndexed = !string.IsNullOrWhiteSpace(xIndex);

                var (yPropertyName, yIndex) = splitIndexAndNameFromPart(ySplitPath[i]);
                bool yIsIndexed = !string.IsNullOrWhiteSpace(yIndex);

                if (xPropertyName != yPropertyName)
                    return false;

                if (xIsIndexed != yIsIndexed)
                    return false;

                // By this point both sides are indexed or neither is; a template on either side
                // accepts any index.
                if (xIsIndexed && !isTemplated(xIndex) && !isTemplated(yIndex) && xIndex != yIndex)
                    return false;
            }

            /* Check query match.
             * Querys that don't exist on both paths pass. */
            var xQueryDetails = x.QueryDetails;
            var yQueryDetails = y.QueryDetails;
            // Only keys present in both queries are compared, so "?unit=m" and "?scale=2" match,
            // while "?unit=m" and "?unit=s" do not.
            foreach (var (xKey, xValue) in xQueryDetails)
            {
                bool xValueIsTemplated = isTemplated(xValue);

                if (yQueryDetails.TryGetValue(xKey, out string yValue))
                {
                    bool yValueIsTamplated = isTemplated(yValue);

                    if (!xValueIsTemplated && !yValueIsTamplated && xValue != yValue)
                        return false;
                }
            }

            return true;
        }

        public override int GetHashCode(DataPath obj)
        {
            return obj.PropertyName.GetHashCode();
        }

        #region Private Methods

        internal static (string, string) splitIndexAndNameFromPart(string pathPart)
        {
            string propName = pathPart;
            string indexStr = string.Empty;
            // "Items[2]" splits to ("Items","2"); a part with no ']' returns itself with an empty
            // index, and "Items[]" also yields an empty index, so it counts as unindexed.
            if (pathPart.Contains(DataPath.IndexPostfix))
            {
                // Logic with index property named path part parsing

                int indexOfPrefix = pathPart.IndexOf(DataPath.IndexPrefix);
                int indexOfPostfix = pathPart.IndexOf(DataPath.IndexPostfix);

                indexStr = pathPart.Substring(indexOfPrefix + 1, indexOfPostfix - indexOfPrefix - 1);
                propName = pathPart.Substring(0, indexOfPrefix);
            }

            return (propName, indexStr);
        }

        private bool isTemplated(string queryValue)
        {
            return queryValue.StartsWith(TemplatePrefix) && queryValue.EndsWith(TemplatePostfix);
        }

        #endregion

        #region Privates

        private readonly string TemplatePrefix = "<%";
        private readonly string TemplatePostfix = "%>";

        #endregion
    }
}
