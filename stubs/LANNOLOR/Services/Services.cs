// Stand-in for the maker's LANNOLOR.Services libraries: EventArgs<T>, the GIS feature model
// (Feature, Geometry, Position, FeatureCollection) and the time-series service interface.
using System;
using System.Collections.Generic;

namespace LANNOLOR.Services
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; }
    }
}

namespace LANNOLOR.Services.GIS
{
    public class Position
    {
        public Position(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public override string ToString() => "(" + X + ", " + Y + ")";
    }

    /// <summary>Coordinates: a Position (point), List&lt;Position&gt; (line) or List&lt;List&lt;Position&gt;&gt; (polygon rings).</summary>
    public class Geometry
    {
        public Geometry(object coordinates)
        {
            Coordinates = coordinates;
        }

        public object Coordinates { get; }
    }

    public class Feature
    {
        public Feature(Geometry geometry, Dictionary<string, object> attributes)
        {
            Geometry = geometry;
            AttributeValues = attributes ?? new Dictionary<string, object>();
        }

        public Geometry Geometry { get; }
        public IDictionary<string, object> AttributeValues { get; }
    }

    public class FeatureCollection
    {
        public IList<Feature> Features { get; } = new List<Feature>();
    }
}

namespace LANNOLOR.Services.TimeSeries
{
    public interface ITsDataService
    {
        /// <summary>Ids "file;eumItemName;chainage;Link|Node|Catchment;elementId".</summary>
        IEnumerable<string> GetIds();

        /// <summary>The value at that time; never null itself, its Value is null when absent.</summary>
        TsDataPoint GetValue(string id, DateTime time);
    }

    public class TsDataPoint
    {
        public TsDataPoint(double? value)
        {
            Value = value;
        }

        public double? Value { get; }
    }
}
