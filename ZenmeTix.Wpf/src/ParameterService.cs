/*
 * Keeps parameter data in a dictionary keyed by CodeName. A lookup resolves either by that name or
 * by matching a data path against each stored DataPathPattern, using a comparer that can be
 * replaced. The static CurrentMutable instance is the shared service, and Current returns that
 * same object through the read-only interface, so assigning CurrentMutable also changes Current.
 */
using System.Collections.Generic;
using System.Linq;

using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf
{
    public class ParameterService : IMutableParameterService, IReadOnlyParameterService
    {
        public static IReadOnlyParameterService Current
        {
            get { return CurrentMutable; }
        }

        public virtual string GetDataPath(string codeName, params object[] args)
        {
            var (found, info) = TryGetInfo(codeName);

            if(!found)
            {
                return string.Empty;
            }

            // The pattern's numbered placeholders are filled from args, so a pattern
            // "Items[{0}].Value" with args 2 gives "Items[2].Value". An unknown name gives an
            // empty string instead.
            return string.Format(info.DataPathPattern, args);
        }

        public virtual (bool, IParameterInfo) TryGetInfo(string codeNameOrDataPath)
        {
            IParameterInfo info;
            if(_parametersByCodeName.TryGetValue(codeNameOrDataPath, out info))
            {
                return (true, info);
            }

            // When the exact key misses, each stored pattern is compared with the input as a
            // DataPath, and the first match in the dictionary's enumeration order is returned.
            var matches = _parametersByCodeName.Values
                                               .Where(x => DataPathPatternEqualityComparer.Equals((DataPath)x.DataPathPattern, (DataPath)codeNameOrDataPath))
                                               .ToList();

            if(matches.Count > 0)
            {
                return (true, matches[0]);
            }

            return (false, ParameterInfo.NotFound);
        }

        public virtual void AddOrReplace(IParameterInfo info)
        {
            // The indexer overwrites any entry that already has the same CodeName, so adding twice
            // keeps only the later info.
            _parametersByCodeName[info.CodeName] = info;
        }

        protected readonly Dictionary<string, IParameterInfo> _parametersByCodeName = new Dictionary<string, IParameterInfo>();

        public IDataPathPrettifier DataPathPrettifier { get; set; } = new PassThroughDataPathPrettifier();

        public IEqualityComparer<DataPath> DataPathPatternEqualityComparer { get; set; } = new DataPathPropertyNameEqualityComparer();

        public static IMutableParameterService CurrentMutable { get; set; } = new ParameterService();
    }
}
