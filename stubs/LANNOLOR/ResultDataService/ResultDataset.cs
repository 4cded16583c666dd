// Stand-in for the maker's result data service (LANNOLOR.ResultPresenter.ResultDataService): reads the
// stand-in's JSON result file (its form: README, 'Stand-ins') and answers features, statistics, step data and time series from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LANNOLOR.Generic.MikeZero.EUM;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.TimeSeries;
using Newtonsoft.Json;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    /// <summary>A result file opened by path.</summary>
    public class ResultDataset : IResultDatasetVector
    {
        private readonly List<DateTime> _times;
        private readonly Dictionary<DateTime, int> _timeIndex = new Dictionary<DateTime, int>();
        private readonly Dictionary<string, Quantity> _quantities = new Dictionary<string, Quantity>();
        private readonly Dictionary<NetElementType, List<Element>> _elements = new Dictionary<NetElementType, List<Element>>();
        private readonly TsService _tsService;

        public static IResultDataset Open(string filePath) => new ResultDataset(filePath);

        public ResultDataset(string filePath)
        {
            DataSource = filePath;
            var file = JsonConvert.DeserializeObject<JFile>(File.ReadAllText(filePath));
            _times = file.Times;
            for (int i = 0; i < _times.Count; i++)
            {
                _timeIndex[_times[i]] = i;
            }
            foreach (var kv in file.Quantities)
            {
                var item = Enum.TryParse(kv.Value.Item, out eumItem it) ? it : eumItem.eumIItemUndefined;
                _quantities[kv.Key] = new Quantity(kv.Key, kv.Value.Description, new eumQuantity(item, kv.Value.Unit));
            }

            Add(NetElementType.Node, file.Nodes, n => new Element(n.Id, new[] { new Point(double.NaN, n.X, n.Y, n.Values) })
            {
                Geometry = new Geometry(new Position(n.X, n.Y))
            });
            Add(NetElementType.Reach, file.Reaches, r =>
            {
                var line = r.Line.Select(p => new Position(p[0], p[1])).ToList();
                var grid = r.Grid.OrderBy(g => g.Chainage).Select(g => new Point(g.Chainage, g.X, g.Y, g.Values));
                return new Element(r.Id, grid) { Geometry = new Geometry(line), From = r.From, To = r.To };
            });
            Add(NetElementType.Catchment, file.Catchments, c =>
            {
                var ring = c.Polygon.Select(p => new Position(p[0], p[1])).ToList();
                return new Element(c.Id, new[] { new Point(double.NaN, ring[0].X, ring[0].Y, c.Values) })
                {
                    Geometry = new Geometry(new List<List<Position>> { ring })
                };
            });
            _tsService = new TsService(this);
        }

        public string DataSource { get; }

        public ITsDataService TsDataService => _tsService;

        public IList<DateTime> GetDateTimes(bool x = false) => _times.ToList();

        /// <summary>Every (element type, quantity) the file holds values for.</summary>
        public IList<TsItemSet> GetItemSets()
        {
            return (from kv in _elements
                    from q in kv.Value.SelectMany(e => e.Quantities).Distinct()
                    select new TsItemSet(kv.Key, q)).ToList();
        }

        public IDictionary<NetElementType, IList<FeatureCollection>> GetNetFeatures()
        {
            var ret = new Dictionary<NetElementType, IList<FeatureCollection>>();
            foreach (var kv in _elements)
            {
                var net = new FeatureCollection();
                var grids = new FeatureCollection();
                foreach (var e in kv.Value)
                {
                    var attrs = new Dictionary<string, object> { { "ID", e.Id }, { "Quantities", new List<IQuantity>(e.Quantities) } };
                    if (kv.Key == NetElementType.Reach)
                    {
                        attrs["FromNodeID"] = e.From ?? string.Empty;
                        attrs["ToNodeID"] = e.To ?? string.Empty;
                        foreach (var p in e.Points)
                        {
                            grids.Features.Add(new Feature(new Geometry(new Position(p.X, p.Y)), new Dictionary<string, object>
                            {
                                { "ID", e.Id }, { "Quantities", new List<IQuantity>(p.Quantities) }, { "Chainage", p.Chainage }
                            }));
                        }
                    }
                    net.Features.Add(new Feature(e.Geometry, attrs));
                }
                ret.Add(kv.Key, new List<FeatureCollection> { net, grids });
            }
            return ret;
        }

        public double? GetStepData(IDictionary<DateTime, double> dTimes, NetElementType nType, IQuantity q, string fid, IList<double> chainages)
        {
            var e = Find(nType, fid);
            if (e == null || q == null || dTimes == null) return null;
            var values = new List<double>();
            foreach (var p in Select(e, chainages))
            {
                if (!p.Values.TryGetValue(q.Id, out var series)) continue;
                double sum = 0, weights = 0;
                foreach (var t in dTimes)
                {
                    var v = At(series, t.Key);
                    if (!v.HasValue) continue;
                    sum += t.Value * v.Value;
                    weights += t.Value;
                }
                if (weights > 0) values.Add(sum / weights);
            }
            return values.Count > 0 ? values.Average() : (double?)null;
        }

        public StatisticData GetTimeSeriesStatistic(IList<string> fIds, ReachGridsMap chainagesMap, NetElementType nType, IQuantity q,
            StatisticType sType, StatisticData.DataItem dItems)
        {
            var perPoint = new Dictionary<string, List<KeyValuePair<double, double>>>();
            var all = new List<double>();
            var elements = _elements.TryGetValue(nType, out var list) ? list : new List<Element>();
            foreach (var e in elements.Where(e => q != null && (fIds == null || fIds.Contains(e.Id))))
            {
                IList<double> chainages = null;
                if (chainagesMap != null && chainagesMap.TryGetValue(e.Id, out var ceps)) chainages = ceps.Select(c => c.Chainage).ToList();
                foreach (var p in Select(e, chainages))
                {
                    if (!p.Values.TryGetValue(q.Id, out var series)) continue;
                    var vals = series.Where(v => v.HasValue && !double.IsNaN(v.Value)).Select(v => v.Value).ToList();
                    if (vals.Count == 0) continue;
                    all.AddRange(vals);
                    var stat = sType == StatisticType.MIN_Value ? vals.Min() : sType == StatisticType.MaxMinAvg ? vals.Average() : vals.Max();
                    if (!perPoint.ContainsKey(e.Id)) perPoint[e.Id] = new List<KeyValuePair<double, double>>();
                    perPoint[e.Id].Add(new KeyValuePair<double, double>(p.Chainage, stat));
                }
            }
            return all.Count == 0
                ? new StatisticData(sType, double.NaN, double.NaN, double.NaN, perPoint)
                : new StatisticData(sType, all.Min(), all.Max(), all.Average(), perPoint);
        }

        private void Add<T>(NetElementType type, List<T> items, Func<T, Element> make)
        {
            if (items == null || items.Count == 0) return;
            _elements[type] = items.Select(make).ToList();
            foreach (var e in _elements[type])
            {
                foreach (var p in e.Points)
                {
                    // quantities with at least one value, one shared instance per quantity id
                    p.Quantities = p.Values.Where(v => v.Value != null && v.Value.Any(x => x.HasValue))
                        .Select(v => (IQuantity)GetQuantity(v.Key)).ToList();
                }
                e.Quantities = e.Points.SelectMany(p => p.Quantities).Distinct().ToList();
            }
        }

        private Quantity GetQuantity(string id)
        {
            if (!_quantities.TryGetValue(id, out var q))
                _quantities[id] = q = new Quantity(id, id, new eumQuantity(eumItem.eumIItemUndefined, string.Empty));
            return q;
        }

        private Element Find(NetElementType nType, string id)
        {
            return id != null && _elements.TryGetValue(nType, out var list) ? list.FirstOrDefault(e => e.Id == id) : null;
        }

        /// <summary>The element's points; for a reach those at the given chainages (null/empty/[NaN] = all).</summary>
        private static IEnumerable<Point> Select(Element e, IList<double> chainages)
        {
            if (chainages == null || chainages.All(double.IsNaN)) return e.Points;
            return e.Points.Where(p => chainages.Any(c => Math.Abs(c - p.Chainage) < 1e-6));
        }

        private double? At(double?[] series, DateTime t)
        {
            if (series == null || !_timeIndex.TryGetValue(t, out var i) || i >= series.Length) return null;
            var v = series[i];
            return v.HasValue && !double.IsNaN(v.Value) ? v : null;
        }

        private class Element
        {
            public Element(string id, IEnumerable<Point> points)
            {
                Id = id;
                Points = points.ToList();
            }

            public string Id { get; }
            public List<Point> Points { get; }
            public Geometry Geometry { get; set; }
            public string From { get; set; }
            public string To { get; set; }
            public List<IQuantity> Quantities { get; set; }
        }

        private class Point
        {
            public Point(double chainage, double x, double y, Dictionary<string, double?[]> values)
            {
                Chainage = chainage;
                X = x;
                Y = y;
                Values = values ?? new Dictionary<string, double?[]>();
            }

            public double Chainage { get; }
            public double X { get; }
            public double Y { get; }
            public Dictionary<string, double?[]> Values { get; }
            public List<IQuantity> Quantities { get; set; }
        }

        /// <summary>Time series ids "file;eumItemName;chainage;Link|Node|Catchment;elementId".</summary>
        private class TsService : ITsDataService
        {
            private readonly ResultDataset _ds;
            private Dictionary<string, double?[]> _series;

            public TsService(ResultDataset ds)
            {
                _ds = ds;
            }

            public IEnumerable<string> GetIds() => Series.Keys;

            public TsDataPoint GetValue(string id, DateTime time)
            {
                return new TsDataPoint(id != null && Series.TryGetValue(id, out var s) ? _ds.At(s, time) : null);
            }

            private Dictionary<string, double?[]> Series
            {
                get
                {
                    if (_series != null) return _series;
                    _series = new Dictionary<string, double?[]>();
                    var file = Path.GetFileName(_ds.DataSource);
                    foreach (var kv in _ds._elements)
                    {
                        var kind = kv.Key == NetElementType.Reach ? "Link" : kv.Key == NetElementType.Node ? "Node" : "Catchment";
                        foreach (var e in kv.Value)
                        foreach (var p in e.Points)
                        foreach (var q in p.Quantities)
                        {
                            var chainage = double.IsNaN(p.Chainage) ? string.Empty : p.Chainage.ToString("R", CultureInfo.InvariantCulture);
                            var id = string.Join(";", file, q.EumQuantity.Item, chainage, kind, e.Id);
                            if (!_series.ContainsKey(id)) _series.Add(id, p.Values[q.Id]);
                        }
                    }
                    return _series;
                }
            }
        }

        // JSON shape of the result file (README, 'Stand-ins')
        private class JFile
        {
            public List<DateTime> Times { get; set; }
            public Dictionary<string, JQuantity> Quantities { get; set; }
            public List<JNode> Nodes { get; set; }
            public List<JReach> Reaches { get; set; }
            public List<JCatchment> Catchments { get; set; }
        }

        private class JQuantity
        {
            public string Description { get; set; }
            public string Item { get; set; }
            public string Unit { get; set; }
        }

        private class JNode
        {
            public string Id { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public Dictionary<string, double?[]> Values { get; set; }
        }

        private class JReach
        {
            public string Id { get; set; }
            public string From { get; set; }
            public string To { get; set; }
            public List<double[]> Line { get; set; }
            public List<JGrid> Grid { get; set; }
        }

        private class JGrid
        {
            public double Chainage { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public Dictionary<string, double?[]> Values { get; set; }
        }

        private class JCatchment
        {
            public string Id { get; set; }
            public List<double[]> Polygon { get; set; }
            public Dictionary<string, double?[]> Values { get; set; }
        }
    }
}
