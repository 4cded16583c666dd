// Stand-in for the maker's LANNOLOR.Tracing library: link connectivity, shortest path between two nodes
// (Dijkstra over the undirected network, link length from its WKB) and forward/backward tracing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANNOLOR.Tracing
{
    public interface IConnections
    {
        IList<string> DownstreamLinks { get; }
        IList<string> UpstreamLinks { get; }
        string UpstreamNodeMUID { get; }
        string DownstreamNodeMUID { get; }
        string TableName { get; }
        byte[] WKB { get; }
    }

    public class Connections : IConnections
    {
        public IList<string> DownstreamLinks { get; set; }
        public IList<string> UpstreamLinks { get; set; }
        public string UpstreamNodeMUID { get; set; }
        public string DownstreamNodeMUID { get; set; }
        public string TableName { get; set; }
        public byte[] WKB { get; set; }
    }

    /// <summary>A link of a result path: its id and the table (overlay) that holds it.</summary>
    public class EdgeInShortestPath
    {
        public EdgeInShortestPath(string edgeMuid, string tableName)
        {
            EdgeMUID = edgeMuid;
            TableName = tableName;
        }

        public string EdgeMUID { get; }
        public string TableName { get; }
    }

    public class Dijkstra
    {
        /// <summary>
        /// The shortest chain of links between two node ids over the undirected network (length from each link's WKB);
        /// null when there is no path.
        /// </summary>
        public List<EdgeInShortestPath> ShortestPath(string fromNode, string toNode, Dictionary<string, IConnections> connections)
        {
            if (fromNode == null || toNode == null || connections == null) return null;
            var adjacent = new Dictionary<string, List<string>>();
            foreach (var kv in connections)
            {
                foreach (var node in new[] { kv.Value.UpstreamNodeMUID, kv.Value.DownstreamNodeMUID })
                {
                    if (string.IsNullOrEmpty(node)) continue;
                    if (!adjacent.TryGetValue(node, out var links)) adjacent[node] = links = new List<string>();
                    links.Add(kv.Key);
                }
            }
            if (fromNode == toNode) return adjacent.ContainsKey(fromNode) ? new List<EdgeInShortestPath>() : null;
            if (!adjacent.ContainsKey(fromNode) || !adjacent.ContainsKey(toNode)) return null;

            var dist = new Dictionary<string, double> { { fromNode, 0 } };
            var via = new Dictionary<string, Tuple<string, string>>(); // node -> (link, previous node)
            var queue = new SortedSet<Tuple<double, string>> { Tuple.Create(0.0, fromNode) };
            while (queue.Count > 0)
            {
                var current = queue.Min;
                queue.Remove(current);
                var node = current.Item2;
                if (node == toNode) break;
                foreach (var link in adjacent[node])
                {
                    var c = connections[link];
                    var other = c.UpstreamNodeMUID == node ? c.DownstreamNodeMUID : c.UpstreamNodeMUID;
                    if (string.IsNullOrEmpty(other)) continue;
                    var d = current.Item1 + Wkb.Length(c.WKB);
                    if (dist.TryGetValue(other, out var known) && known <= d) continue;
                    if (dist.ContainsKey(other)) queue.Remove(Tuple.Create(known, other));
                    dist[other] = d;
                    via[other] = Tuple.Create(link, node);
                    queue.Add(Tuple.Create(d, other));
                }
            }
            if (!via.ContainsKey(toNode)) return null;

            var path = new List<EdgeInShortestPath>();
            for (var n = toNode; n != fromNode; n = via[n].Item2)
            {
                path.Add(new EdgeInShortestPath(via[n].Item1, connections[via[n].Item1].TableName));
            }
            path.Reverse();
            return path;
        }
    }

    /// <summary>Links reached downstream (from → to) of the flag nodes through links whose mapping is true.</summary>
    public class ForwardTracing
    {
        public List<EdgeInShortestPath> Trace(List<string> flagNodes, Dictionary<string, IConnections> connections, Dictionary<string, bool> mapping)
        {
            return Tracer.Trace(flagNodes, connections, mapping, c => c.UpstreamNodeMUID, c => c.DownstreamNodeMUID);
        }
    }

    /// <summary>Links reached upstream (to → from) of the flag nodes through links whose mapping is true.</summary>
    public class BackwardTracing
    {
        public List<EdgeInShortestPath> Trace(List<string> flagNodes, Dictionary<string, IConnections> connections, Dictionary<string, bool> mapping)
        {
            return Tracer.Trace(flagNodes, connections, mapping, c => c.DownstreamNodeMUID, c => c.UpstreamNodeMUID);
        }
    }

    internal static class Tracer
    {
        /// <summary>Breadth-first from the flag nodes: enter a link at its 'entry' node, leave at its 'exit' node.</summary>
        public static List<EdgeInShortestPath> Trace(List<string> flagNodes, Dictionary<string, IConnections> connections,
            Dictionary<string, bool> mapping, Func<IConnections, string> entry, Func<IConnections, string> exit)
        {
            var result = new List<EdgeInShortestPath>();
            if (flagNodes == null || connections == null || mapping == null) return result;
            var byEntry = connections.Where(kv => !string.IsNullOrEmpty(entry(kv.Value)))
                .GroupBy(kv => entry(kv.Value)).ToDictionary(g => g.Key, g => g.Select(kv => kv.Key).ToList());
            var seenNodes = new HashSet<string>(flagNodes);
            var seenLinks = new HashSet<string>();
            var queue = new Queue<string>(flagNodes);
            while (queue.Count > 0)
            {
                if (!byEntry.TryGetValue(queue.Dequeue(), out var links)) continue;
                foreach (var link in links)
                {
                    if (!mapping.TryGetValue(link, out var on) || !on || !seenLinks.Add(link)) continue;
                    var c = connections[link];
                    result.Add(new EdgeInShortestPath(link, c.TableName));
                    var next = exit(c);
                    if (!string.IsNullOrEmpty(next) && seenNodes.Add(next)) queue.Enqueue(next);
                }
            }
            return result;
        }
    }

    /// <summary>Length of an OGC WKB LineString (2D, little-endian, as the map writes it).</summary>
    internal static class Wkb
    {
        public static double Length(byte[] wkb)
        {
            var reader = new BinaryReader(new MemoryStream(wkb));
            reader.ReadByte(); // byte order: 1 = little-endian
            reader.ReadUInt32(); // geometry type: 2 = LineString
            var count = reader.ReadUInt32();
            double total = 0, px = 0, py = 0;
            for (int i = 0; i < count; i++)
            {
                var x = reader.ReadDouble();
                var y = reader.ReadDouble();
                if (i > 0) total += Math.Sqrt((x - px) * (x - px) + (y - py) * (y - py));
                px = x;
                py = y;
            }
            return total;
        }
    }
}
