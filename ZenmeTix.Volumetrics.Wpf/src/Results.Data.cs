/*
 * Part of ResultsViewModel that turns stored Monte Carlo trial results into per-entity commercial
 * probabilities, holds the view model's result and export members, and builds the reactive
 * pipelines behind its dump, Appra save and entity export commands.
 * SetEntityCommercialProbabilities reads the unfiltered trial storage and appends one EntityChance
 * to EntityCommercialProbabilities for the prospect and for each active stratigraphic level,
 * segment, well and zone. Each command pipeline waits until subscription, runs on the ReactiveUI
 * task-pool scheduler and reports failures in a message box. EntitiesExport and StatsAndDataExport
 * are plain property bags that give the shape of the exported entity data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Wpf.Properties;
using ZenmeTix.Volumetrics.Wpf.Views;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;
using Newtonsoft.Json;
using ReactiveUI;
using Serilog;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ResultsViewModel
    {
        #region Entity Commercial Probabilities


        /// <summary>
        /// Pthreshold is the share of trials whose commercial outcome succeeded, and Pc is the
        /// entity's aggregate chance times Pthreshold. For example, 250 successes over a TrialCount
        /// of 1000 give pt 0.25, and with an aggregate chance of 0.4 that gives Pc 0.1. Entries are
        /// appended and the list is not cleared here, so each call adds a full new set.
        /// </summary>
        private void SetEntityCommercialProbabilities()
        {
            var ai = 0.0;
            var pt = 0.0;
            var pc = 0.0;

            // TrialCount is the denominator for every level except zones. The first element of the
            // trial data is skipped in every count below.
            var totalTrials = UnfilteredTrialDataStorage.TrialCount;
            var entResults = UnfilteredTrialDataStorage.GetTrialData<IProspect, IProspectResult>(Prospect, p => p.Results).ToList();

            // Prospect Level
           ai = Prospect.Data.ProspectAggregateChance;
           pt = entResults.Skip(1).Where(x=> x.CommercialOutcome.IsSuccessful).Count() / (double)totalTrials;
           pc = ai * pt;
           // The prospect-level entry uses Guid.Empty as its entity key.
           EntityCommercialProbabilities .Add(new EntityChance
            {
                EntityGuid = Guid.Empty,
                Pc = pc,
                Pthreshold = pt,
            }
        );


            // Stratigraphic Levels
            foreach (var sl in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
            {
                // The level is looked up again by Guid in the full list. It comes from that same
                // list, so First finds it.
                ai = Prospect.Data.StratigraphicLevels.First(x => x.Guid==sl.Guid).AggregateChance;
                // The dictionary indexer throws KeyNotFoundException if any counted trial has no
                // result for this level.
                pt = entResults.Skip(1).Select(x=> x.StratigraphicLevelResults[sl.Guid]).Where(x => x.CommercialOutcome.IsSuccessful).Count() / (double)totalTrials;
                pc = ai * pt;
                EntityCommercialProbabilities.Add(new EntityChance
                {
                    EntityGuid = sl.Guid,
                    Pc = pc,
                    Pthreshold = pt,
                }
                );

            }

            // Prospect Segments
            foreach (var ps in Prospect.Data.ProspectSegments.Where(x => x.IsActive))
            {
                ai = Prospect.Data.ProspectSegments.First(x => x.Guid == ps.Guid).AggregateChance;
                pt = entResults.Skip(1).Select(x => x.ProspectSegmentResults[ps.Guid]).Where(x => x.CommercialOutcome.IsSuccessful).Count() / (double)totalTrials;
                pc = ai * pt;
                EntityCommercialProbabilities.Add(new EntityChance
                {
                    EntityGuid = ps.Guid,
                    Pc = pc,
                    Pthreshold = pt,
                }
                );
            }

            // Wells
            foreach (var w in Prospect.Data.Wells.Where(x => x.IsActive))
            {
                ai = Prospect.Data.Wells.First(x => x.Guid == w.Guid).AggregateChance;
                pt = entResults.Skip(1).Select(x => x.WellResults[w.Guid]).Where(x => x.CommercialOutcome.IsSuccessful).Count() / (double)totalTrials;
                pc = ai * pt;
                EntityCommercialProbabilities.Add(new EntityChance
                {
                    EntityGuid = w.Guid,
                    Pc = pc,
                    Pthreshold = pt,
                }
                );
            }

            
            // Zone Level

              foreach (var z in Prospect.Data.Zones.Where(x => x.IsActive))
              {
                  // Zones are keyed by Uid, not Guid.
                  EntityChance ec = new EntityChance();
                  ec.EntityGuid= z.Uid;

                // Materialised once so the two counts below do not each enumerate the trial data
                // again.
                var coutcomes = entResults.Skip(1).Select(x => x.ZoneResults[z.Uid]).ToList();
                  

                  // Zone Pthreshold is conditional: commercial successes divided by geologic
                  // successes in the same trials, not by TrialCount. With 400 geologic and 100
                  // commercial successes, pt is 0.25. The numerator is cast to double, so zero
                  // geologic successes give NaN or infinity instead of throwing.
                  pt = (double)coutcomes.Count(x =>  x.CommercialOutcome.IsSuccessful) / coutcomes.Count(x=>x.GeologicOutcome.IsSuccessful);
               
                

                // A zone with no geologic chance is treated as certain (1). For example, a
                // geologic chance of 0.3 with pt 0.25 gives Pc 0.075.
                double geochance = z.Chances.GeologicChance?.Chance ?? 1;

                ec.Pc = geochance * pt;
                ec.Pthreshold = pt;
                
                EntityCommercialProbabilities.Add(ec);
              }
            
        }
        #endregion


        #region Results
        public TrialDataViewer TrialData { get; }
        public IProspect Prospect { get; }
        /// <summary>
        /// Source of every trial count above and of the data written by the dump command.
        /// </summary>
        public IReadOnlyTrialDataStorage UnfilteredTrialDataStorage { get; }
        
        public int NumberOfGamblersRuinTrials { get; }
        #endregion

        #region Import / Export

        public Guid Uid { get; }

        public DateTime CreationTime { get; }

        #region Viewport
        public double Zoom
        {
            get => _Zoom;
            // Raises a property change only when the new value differs from the stored one.
            set => this.RaiseAndSetIfChanged(ref _Zoom, value);
        }

        #endregion

        #region Appra
        public ReactiveCommand<Unit, Unit> SaveAppraData { get; }

        #endregion

        #region Export
        public ReactiveCommand<Unit, Unit> ExportEntityData { get; }
        #endregion

        #region Dump Monte Carlo

        public ReactiveCommand<Unit, bool> DumpMonteCarlo { get; }

        /// <summary>
        /// The storage and the active prospect are captured only when the command runs. The
        /// ConfirmDump interaction supplies the target path. A blank path writes nothing and emits
        /// false.
        /// </summary>
        private IObservable<bool> dumpMonteCarloAsync()
        {
            return Observable
                .Defer(() =>
                {
                    // The read-only storage is cast to the writable interface to reach DumpToDisk.
                    // The cast throws if the instance does not implement it.
                    var storage = (ITrialDataStorage)UnfilteredTrialDataStorage;
                    var prospect = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active;

                    return ConfirmDump.Handle((storage, prospect))
                        .Select(x => new { storage, prospect, path = x });
                })
                .Select(tuple =>
                {
                    if (!string.IsNullOrWhiteSpace(tuple.path))
                    {
                        try
                        {
                            // This sets the option on the shared application serializer and does
                            // not restore it, so later uses of that serializer also drop null
                            // values.
                            ZenmeTixApp.Current.Serializer.NullValueHandling = NullValueHandling.Ignore;

                            tuple.storage.DumpToDisk(
                                tuple.prospect,
                                tuple.path,
                                ZenmeTixApp.Current.Serializer,
                                ITrialDataStorageExt.JsonDumpFormat.AsJson
                            );

                            return true;
                        }
                        catch (Exception e)
                        {
                            // A failed dump may leave a partial file. Deleting it is attempted,
                            // and any error from the delete is ignored.
                            try
                            {
                                File.Delete(tuple.path);
                            }
                            catch (Exception)
                            {
                                // The partial file could not be removed; the error is still shown.
                            }
                            MessageBox.Show(e.Message, @"Error", MessageBoxButton.OK);

                            // Falls through to return below
                        }
                    }

                    // Reached when the path is blank or the dump threw, so true means the file was
                    // written.
                    return false;
                }).SubscribeOn(RxApp.TaskpoolScheduler);
        }
        #endregion

        #endregion

        #region Interactions
        #region Properties

        #region Results Actions

        #region Results Actions
        public ReactiveCommand<Unit, Unit> PreFetchResults { get; }
        public ReactiveCommand<Unit, Unit> Activate { get; }
        #endregion

        /// <summary>
        /// The work runs at subscription on the task pool, and the pipeline emits a single Unit
        /// when it is done.
        /// </summary>
        private IObservable<Unit> preFetchResultsAsync()
        {
            return Observable
                .Defer(() =>
                {
                    prefetchResults();
                    return Observable.Return(Unit.Default);
                })
                .SubscribeOn(RxApp.TaskpoolScheduler);
        }



        /// <summary>
        /// GenerateAppraData reports failure through its bool result rather than an exception. Unit
        /// is emitted either way, so the command completes even when the save fails.
        /// </summary>
        private IObservable<Unit> saveAppraDataAsync()
        {
            return Observable
              .Defer(() =>
              {
                  var success = GenerateAppraData();

                  if (!success)
                  {
                      MessageBox.Show("Save to Appra Failed.", "Error", MessageBoxButton.OK);
                  }

                  return Observable.Return(Unit.Default);
              })
              .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        /// <summary>
        /// Same pattern as the Appra save: a false result from ExportStatsAndMetadata shows an
        /// error, and Unit is still emitted.
        /// </summary>
        private IObservable<Unit> exportEntityDataAsync()
        {
            return Observable
              .Defer(() =>
              {
                  var success = ExportStatsAndMetadata();

                  if (!success)
                  {
                      MessageBox.Show("Save to Json Failed.", "Error", MessageBoxButton.OK);
                  }

                  return Observable.Return(Unit.Default);
              })
              .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        private void prefetchResults()
        {
        }

        #endregion

        #endregion

        #endregion
    }

    /// <summary>
    /// Top-level export record: header text fields, a snapshot of the prospect and one entry per
    /// entity. The entity list starts empty, so entries can be added without a null check.
    /// </summary>
    public class EntitiesExport
    {
        public string ExportDateTime { get; set; }
        public string CyleDex_Version { get; set; }
        public string User { get; set; }

        public Prospect Prospect_Snapshot { get; set; }

        public List<StatsAndDataExport> CyleDex_Entities { get; set; } = new List<StatsAndDataExport>();

        public EntitiesExport() { }

    }

    /// <summary>
    /// Per-entity export entry keyed by Name, Guid and entity type. Its statistics, chance and
    /// metadata lists start empty rather than null.
    /// </summary>
    public class StatsAndDataExport : StatisticsAndMetadataExport
    {
        public string Name { get; set; }

        public Guid Guid { get; set; }

        public ResultsSelectionType EntityType { get; set; }

        public List<StatsExport> Statistics { get; set; } = new List<StatsExport>();

        public List<MetaExport> Chance { get; set; } = new List<MetaExport>();

        public List<MetaExport> Metadata { get; set; } = new List<MetaExport>();
    }
}
