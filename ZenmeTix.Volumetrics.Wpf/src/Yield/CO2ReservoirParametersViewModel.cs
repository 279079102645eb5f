/*
 * Turns off Monte Carlo correlation families for a zone whenever a non-null zone is assigned. Each
 * assignment searches the zone's prospect for correlations whose parameters mention the zone's
 * Guid in their data path. It takes the first such correlation with a parameter code name
 * containing "Yield", the first containing "ReservoirProperties" and the first containing "CO2".
 * For each one found, it asks the shared CorrelationService to deactivate that family. The
 * constructor assigns Zone before subscribing, and WhenAnyValue emits the current value on
 * subscription, so this runs at once for the constructor's zone. DisableProbabalisticInputsUpdate
 * is only stored and raised here.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using static ZenmeTix.Wpf.CorrelationServiceExt;
using Correlation = ZenmeTix.MonteCarlo.Correlation;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    public class CO2ReservoirParametersViewModel : ReactiveObject
    {
        private IZone _Zone;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        /// <summary>
        /// Creates a new instance of the CO2ReservoirParametersViewModel type.
        /// </summary>
        public CO2ReservoirParametersViewModel (IZone zone)
        {
            Zone = zone;

            this.WhenAnyValue (x => x.Zone).WhereNotNull ()
                .Subscribe ((_) =>
                            {
                                // Each lookup filters by the zone's Guid string first and then by
                                // a keyword. FirstOrDefault yields null when nothing matches, and
                                // the "as" cast yields null when the match isn't a MonteCarlo
                                // Correlation, so the null checks below skip that family.
                                Correlation cPorosityYield =
                                    Zone.Prospect.Correlations.Where (y => y.Parameters.Any (dp => dp.DataPath.Contains (Zone.Guid.ToString ())))
                                        .Where (l => l.Parameters.Any (lp => lp.CodeName.Contains ("Yield"))).FirstOrDefault () as Correlation;

                                Correlation cPorosityReservoirProps =
                                    Zone.Prospect.Correlations.Where (y => y.Parameters.Any (dp => dp.DataPath.Contains (Zone.Guid.ToString ())))
                                        .Where (l => l.Parameters.Any (lp => lp.CodeName.Contains ("ReservoirProperties"))).FirstOrDefault () as Correlation;

                                Correlation cCo2 =
                                    Zone.Prospect.Correlations.Where (y => y.Parameters.Any (dp => dp.DataPath.Contains (Zone.Guid.ToString ())))
                                        .Where (l => l.Parameters.Any (lp => lp.CodeName.Contains ("CO2"))).FirstOrDefault () as Correlation;


                                // An empty Definitions list is also skipped, because First() below
                                // would throw on it.
                                if ((cPorosityYield != null) &&
                                    (cPorosityYield.Definitions.Count > 0))
                                {
                                    // The first definition's Primary parameter is looked up in
                                    // ParameterService. The DataPathPattern from Item2 of the
                                    // returned tuple is filled with the zone's Guid to name the
                                    // family to deactivate.
                                    string dataPath =
                                        string.Format (ParameterService.Current.TryGetInfo (cPorosityYield.Definitions.First ().Primary).Item2.DataPathPattern, Zone.Guid.ToString ());

                                    CorrelationService.Current.DeactivateFamily (dataPath);
                                }

                                if ((cPorosityReservoirProps != null) &&
                                    (cPorosityReservoirProps.Definitions.Count > 0))
                                {
                                    string dataPath =
                                        string.Format (ParameterService.Current.TryGetInfo (cPorosityReservoirProps.Definitions.First ().Primary).Item2.DataPathPattern,
                                                       Zone.Guid.ToString ());

                                    CorrelationService.Current.DeactivateFamily (dataPath);
                                }

                                if ((cCo2 != null) &&
                                    (cCo2.Definitions.Count > 0))
                                {
                                    string dataPath =
                                        string.Format (ParameterService.Current.TryGetInfo (cCo2.Definitions.First ().Primary).Item2.DataPathPattern, Zone.Guid.ToString ());

                                    CorrelationService.Current.DeactivateFamily (dataPath);
                                }
                            });
        }

        /// <summary>
        /// Assigning a different zone raises change notification and reruns the deactivation for
        /// that zone. Assigning null is filtered out and does nothing.
        /// </summary>
        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged (ref _Zone, value);
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged (ref _DisableProbabalisticInputsUpdate, value);
        }
    }
}
