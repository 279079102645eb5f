/*
 * Extends the read-only parameter service with settable data path formatting and pattern
 * comparison, and with a way to add or replace parameter metadata. That metadata, described by
 * IParameterInfo, covers the names, description, data path pattern, number format and unit.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq.Expressions;


using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf
{
    public interface IMutableParameterService : IReadOnlyParameterService
    {
        IDataPathPrettifier DataPathPrettifier { get; set; }
        IEqualityComparer<DataPath> DataPathPatternEqualityComparer { get; set; }
        void AddOrReplace(IParameterInfo info);
    }

    public interface IParameterInfo
    {
        string CodeName { get; }
        string DisplayName { get; }
        string ShortDisplayName { get; }
        string Description { get; }
        string DataPathPattern { get; }
        string NumberFormat { get; }
        UnitOfMeasurement UnitOfMeasurement { get; }
    }

    public interface IDataPathPrettifier
    {
        string Prettify(string dataPath);
    }
}
