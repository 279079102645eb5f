/*
 * Wraps a read-only trial store and serves views of its per-trial data through two layers of
 * selection: PreFilterSource builds a list of allowed zero-based trial positions, and RankBy
 * builds ranked TrialInfo lists that ApplyFilter can narrow. Every read from the source skips its
 * first element, so position n stands for trial number n + 1, and the data methods map
 * TrialInfo.Trial back to data by subtracting one before checking the pre-filter. Expressions
 * passed to FlagUnused make the data methods return null or nothing. Each state change publishes
 * the three trial counts through Changed, and new subscribers get the latest state first.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;


namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Implements IReadOnlyTrialDataStorage itself, so it can stand wherever the source could;
    /// TrialCount reports the filtered count, not the source's.
    /// </summary>
    public sealed class TrialDataViewer : IReadOnlyTrialDataStorage, IDisposable
    {
        private IReadOnlyTrialDataStorage _source;
        /// <summary>
        /// Zero-based positions, counted after the skipped first element, of the trials kept by
        /// PreFilterSource. Null or empty means there is no pre-filter. Lookups use List.Contains,
        /// which scans the whole list on each call.
        /// </summary>
        private List<int> _allowedTrialIndexes;

        /// <summary>
        /// Set by RankBy, where it is sorted ascending by value and ranked.
        /// GetTrialDataWithTrialInfo may replace it with placeholder infos whose values are NaN.
        /// </summary>
        private ITrialInfoList _unfilteredTrialInfos;

        /// <summary>
        /// A copy of the unfiltered list after RankBy, or the result of the last ApplyFilter. Its
        /// Trial numbers are one-based.
        /// </summary>
        private ITrialInfoList _filteredTrialInfos;

        private bool _isDisposed;

        /// <summary>
        /// Taken from DateTime.Now when the viewer is built, so it is local time.
        /// </summary>
        public DateTime CreationTime { get; } = DateTime.Now;

        public TrialDataViewer(IReadOnlyTrialDataStorage trialData)
        {
            _source = trialData
                ?? throw new ArgumentNullException("trialData");

            // Sets _latestState to Initialized before any filter exists, so all three counts equal
            // the source's TrialCount.
            emit(TrialDataViewerAction.Initialized);

            // The lambda reads _latestState when the Lazy is first evaluated, so the
            // BehaviorSubject starts from the newest state at that moment rather than at
            // construction.
            _Changed = new Lazy<ISubject<TrialDataViewerStateInfo>>(() => new BehaviorSubject<TrialDataViewerStateInfo>(_latestState));

          
        }

        // sugar
        public int OriginalTrialCount => _source.TrialCount;

        /// <summary>
        /// Precedence is pre-filter count, then ranked list count, then source count. Example: with
        /// 1000 source trials and a pre-filter keeping 400, the result is 400 even after ranking.
        /// </summary>
        public int UnfilteredTrialCount =>
           _allowedTrialIndexes?.Count
                ?? _unfilteredTrialInfos
                    ?.Count
                    ?? this.OriginalTrialCount;

        /// <summary>
        /// Falls back to the unfiltered count when no filtered list exists, and is clamped into [0,
        /// UnfilteredTrialCount]. Example: a filter that leaves 250 of 400 ranked trials gives 250.
        /// </summary>
        public int FilteredTrialCount =>
            MoreMath.Clamp(
                _filteredTrialInfos       
                    ?.Count
                        ?? this.UnfilteredTrialCount,
                0, 
                this.UnfilteredTrialCount);

        /// <summary>
        /// After RankBy these come in ascending value order, because ranking sorts the list in
        /// place.
        /// </summary>
        public IEnumerable<double> FilteringPropertyValues =>
            _unfilteredTrialInfos
                ?.Values
                    ?? Enumerable.Empty<double>();

        /// <summary>
        /// The as-cast yields null when no ranking exists. TrialInfoList derives from
        /// List&lt;TrialInfo&gt;, so a built list passes the cast.
        /// </summary>
        public IReadOnlyList<TrialInfo> UnfilteredTrialInfos =>
            _unfilteredTrialInfos as IReadOnlyList<TrialInfo>;

        public IReadOnlyList<TrialInfo> FilteredTrialInfos =>
            _filteredTrialInfos as IReadOnlyList<TrialInfo>;

        public int TrialCount => this.FilteredTrialCount;

        public int PropertyCount => _source.PropertyCount;

        /// <summary>
        /// Compares the ranked count with the filtered count. A pre-filter on its own does not
        /// count as filtered here.
        /// </summary>
        public bool IsFiltered => _unfilteredTrialInfos.Count != this.TrialCount;

        public JsonSerializerSettings SerializerSettings
        {
            get
            {
                return
                _source.SerializerSettings;
            }

            set
            {
                _source.SerializerSettings = value;
            }
        }
        /// <summary>
        /// Replaces any earlier pre-filter. OfType drops values that are not TTracked, including
        /// nulls, before positions are numbered. Example: source [h, 5, 1, 8] with predicate x &gt;
        /// 2 becomes [5, 1, 8] after the skip and gives allowed positions [0, 2].
        /// </summary>
        public void PreFilterSource<TRoot, TTracked>(TRoot root, Expression<Func<TRoot, TTracked>> trackedPropertyExpression, Func<TTracked, bool> predicate)
            where TRoot : class
        {
            // PreFiltering carries the old counts; PreFiltered, emitted after the assignment,
            // carries the new ones.
            emit(TrialDataViewerAction.PreFiltering);

            _allowedTrialIndexes 
                = _source
                    .GetTrialData(root, trackedPropertyExpression)
                        .Skip(1)
                        .OfType<TTracked>()
                        .Select((x, n) => new { data = x, index = n })
                        .Where(x => predicate(x.data))
                        .Select(x => x.index)
                        .ToList();

            emit(TrialDataViewerAction.PreFiltered);
        }

        /// <summary>
        /// Lists are emptied, not set to null, so UnfilteredTrialCount then reads 0 unless a
        /// pre-filter remains. The IsNullOrEmpty checks in the data methods still take their
        /// no-filter branches.
        /// </summary>
        public void ClearFilters(bool includePreFilters = false)
        {
            _unfilteredTrialInfos?.Clear();

            _filteredTrialInfos?.Clear();

            if (includePreFilters)
            {
                _allowedTrialIndexes?.Clear();
            }
        }

        /// <summary>
        /// Builds the infos from values that pass both the pre-filter and the predicate, then ranks
        /// them and resets the filtered list to a full copy. This discards any earlier ApplyFilter
        /// result. The Ranking event already reports the new unfiltered count.
        /// </summary>
        public void RankBy<TRoot, TTracked>(TRoot root, Expression<Func<TRoot, TTracked>> trackedPropertyExpression, Func<TTracked, double> selector, Func<TTracked, int, bool> predicate = null)
            where TRoot : class
        {

            this._unfilteredTrialInfos =
                buildTrialInfos_StronglyTyped<TRoot, TTracked>(
                        root, 
                        trackedPropertyExpression, 
                        selector, 
                        predicate ?? ((_, __) => true));

            emit(TrialDataViewerAction.Ranking);

            // Sorts ascending by value and rewrites rank and percentile, so the highest value ends
            // up with the lowest percentile.
            _unfilteredTrialInfos.RankByValue(ProbitPlottingMethod.Midpoint);

            // The filtered list is a separate copy, so later filters can reorder or trim it
            // without disturbing the ranked list.
            _filteredTrialInfos = _unfilteredTrialInfos.Copy();


            emit(TrialDataViewerAction.Ranked);

        }

        /// <summary>
        /// Untyped form for callers that do not know the tracked type. With no OfType step, null
        /// and other values keep their positions, and selector and predicate receive plain objects.
        /// </summary>
        public void RankBy<TRoot>(TRoot root, Expression trackedPropertyExpression, Func<object, double> selector, Func<object, int, bool> predicate = null)
           where TRoot : class
        {

            this._unfilteredTrialInfos =
                buildTrialInfos_Untyped(
                        root, 
                        trackedPropertyExpression, 
                        selector, 
                        predicate ?? ((_, __) => true));

            emit(TrialDataViewerAction.Ranking);

            _unfilteredTrialInfos.RankByValue(ProbitPlottingMethod.Midpoint);

            _filteredTrialInfos = _unfilteredTrialInfos.Copy();


            emit(TrialDataViewerAction.Ranked);

        }

        /// <summary>
        /// Cache keys of expressions the data methods must not serve. Only dispose clears it.
        /// </summary>
        private readonly List<string> _unused = new List<string>();
        /// <summary>
        /// The key comes from the expression alone; getCacheKey ignores root, so flagging an
        /// expression affects every root.
        /// </summary>
        public void FlagUnused<TRoot, TProperty>(TRoot root, Expression<Func<TRoot, TProperty>> propertyExpression)
            where TRoot : class
        {
            _unused.Add(this.getCacheKey(root, propertyExpression));
        }

        public void FlagUnused<TRoot>(TRoot root, Expression propertyExpression)
            where TRoot : class
        {
            _unused.Add(this.getCacheKey(root, propertyExpression));
        }

        /*
         * 
         * The ones that handle (TRoot root, Expression trackedPropertyExpression, Func<object, double> selector, ...
         * are the untyped implementations, where we don't exactly know what the concrete type will
         * be, and hence need to get the information out via the selector and predicate
         * 
         */

        public void ApplyFilter(ITrialInfoFilter filter)
        {
            // _unfilteredTrialInfos must already be set, by RankBy or by
            // GetTrialDataWithTrialInfo, because Copy is called on it without a null check.
            emit(TrialDataViewerAction.Filtering);

            // The filter gets a copy, so it may sort, trim or rebuild freely, and the ranked list
            // stays intact for later filters.
            _filteredTrialInfos = filter.Filter(_unfilteredTrialInfos.Copy());

            emit(TrialDataViewerAction.Filtered);
        }

        public TrialInfoList PreviewFilter(ITrialInfoFilter filter)
        {
            // Same computation as ApplyFilter, but the result is neither stored nor emitted.
            return filter.Filter(_unfilteredTrialInfos.Copy());
        }

        /// <summary>
        /// Applies the current view to one tracked property. A filtered list drives the order and
        /// selection, and the pre-filter further restricts which trials are returned.
        /// </summary>
        public IReadOnlyList<TProperty> GetTrialData<TRoot, TProperty>(TRoot root, Expression<Func<TRoot, TProperty>> propertyExpression) where TRoot : class
        {
            // Returns null rather than an empty list, so callers can tell "flagged" apart from "no
            // trials".
            if (_unused.Contains(this.getCacheKey(root, propertyExpression)))
            {
                // flagged as unused so return null (which should now break latin hypercube sort)
                return null;
            }

            // Materialized once; element i of this list belongs to trial i + 1.
            var data =
                _source
                    .GetTrialData(root, propertyExpression)
                    .Skip(1)
                    .ToList();

            var filteredData = new List<TProperty>(data.Count);

            // A filtered list with as many items as the data counts as no filtering, even if the
            // filter only reordered it, so data then comes back in source order.
            if
                 (_filteredTrialInfos.IsNullOrEmpty()
                    || _filteredTrialInfos.Count == data.Count)
            {
                //---> No additional Filtering to do, so just shortcircuit the return

                if (_allowedTrialIndexes.IsNullOrEmpty())
                {
                    // no pre-filtering so just return it
                    return data;
                }
                else
                {
                    // There is pre-filtering so we need to filter on that
                    var allowedTrialCount = _allowedTrialIndexes.Count;

                    // Output follows pre-filter order. Example: allowed [0, 2] over data [5, 1, 8]
                    // gives [5, 8].
                    for (int n = 0; n < allowedTrialCount; n++)
                    {
                        var i = _allowedTrialIndexes[n];

                        if (i <= data.Count)
                        {
                            filteredData.Add(data[i]);
                        }

                    }

                    return filteredData;
                }
            }
            
            // Walks the filtered list in its own order, which is ascending value after RankBy, so
            // the output follows that order. Example: an info with Trial 3 reads data[2].
            for (int n = 0; n < _filteredTrialInfos.Count; n++)
            {
                // ensure we have a correct index, and that it has not
                // been pre-filtered
                var i = _filteredTrialInfos[n].Trial - 1;

                // Each check scans the whole pre-filter list, so cost grows with the product of
                // the two counts.
                if (_allowedTrialIndexes.IsNullOrEmpty() || _allowedTrialIndexes.Contains(i))
                {
                    if (i <= data.Count)
                    {
                        filteredData.Add(data[i]);
                    }
                }
            }
            return filteredData;
        }

        /// <summary>
        /// Same selection logic as the typed overload, for expressions whose result type is not
        /// known at compile time.
        /// </summary>
        public IReadOnlyList<object> GetTrialData<TRoot>(TRoot root, Expression propertyExpression) where TRoot : class
        {
            if (_unused.Contains(this.getCacheKey(root, propertyExpression)))
            {
                // flagged as unused so return null (which should now break latin hypercube sort)
                return null;
            }

            var data =
                _source
                    .GetTrialData(root, propertyExpression)
                        .Skip(1)
                        .ToList();

            // Capacity is the larger of the filtered and pre-filter counts, since either can bound
            // the output.
            var filteredData = 
                new List<object>(Math.Max(_filteredTrialInfos?.Count ?? 0, (_allowedTrialIndexes?.Count ?? 0)));

            if
                 (_filteredTrialInfos.IsNullOrEmpty()
                    || _filteredTrialInfos.Count == data.Count)
            {
                //---> No additional Filtering to do, so just shortcircuit the return

                if (_allowedTrialIndexes.IsNullOrEmpty())
                {
                    // no pre-filtering so just return it
                    return data;
                }
                else
                {
                    // There is pre-filtering so we need to filter on that
                    foreach (var i in _allowedTrialIndexes)
                    {
                        if (i <= data.Count)
                        {
                            filteredData.Add(data[i]);
                        }
                    }

                    return filteredData;
                }
            }

            for (int n = 0; n < _filteredTrialInfos.Count; n++)
            {
                // ensure we have a correct index, and that it has not
                // been pre-filtered
                var i = _filteredTrialInfos[n].Trial - 1;

                if (_allowedTrialIndexes.IsNullOrEmpty() || _allowedTrialIndexes.Contains(i))
                {
                    if (i <= data.Count)
                    {
                        filteredData.Add(data[i]);
                    }
                }
            }
            return filteredData;
        }


        /// <summary>
        /// An iterator, so nothing runs, not even the unused check or the rebuild of trial infos,
        /// until it is enumerated, and each enumeration reads the source again. The predicate
        /// removes items before indexing, so positions in allData can shift away from trial
        /// positions.
        /// </summary>
        public IEnumerable<TrialDataWithInfo<TTracked>> GetTrialDataWithTrialInfo<TRoot, TTracked>(TRoot root, Expression<Func<TRoot, TTracked>> propertyExpression, Func<TTracked, bool> predicate = null) where TRoot : class
        {
            if (_unused.Contains(this.getCacheKey(root, propertyExpression)))
            {
                yield break;
            }

            var allData =
                _source
                    .GetTrialData(root, propertyExpression)
                    .Skip(1)
                    .Where((x, n) => predicate?.Invoke(x) ?? true)
                    .ToList();

            // Same "no effective filter" test as GetTrialData, but applied to the
            // predicate-reduced count.
            if
                (_filteredTrialInfos.IsNullOrEmpty()
                    || _filteredTrialInfos.Count == allData.Count)
            {
                // We have a problem here
                //
                // If our data comes from a trialdatasource without trial info (e.g. raw samples),
                // the return IEnumerable trial info is always null
                // we need to know if the *allData* has somehow ended up without info
                // too (e.g.,user chooses "NO TRIAL INFO" when applying the filter)
                //
                // we don't want to create null trial infos that may cause an exception, so we 
                // need to identify if we need to construct ourselves

                if(_unfilteredTrialInfos.IsNullOrEmpty() 
                    ||
                    (!_allowedTrialIndexes.IsNullOrEmpty()
                        && _unfilteredTrialInfos.Count != _allowedTrialIndexes.Count))
                {
                    // we need to construct our own trial infos

                        _unfilteredTrialInfos 
                            = new TrialInfoList(allData.Count);

                    // We don't need to map any random trial, since we will
                    // only be here if there is no ranking which includes trial info
    
                    // if we have a filter, tell us the number of items
                    var count = _allowedTrialIndexes?.Count ?? allData.Count;

                    // Reached when no ranking exists, or when a pre-filter's count differs from
                    // the ranked count. _unfilteredTrialInfos is replaced and filled while
                    // enumerating, so stopping early leaves it partial. With a pre-filter list
                    // that is non-null but empty, count is 0 and nothing is yielded.
                    for (int n = 0; n < count; n++)
                    {   

                        // Example: allowed [4, 9] yields trial 5 with rank 0 paired with
                        // allData[4], then trial 10 with rank 1 paired with allData[9].
                        var index = _allowedTrialIndexes?[n] ?? n;

                        var trialInfo = 
                            new TrialInfo(
                                    trial: index + 1, 
                                    value: double.NaN, 
                                    rank: n, 
                                    percentile: double.NaN, 
                                    referencePercentile: double.NaN, 
                                    offsetFromReference: 0);

                        // Placeholder infos have NaN value and percentiles, so anything ranking
                        // them later sorts them first.
                        _unfilteredTrialInfos.Add(trialInfo);

                        yield return new TrialDataWithInfo<TTracked>(
                            trialInfo,
                                allData[index]
                        );

                    }
                }
                else
                {
                    // Pairs the nth ranked info with the nth data item by list position, not by
                    // the info's Trial number.
                    for (int n = 0; n  < allData.Count ; n++)
                    {

                        // Stops the whole sequence once data outnumbers infos.
                        if(n >= _unfilteredTrialInfos.Count)
                        {
                            // heard of a problem where for some reason we can return more
                            // trialinfos than we can data, which starts to cause null
                            // references

                            yield break;
                        }

                        // The pre-filter is tested against the data position n.
                        if(_allowedTrialIndexes.IsNullOrEmpty() || _allowedTrialIndexes.Contains(n))
                        {
                            yield return new TrialDataWithInfo<TTracked>(
                                     _unfilteredTrialInfos[n],
                                     allData[n]
                                 );
                        }
                    }
                }
            }
            else
            {
                // Maps each filtered info to data through its one-based Trial number, keeping the
                // filtered order and the info itself.
                for (int n = 0; n < _filteredTrialInfos.Count; n++)
                {
                    // values must still be indexed from unfiltered data
                    // array in case a filter blindly trims to first n values

                    var index = _filteredTrialInfos[n].Trial - 1;

                    // Ends the entire sequence at the first out-of-range trial, so any later
                    // in-range trials are not returned.
                    if (index >= allData.Count)
                    {
                        yield break;
                    }

                    // assert unfilteredTrial is allowed by the index

                    if (_allowedTrialIndexes.IsNullOrEmpty() || _allowedTrialIndexes.Contains(index))
                    {
                        // must be preserved so that probability 
                        // assignment is appropriate
                        yield return new TrialDataWithInfo<TTracked>(_filteredTrialInfos[n], allData[index]);
                    }
                }
            }
        }

        

        /// <summary>
        /// Empties the lists and drops the source reference. Members that read _source afterwards
        /// throw NullReferenceException, and the _isDisposed flag makes repeated calls do nothing.
        /// </summary>
        void dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _unfilteredTrialInfos?.Clear();

                    _filteredTrialInfos?.Clear();

                    _source = null;
                    _unused.Clear();
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            dispose(disposing: true);
        }
        // END OF FIRST PART - EXTERNALS AND FILTERING METHODS

        #region Notification 

        private readonly Lazy<ISubject<TrialDataViewerStateInfo>> _Changed;

        /// <summary>
        /// Reading this creates the subject if it does not exist yet. AsObservable hides the
        /// subject, so subscribers cannot push values into it.
        /// </summary>
        [JsonIgnore]
        public IObservable<TrialDataViewerStateInfo> Changed => _Changed.Value.AsObservable();


        /// <summary>
        /// Holds the newest state so that the lazily created subject can replay it.
        /// </summary>
        private TrialDataViewerStateInfo _latestState = TrialDataViewerStateInfo.Default;

        /// <summary>
        /// Recomputes all three counts at each call, so the event reflects the fields as they are
        /// at that moment.
        /// </summary>
        private void emit(TrialDataViewerAction action)
        {
            _latestState =
                new TrialDataViewerStateInfo(action, this.OriginalTrialCount, this.UnfilteredTrialCount, this.FilteredTrialCount);

            _Changed.LazyOnNext(_latestState);
        }

        

        #endregion Notification 

        /// <summary>
        /// Uses only the rewritten expression, rendered with parameter name "x", so equal
        /// expressions on different instances give the same key.
        /// </summary>
        private string getCacheKey<TRoot>(TRoot instance, Expression propertyExpression)
            => Reflection.Rewrite(propertyExpression).ToSerializableString("x");

        /// <summary>
        /// Positions are counted after OfType and before filtering, so Trial stays tied to the
        /// source position. Example: values [5, 1, 8] after the skip, allowed [0, 2] and an
        /// identity selector give infos for trial 1 (value 5) and trial 3 (value 8).
        /// </summary>
        private TrialInfoList buildTrialInfos_StronglyTyped<TRoot, TTracked>(TRoot root, Expression<Func<TRoot, TTracked>> trackedPropertyExpression, Func<TTracked, double> selector, Func<TTracked, int, bool> predicate)
            where TRoot : class
        {
            return new TrialInfoList(
                this._source
                    .GetTrialData(root, trackedPropertyExpression)
                        .Skip(1)
                        .OfType<TTracked>()
                        .Select((data, index) => new { data, index })
                        .Where(x =>
                        {
                            // Where this set of data has been filtered, make sure we
                            // update the trial index (dataIndex)

                            var pass =
                                (_allowedTrialIndexes.IsNullOrEmpty() || _allowedTrialIndexes.Contains(x.index))
                                    && predicate(x.data, x.index);

                            return pass;
                        })
                        .Select(x =>
                        {

                            // Rank and percentile here are placeholders; RankByValue overwrites
                            // them, and it resets ReferencePercentile to NaN.
                            var trialInfo =
                                new TrialInfo(
                                        trial: x.index + 1,
                                        value: selector(x.data),
                                        rank: x.index + 1,
                                        percentile: double.NaN,
                                        referencePercentile: 0);

                            return trialInfo;
                        }));

        }

        /// <summary>
        /// Untyped counterpart: with no OfType step, every element after the first keeps its
        /// position and is passed to the predicate and selector as an object.
        /// </summary>
        private TrialInfoList buildTrialInfos_Untyped<TRoot>(TRoot root, Expression trackedPropertyExpression, Func<object, double> selector, Func<object, int, bool> predicate)
            where TRoot : class
        {
            return new TrialInfoList(
                this._source
                    .GetTrialData(root, trackedPropertyExpression)
                        .Skip(1)
                        .Select((data, index) => new { data, index })
                        .Where(x =>
                        {
                            // Where this set of data has been filtered, make sure we
                            // update the trial index (dataIndex)

                            var pass =
                                (_allowedTrialIndexes.IsNullOrEmpty() || _allowedTrialIndexes.Contains(x.index))
                                    && predicate(x.data, x.index);

                            return pass;
                        })
                        .Select(x =>
                        {

                            var trialInfo =
                                new TrialInfo(
                                        trial: x.index + 1,
                                        value: selector(x.data),
                                        rank: x.index + 1,
                                        percentile: double.NaN,
                                        referencePercentile: 0);

                            return trialInfo;
                        }));

        }

    }
}
