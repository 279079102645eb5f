/*
 * Describes one entry in a results selector: either the prospect aggregate or a single zone,
 * identified by a nullable zone Guid. The display name is not stored; it is computed on each read
 * by passing ZoneGuid to NameProvider.
 */
using ReactiveUI;
using System;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public class ResultsSelectionViewModel
    {
        /// <summary>
        /// Each read creates a new instance with a null ZoneGuid and a fixed name.
        /// </summary>
        public static ResultsSelectionViewModel ProspectAggregate
        {
            get =>
                new ResultsSelectionViewModel
                {
                    NameProvider = _ => "Prospect Aggregate",
                    ZoneGuid = null,
                    Type = ResultsSelectionType.ProspectAggregate
                };
        }

        // Constructor
        public ResultsSelectionViewModel()
        {
        }

        public ResultsSelectionViewModel(IZone zone, Func<Guid?, string> nameProvider)
        {
            ZoneGuid = zone.Guid;
            Type = ResultsSelectionType.Zone;
            NameProvider = nameProvider;
        }

        public Func<Guid?, string> NameProvider { get; set; }
        /// <summary>
        /// This throws if NameProvider was never set, as happens with the parameterless
        /// constructor.
        /// </summary>
        public string Name { get => NameProvider(ZoneGuid); }
        public ResultsSelectionType Type { get; set; }
        // Guid of result
        public Guid? ZoneGuid { get; set; }
    }
}
