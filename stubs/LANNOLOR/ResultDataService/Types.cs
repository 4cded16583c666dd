// Stand-in for the maker's LANNOLOR.ResultPresenter.ResultDataService.Interface library:
// the dataset interfaces and the small value types the map passes around.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.TimeSeries;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    public interface IResultDataset
    {
        /// <summary>The file's time steps in chronological order (the flag is unused here).</summary>
        IList<DateTime> GetDateTimes(bool x = false);

        /// <summary>The result file path.</summary>
        string DataSource { get; }

        ITsDataService TsDataService { get; }
    }

    public interface IResultDatasetVector : IResultDataset
    {
        /// <summary>Per element type: [network features, grid-point features].</summary>
        IDictionary<NetElementType, IList<FeatureCollection>> GetNetFeatures();

        double? GetStepData(IDictionary<DateTime, double> dTimes, NetElementType nType, IQuantity q, string fid, IList<double> chainages);

        StatisticData GetTimeSeriesStatistic(IList<string> fIds, ReachGridsMap chainagesMap, NetElementType nType, IQuantity q,
            StatisticType sType, StatisticData.DataItem dItems);
    }

    /// <summary>
    /// A statistic over time of one element type and quantity: the global value(s) and, per element
    /// (and grid point), the element's value over time.
    /// </summary>
    public class StatisticData
    {
        public enum DataItem { Value, ValueAndTime, Max }

        private readonly Dictionary<string, List<KeyValuePair<double, double>>> _byElement;
        private readonly double _min, _max, _mean;

        public StatisticType Type { get; }

        /// <param name="perPoint">element id → (chainage or NaN, the point's statistic value over time)</param>
        public StatisticData(StatisticType type, double min, double max, double mean,
            Dictionary<string, List<KeyValuePair<double, double>>> perPoint)
        {
            Type = type;
            _min = min;
            _max = max;
            _mean = mean;
            _byElement = perPoint ?? new Dictionary<string, List<KeyValuePair<double, double>>>();
        }

        /// <summary>MIN_Value: the global minimum; MaxMinAvg: the mean; otherwise the global maximum.</summary>
        public double GlobalValue => GetIndividualStat(Type);

        public double GetIndividualStat(StatisticType type)
        {
            switch (type)
            {
                case StatisticType.MIN_Value: return _min;
                case StatisticType.MaxMinAvg: return _mean;
                default: return _max;
            }
        }

        /// <summary>
        /// The element's value: over the grid points at the given chainages for a reach (null, empty or [NaN] = the whole element).
        /// Null when it has no values.
        /// </summary>
        public double? GetStatisticValueWithT(string id, IList<double> chainages)
        {
            if (id == null || !_byElement.TryGetValue(id, out var points)) return null;
            var all = chainages == null || chainages.All(double.IsNaN);
            var values = points.Where(p => all || chainages.Any(c => Math.Abs(c - p.Key) < 1e-6)).Select(p => p.Value).ToList();
            if (values.Count == 0) return null;
            if (Type == StatisticType.MIN_Value) return values.Min();
            if (Type == StatisticType.MaxMinAvg) return values.Average();
            return values.Max();
        }
    }

    public class ChainageEumsPair
    {
        public ChainageEumsPair(double chainage, IList<IQuantity> qs)
        {
            Chainage = chainage;
            Qs = qs ?? new List<IQuantity>();
        }

        public double Chainage { get; }
        public IList<IQuantity> Qs { get; }
    }

    /// <summary>Reach id → its grid points in insertion order.</summary>
    public class ReachGridsMap : Dictionary<string, IList<ChainageEumsPair>>
    {
        /// <summary>Appends a grid point to the reach; returns its 1-based index in the reach.</summary>
        public int AddChainageEums(string reachId, double chainage, IList<IQuantity> quantities)
        {
            if (!TryGetValue(reachId, out var list))
            {
                list = new List<ChainageEumsPair>();
                Add(reachId, list);
            }
            list.Add(new ChainageEumsPair(chainage, quantities));
            return list.Count;
        }

        /// <summary>Chainages of the reach's grid points carrying the quantity, in grid order.</summary>
        public IList<double> GetChainages(string reachId, IQuantity q)
        {
            if (reachId == null || !TryGetValue(reachId, out var list)) return new List<double>();
            return list.Where(c => c.Qs.Contains(q)).Select(c => c.Chainage).ToList();
        }
    }

    /// <summary>An element (or a reach grid point, with its chainage; NaN for other elements).</summary>
    public class ElementId
    {
        public static readonly ElementId Null = new ElementId(null, double.NaN);

        public ElementId(string id, double chainage)
        {
            Id = id;
            Chainage = chainage;
        }

        public string Id { get; }
        public double Chainage { get; }

        public bool IsValid() => !string.IsNullOrEmpty(Id);

        public override string ToString()
        {
            return double.IsNaN(Chainage) ? Id : Id + " @ " + Chainage.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }

    public class ElementEumsPair
    {
        public ElementId EId { get; set; }
        public IList<IQuantity> Eums { get; set; }
    }

    /// <summary>An item set of a file: element type and quantity. Equal when both are.</summary>
    public class TsItemSet
    {
        public TsItemSet(NetElementType netType, IQuantity q, string description = null)
        {
            NetType = netType;
            Q = q;
            Description = description ?? (q?.Description + " (" + TypeName(netType) + ")");
        }

        public NetElementType NetType { get; }
        public IQuantity Q { get; }
        public string Description { get; }

        /// <summary>The list's item set for (type, quantity), or a new one.</summary>
        public static TsItemSet GetItemSet(NetElementType nType, IQuantity q, IEnumerable<TsItemSet> itemSets)
        {
            return itemSets?.FirstOrDefault(s => s.NetType == nType && Equals(s.Q, q)) ?? new TsItemSet(nType, q);
        }

        public override bool Equals(object obj)
        {
            return obj is TsItemSet o && o.NetType == NetType && Equals(o.Q, Q);
        }

        public override int GetHashCode() => ((int)NetType * 397) ^ (Q?.GetHashCode() ?? 0);

        public override string ToString() => Description;

        private static string TypeName(NetElementType t)
        {
            // aliases share a value, so name the three main kinds explicitly
            return t == NetElementType.Node ? "Node" : t == NetElementType.Reach ? "Reach" : t == NetElementType.Catchment ? "Catchment" : t.ToString();
        }
    }

    public static class TsItemSetEx
    {
        /// <summary>True when some item set has this type and quantity.</summary>
        public static bool Contains(this IEnumerable<TsItemSet> items, NetElementType nType, IQuantity q)
        {
            return items.Any(s => s.NetType == nType && Equals(s.Q, q));
        }
    }

    /// <summary>One time series: file, element and item set.</summary>
    public class TsDataId
    {
        public TsDataId(string file, ElementId id, IQuantity q, NetElementType netType)
            : this(file, id, new TsItemSet(netType, q))
        {
        }

        public TsDataId(string file, ElementId id, TsItemSet itemSet)
        {
            File = file;
            Id = id;
            TsItemType = itemSet;
        }

        public string File { get; }
        public ElementId Id { get; }
        public TsItemSet TsItemType { get; }

        public string ToTsName() => TsItemType.Description + ": " + Id;

        public override string ToString() => ToTsName();
    }

    /// <summary>What a host knows of a result file: path, source id and the item sets it holds.</summary>
    public class TsFileProperties
    {
        /// <summary>Opens the file through the data service and lists every item set it holds (value true).</summary>
        public TsFileProperties(string filePath, Guid sourceId)
        {
            FilePath = filePath;
            SourceId = sourceId;
            DataTypesContained = new Dictionary<TsItemSet, bool>();
            foreach (var set in ((ResultDataset)ResultDataset.Open(filePath)).GetItemSets())
            {
                DataTypesContained[set] = true;
            }
        }

        public string FilePath { get; }
        public Guid SourceId { get; }
        public IDictionary<TsItemSet, bool> DataTypesContained { get; }
    }
}
