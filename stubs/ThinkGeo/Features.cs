// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.Core): Feature and the keyed, ordered GeoCollection<T>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace ThinkGeo.MapSuite.Core
{
    public class Feature
    {
        private readonly BaseShape _shape;

        public Feature(BaseShape baseShape)
        {
            _shape = baseShape;
            Id = Guid.NewGuid().ToString();
            ColumnValues = new Dictionary<string, string>();
        }

        // Each string is "Column:Value", split at the first ':'.
        public Feature(BaseShape baseShape, IEnumerable<string> columnValues) : this(baseShape)
        {
            foreach (var pair in columnValues)
            {
                int colon = pair.IndexOf(':');
                if (colon < 0)
                {
                    ColumnValues[pair] = string.Empty;
                }
                else
                {
                    ColumnValues[pair.Substring(0, colon)] = pair.Substring(colon + 1);
                }
            }
        }

        public Feature(BaseShape baseShape, IDictionary<string, string> columnValues) : this(baseShape)
        {
            foreach (var pair in columnValues)
            {
                ColumnValues[pair.Key] = pair.Value;
            }
        }

        public string Id { get; set; }

        public object Tag { get; set; }

        public Dictionary<string, string> ColumnValues { get; }

        public BaseShape GetShape()
        {
            return _shape;
        }

        // Standard OGC WKB, little endian; null when the feature has no shape.
        public byte[] GetWellKnownBinary()
        {
            if (_shape == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                _shape.WriteWkb(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        // Same Id, a copy of the shape, a new ColumnValues dictionary with the same entries, the same Tag reference.
        public Feature CloneDeep()
        {
            return new Feature(_shape == null ? null : _shape.CloneShape(), ColumnValues) { Id = Id, Tag = Tag };
        }

        // Defined here as the foot of the perpendicular dropped from the other feature's point onto this feature's
        // geometry, i.e. the nearest point of this feature's segments (for a point feature, the point itself).
        // The other feature's point is its own point for a point feature, its first vertex for a line, and the centre
        // of its bounding box for an area.
        public PointShape GetNormalPoint(Feature targetFeature)
        {
            var other = targetFeature.GetShape();
            Vertex from;
            if (other is AreaBaseShape)
            {
                var box = other.GetBoundingBox();
                from = new Vertex(box.CenterX, box.CenterY);
            }
            else
            {
                from = other.GetParts()[0][0];
            }

            var foot = GeometryMath.NearestPoint(_shape, from.X, from.Y);
            return new PointShape(foot.X, foot.Y);
        }

        // The same feature without its column values (Id, shape and Tag kept).
        internal Feature WithoutColumns()
        {
            return new Feature(_shape) { Id = Id, Tag = Tag };
        }
    }

    // A collection in which every item has a unique key; items added without a key get a new Guid key.
    public class GeoCollection<T> : Collection<T>
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, T> _byKey = new Dictionary<string, T>();
        private string _pendingKey;

        public T this[string key] => _byKey[key];

        public void Add(string key, T item)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            _pendingKey = key;
            try
            {
                Add(item);
            }
            finally
            {
                _pendingKey = null;
            }
        }

        public bool Contains(string key)
        {
            return key != null && _byKey.ContainsKey(key);
        }

        // Does nothing when the key is missing.
        public bool Remove(string key)
        {
            int index = key == null ? -1 : _keys.IndexOf(key);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        // The keys in index order.
        public Collection<string> GetKeys()
        {
            return new Collection<string>(new List<string>(_keys));
        }

        // Swaps the item at index with the one after it.
        public void MoveUp(int index)
        {
            Swap(index, index + 1);
        }

        // Swaps the item at index with the one before it.
        public void MoveDown(int index)
        {
            Swap(index, index - 1);
        }

        protected override void InsertItem(int index, T item)
        {
            string key = _pendingKey ?? Guid.NewGuid().ToString();
            if (_byKey.ContainsKey(key))
            {
                throw new ArgumentException("An item with the key '" + key + "' already exists.", nameof(key));
            }

            base.InsertItem(index, item);
            _keys.Insert(index, key);
            _byKey.Add(key, item);
        }

        protected override void RemoveItem(int index)
        {
            _byKey.Remove(_keys[index]);
            _keys.RemoveAt(index);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            _byKey[_keys[index]] = item;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _keys.Clear();
            _byKey.Clear();
        }

        private void Swap(int i, int j)
        {
            if (i < 0 || j < 0 || i >= Count || j >= Count)
            {
                return;
            }

            T item = Items[i];
            Items[i] = Items[j];
            Items[j] = item;
            string key = _keys[i];
            _keys[i] = _keys[j];
            _keys[j] = key;
        }
    }
}
