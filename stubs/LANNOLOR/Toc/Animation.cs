// Stand-in for the maker's LANNOLOR.ResultPresenter.ResultTocControl.Interface library: the animation
// state, the process-wide AnimateService with its global time axis, AnimateInfo, TsTimeAxis and ResultMapLayer.
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.ResultPresenter.ResultTocControl.Interface
{
    public enum AnimateState
    {
        Stopped = 0,
        Playing = 1,
        Progressive = 2,
        Played = 3,
        ReplayPlay = 4,
        ReplayStop = 5,
    }

    /// <summary>The time axes of one result file (each list one set of the file's times).</summary>
    public class TsTimeAxis : List<IList<DateTime>>
    {
    }

    /// <summary>
    /// The global animation axis: the sorted union of the files' times, and per file its own times.
    /// </summary>
    public class AnimateAxes
    {
        private List<DateTime> _base = new List<DateTime>();
        private Dictionary<string, List<DateTime>> _files = new Dictionary<string, List<DateTime>>(StringComparer.OrdinalIgnoreCase);

        public int StepsCount => _base.Count;

        /// <summary>The global time of the 1-based step.</summary>
        public DateTime GetBaseStepDatetime(int step1)
        {
            if (step1 < 1 || step1 > _base.Count) throw new ArgumentOutOfRangeException(nameof(step1));
            return _base[step1 - 1];
        }

        /// <summary>
        /// The file's time(s) at or around the global step with weights summing to 1: one time with weight 1 on a
        /// match, else its two neighbours weighted by nearness. Null for an unknown file, a bad step or outside the file's range.
        /// </summary>
        public IDictionary<DateTime, double> GetStepNums(string filePath, int step1)
        {
            if (filePath == null || step1 < 1 || step1 > _base.Count || !_files.TryGetValue(filePath, out var times) || times.Count == 0)
                return null;
            var t = _base[step1 - 1];
            var i = times.BinarySearch(t);
            if (i >= 0) return new Dictionary<DateTime, double> { { times[i], 1.0 } };
            i = ~i; // first index with a later time
            if (i == 0 || i == times.Count) return null;
            DateTime before = times[i - 1], after = times[i];
            var wAfter = (t - before).TotalSeconds / (after - before).TotalSeconds;
            return new Dictionary<DateTime, double> { { before, 1 - wAfter }, { after, wAfter } };
        }

        internal void Rebuild(IEnumerable<IDictionary<string, List<DateTime>>> owners)
        {
            var files = new Dictionary<string, List<DateTime>>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in owners.SelectMany(o => o))
            {
                files[kv.Key] = files.TryGetValue(kv.Key, out var had) ? had.Union(kv.Value).ToList() : kv.Value.ToList();
            }
            foreach (var key in files.Keys.ToList()) files[key] = files[key].Distinct().OrderBy(d => d).ToList();
            _files = files;
            _base = files.Values.SelectMany(v => v).Distinct().OrderBy(d => d).ToList();
        }
    }

    /// <summary>A step (1-based; ≤ 0 = none) of the animation with the axes it refers to.</summary>
    public class AnimateInfo
    {
        public AnimateInfo(int stepNo1, AnimateAxes axes, bool succeeded)
        {
            StepNo1 = stepNo1;
            Axes = axes;
            Succeeded = succeeded;
        }

        public int StepNo1 { get; }
        public AnimateAxes Axes { get; }
        public bool Succeeded { get; set; }
    }

    /// <summary>The process-wide animation controller; the host sets the state and the current step.</summary>
    public class AnimateService
    {
        private readonly Dictionary<int, IDictionary<string, List<DateTime>>> _owners = new Dictionary<int, IDictionary<string, List<DateTime>>>();

        public static AnimateService Instance { get; } = new AnimateService();

        public AnimateState AnimationState { get; set; }

        public AnimateInfo CurrentAnimateInfo { get; set; }

        /// <summary>The global axis built from every owner's file axes (one instance, updated in place).</summary>
        public AnimateAxes Axes { get; } = new AnimateAxes();

        public bool IsAnimated => Axes.StepsCount > 0;

        /// <summary>Takes an owner's (map's) time axes per file path and rebuilds the global axis.</summary>
        public void OnUpdateAxes(IDictionary<string, TsTimeAxis> axes, int ownerCode)
        {
            if (axes == null || axes.Count == 0)
                _owners.Remove(ownerCode);
            else
                _owners[ownerCode] = axes.ToDictionary(kv => kv.Key, kv => kv.Value.SelectMany(l => l).ToList());
            Axes.Rebuild(_owners.Values);
        }

        /// <summary>Makes the 1-based step of the global axis the current one and returns it.</summary>
        public AnimateInfo SetCurrentStep(int step1)
        {
            return CurrentAnimateInfo = new AnimateInfo(step1, Axes, false);
        }
    }

    /// <summary>The TOC's description of a result layer to show.</summary>
    public class ResultMapLayer
    {
        public TsFileProperties File { get; set; }
        public Guid SourceId { get; set; }
        public TsItemSet Type { get; set; }
        public LayerDataMode Mode { get; set; }
    }
}
