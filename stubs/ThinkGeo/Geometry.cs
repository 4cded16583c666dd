// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.Core): shapes, vertices, screen points and ExtentHelper.
// The geometry is real and planar: distances, intersections and areas are computed in the shape's unit and
// converted to metres with the unit's factor (a degree is taken as 111319.49 m, the equatorial length).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    public struct Vertex
    {
        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vertex(PointShape point) : this(point.X, point.Y)
        {
        }

        internal double X { get; }

        internal double Y { get; }
    }

    public struct ScreenPointF
    {
        public ScreenPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public abstract class BaseShape
    {
        /// <summary>
        /// The distanceUnit argument is ignored in this stub, which always returns metres; ThinkGeo
        /// converts the result to the requested DistanceUnit.
        /// </summary>
        public double GetDistanceTo(BaseShape targetShape, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            return GeometryMath.Distance(this, targetShape) * GeometryMath.MetresPerUnit(shapeUnit);
        }

        public RectangleShape GetBoundingBox()
        {
            var all = GetParts().SelectMany(p => p).ToList();
            return new RectangleShape(all.Min(v => v.X), all.Max(v => v.Y), all.Max(v => v.X), all.Min(v => v.Y));
        }

        // The shape as chains of vertices: a point is one chain of one vertex, rings are closed chains.
        internal abstract IList<Vertex[]> GetParts();

        internal abstract BaseShape CloneShape();

        internal abstract void WriteWkb(BinaryWriter writer);

        internal static void WriteWkbHeader(BinaryWriter writer, uint geometryType)
        {
            writer.Write((byte)1); // little endian
            writer.Write(geometryType);
        }

        internal static void WriteWkbPoints(BinaryWriter writer, Vertex[] points)
        {
            writer.Write((uint)points.Length);
            foreach (var v in points)
            {
                writer.Write(v.X);
                writer.Write(v.Y);
            }
        }

        internal static Vertex[] Close(IList<Vertex> ring)
        {
            var result = ring.ToList();
            if (result.Count > 0 && (result[0].X != result[result.Count - 1].X || result[0].Y != result[result.Count - 1].Y))
            {
                result.Add(result[0]);
            }

            return result.ToArray();
        }
    }

    public abstract class AreaBaseShape : BaseShape
    {
        // Returns a new shape shrunk about its centre; the argument is left as it is.
        public static AreaBaseShape ScaleDown(AreaBaseShape targetShape, double percentage)
        {
            return targetShape.Scale(1 / (1 + percentage / 100));
        }

        internal abstract AreaBaseShape Scale(double factor);

        // Even-odd rule over the rings.
        internal bool Contains(double x, double y)
        {
            bool inside = false;
            foreach (var ring in GetParts())
            {
                for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
                {
                    if ((ring[i].Y > y) != (ring[j].Y > y)
                        && x < (ring[j].X - ring[i].X) * (y - ring[i].Y) / (ring[j].Y - ring[i].Y) + ring[i].X)
                    {
                        inside = !inside;
                    }
                }
            }

            return inside;
        }

        internal static IEnumerable<Vertex> ScaleVertices(IEnumerable<Vertex> vertices, RectangleShape box, double factor)
        {
            double cx = (box.MinX + box.MaxX) / 2, cy = (box.MinY + box.MaxY) / 2;
            return vertices.Select(v => new Vertex(cx + (v.X - cx) * factor, cy + (v.Y - cy) * factor)).ToList();
        }
    }

    public class PointShape : BaseShape
    {
        public PointShape(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        internal override IList<Vertex[]> GetParts()
        {
            return new[] { new[] { new Vertex(X, Y) } };
        }

        internal override BaseShape CloneShape()
        {
            return new PointShape(X, Y);
        }

        internal override void WriteWkb(BinaryWriter writer)
        {
            WriteWkbHeader(writer, 1);
            writer.Write(X);
            writer.Write(Y);
        }
    }

    public class LineShape : BaseShape
    {
        public LineShape(IEnumerable<Vertex> vertices)
        {
            Vertices = vertices.ToList();
        }

        internal List<Vertex> Vertices { get; }

        internal override IList<Vertex[]> GetParts()
        {
            return new[] { Vertices.ToArray() };
        }

        internal override BaseShape CloneShape()
        {
            return new LineShape(Vertices);
        }

        internal override void WriteWkb(BinaryWriter writer)
        {
            WriteWkbHeader(writer, 2);
            WriteWkbPoints(writer, Vertices.ToArray());
        }
    }

    public class RingShape : AreaBaseShape
    {
        public RingShape(IEnumerable<Vertex> vertices)
        {
            Vertices = vertices.ToList();
        }

        internal List<Vertex> Vertices { get; }

        internal override IList<Vertex[]> GetParts()
        {
            return new[] { Close(Vertices) };
        }

        internal override BaseShape CloneShape()
        {
            return new RingShape(Vertices);
        }

        internal override AreaBaseShape Scale(double factor)
        {
            return new RingShape(ScaleVertices(Vertices, GetBoundingBox(), factor));
        }

        internal override void WriteWkb(BinaryWriter writer)
        {
            WriteWkbHeader(writer, 3);
            writer.Write(1u);
            WriteWkbPoints(writer, Close(Vertices));
        }
    }

    /// <summary>
    /// This stub keeps only an outer ring, whereas ThinkGeo's PolygonShape also has inner rings
    /// (holes), so holes are neither drawn, tested nor written here.
    /// </summary>
    public class PolygonShape : AreaBaseShape
    {
        public PolygonShape(RingShape outerRing)
        {
            OuterRing = outerRing;
        }

        internal RingShape OuterRing { get; }

        internal override IList<Vertex[]> GetParts()
        {
            return OuterRing.GetParts();
        }

        internal override BaseShape CloneShape()
        {
            return new PolygonShape((RingShape)OuterRing.CloneShape());
        }

        internal override AreaBaseShape Scale(double factor)
        {
            return new PolygonShape((RingShape)OuterRing.Scale(factor));
        }

        internal override void WriteWkb(BinaryWriter writer)
        {
            OuterRing.WriteWkb(writer);
        }
    }

    public class RectangleShape : AreaBaseShape
    {
        public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            MinX = Math.Min(upperLeftX, lowerRightX);
            MaxX = Math.Max(upperLeftX, lowerRightX);
            MinY = Math.Min(upperLeftY, lowerRightY);
            MaxY = Math.Max(upperLeftY, lowerRightY);
        }

        public RectangleShape(PointShape upperLeftPoint, PointShape lowerRightPoint)
            : this(upperLeftPoint.X, upperLeftPoint.Y, lowerRightPoint.X, lowerRightPoint.Y)
        {
        }

        public double Width => MaxX - MinX;

        public double Height => MaxY - MinY;

        public PointShape LowerLeftPoint => new PointShape(MinX, MinY);

        public PointShape UpperLeftPoint => new PointShape(MinX, MaxY);

        public PointShape LowerRightPoint => new PointShape(MaxX, MinY);

        internal double MinX { get; private set; }

        internal double MinY { get; private set; }

        internal double MaxX { get; private set; }

        internal double MaxY { get; private set; }

        internal double CenterX => (MinX + MaxX) / 2;

        internal double CenterY => (MinY + MaxY) / 2;

        /// <summary>
        /// Only Hectares and Acres are converted in this stub, and every other AreaUnit gives
        /// square metres, whereas ThinkGeo converts to each AreaUnit it defines.
        /// </summary>
        public double GetArea(GeographyUnit shapeUnit, AreaUnit returningUnit)
        {
            double factor = GeometryMath.MetresPerUnit(shapeUnit);
            return Width * Height * factor * factor / GeometryMath.SquareMetresPerUnit(returningUnit);
        }

        // Never null: rectangles that do not overlap give a zero-area rectangle.
        public RectangleShape GetIntersection(RectangleShape targetShape)
        {
            double minX = Math.Max(MinX, targetShape.MinX), maxX = Math.Min(MaxX, targetShape.MaxX);
            double minY = Math.Max(MinY, targetShape.MinY), maxY = Math.Min(MaxY, targetShape.MaxY);
            if (minX > maxX || minY > maxY)
            {
                return new RectangleShape(minX, minY, minX, minY);
            }

            return new RectangleShape(minX, maxY, maxX, minY);
        }

        // Changes this rectangle in place.
        public void ExpandToInclude(RectangleShape targetShape)
        {
            MinX = Math.Min(MinX, targetShape.MinX);
            MinY = Math.Min(MinY, targetShape.MinY);
            MaxX = Math.Max(MaxX, targetShape.MaxX);
            MaxY = Math.Max(MaxY, targetShape.MaxY);
        }

        // Enlarges width and height by the percentage, in place, about the centre.
        public void ScaleUp(double percentage)
        {
            Resize(1 + percentage / 100);
        }

        // The inverse of ScaleUp, in place.
        public void ScaleDown(double percentage)
        {
            Resize(1 / (1 + percentage / 100));
        }

        internal RectangleShape Copy()
        {
            return new RectangleShape(MinX, MaxY, MaxX, MinY);
        }

        internal void Resize(double factor)
        {
            double cx = CenterX, cy = CenterY, hw = Width * factor / 2, hh = Height * factor / 2;
            MinX = cx - hw;
            MaxX = cx + hw;
            MinY = cy - hh;
            MaxY = cy + hh;
        }

        internal override IList<Vertex[]> GetParts()
        {
            return new[]
            {
                new[] { new Vertex(MinX, MinY), new Vertex(MaxX, MinY), new Vertex(MaxX, MaxY), new Vertex(MinX, MaxY), new Vertex(MinX, MinY) }
            };
        }

        internal override BaseShape CloneShape()
        {
            return Copy();
        }

        internal override AreaBaseShape Scale(double factor)
        {
            var copy = Copy();
            copy.Resize(factor);
            return copy;
        }

        internal override void WriteWkb(BinaryWriter writer)
        {
            WriteWkbHeader(writer, 3);
            writer.Write(1u);
            WriteWkbPoints(writer, GetParts()[0]);
        }
    }

    public static class ExtentHelper
    {
        // Screen (0,0) is the upper left corner of the extent; screen Y grows downwards.
        public static PointShape ToWorldCoordinate(RectangleShape worldExtent, float screenX, float screenY, float screenWidth, float screenHeight)
        {
            return new PointShape(worldExtent.MinX + screenX * worldExtent.Width / screenWidth,
                                  worldExtent.MaxY - screenY * worldExtent.Height / screenHeight);
        }

        // The scale denominator: extent width in metres over the screen width in metres (96 dpi).
        public static double GetScale(RectangleShape worldExtent, float screenWidth, GeographyUnit worldExtentUnit)
        {
            return worldExtent.Width * GeometryMath.MetresPerUnit(worldExtentUnit) / (screenWidth / 96.0 * 0.0254);
        }

        public static double GetWorldDistanceBetweenTwoScreenPoints(RectangleShape worldExtent, float x1, float y1, float x2, float y2,
            float screenWidth, float screenHeight, GeographyUnit worldExtentUnit, DistanceUnit distanceUnit)
        {
            var p1 = ToWorldCoordinate(worldExtent, x1, y1, screenWidth, screenHeight);
            var p2 = ToWorldCoordinate(worldExtent, x2, y2, screenWidth, screenHeight);
            return p1.GetDistanceTo(p2, worldExtentUnit, distanceUnit);
        }

        // A new rectangle with the same centre, enlarged in one direction to the screen's aspect ratio.
        public static RectangleShape GetDrawingExtent(RectangleShape worldExtent, float screenWidth, float screenHeight)
        {
            var result = worldExtent.Copy();
            if (screenWidth <= 0 || screenHeight <= 0 || (worldExtent.Width <= 0 && worldExtent.Height <= 0))
            {
                return result;
            }

            double screenRatio = screenWidth / (double)screenHeight;
            double width = worldExtent.Width, height = worldExtent.Height;
            if (width / screenRatio > height)
            {
                height = width / screenRatio;
            }
            else
            {
                width = height * screenRatio;
            }

            return new RectangleShape(result.CenterX - width / 2, result.CenterY + height / 2, result.CenterX + width / 2, result.CenterY - height / 2);
        }
    }

    internal static class GeometryMath
    {
        internal const double MetresPerDegree = 111319.49079327357;

        internal static double MetresPerUnit(GeographyUnit unit)
        {
            return unit == GeographyUnit.DecimalDegree ? MetresPerDegree : 1;
        }

        internal static double SquareMetresPerUnit(AreaUnit unit)
        {
            switch (unit)
            {
                case AreaUnit.Hectares: return 10000;
                case AreaUnit.Acres: return 4046.8564224;
                default: return 1;
            }
        }

        // Minimum planar distance between two shapes; 0 when they touch, cross or one lies inside an area of the other.
        internal static double Distance(BaseShape a, BaseShape b)
        {
            var partsA = a.GetParts();
            var partsB = b.GetParts();
            if (HasVertexInside(a, partsB) || HasVertexInside(b, partsA))
            {
                return 0;
            }

            double best = double.MaxValue;
            foreach (var sa in Segments(partsA))
            {
                foreach (var sb in Segments(partsB))
                {
                    best = Math.Min(best, SegmentDistance(sa.Item1, sa.Item2, sb.Item1, sb.Item2));
                    if (best == 0)
                    {
                        return 0;
                    }
                }
            }

            return best;
        }

        // The point of the shape's segments (or the point itself) nearest to (x, y).
        internal static Vertex NearestPoint(BaseShape shape, double x, double y)
        {
            var p = new Vertex(x, y);
            Vertex best = p;
            double bestDistance = double.MaxValue;
            foreach (var s in Segments(shape.GetParts()))
            {
                var candidate = Project(p, s.Item1, s.Item2);
                double d = Length(p, candidate);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = candidate;
                }
            }

            return best;
        }

        private static bool HasVertexInside(BaseShape shape, IList<Vertex[]> parts)
        {
            var area = shape as AreaBaseShape;
            return area != null && parts.Any(part => part.Any(v => area.Contains(v.X, v.Y)));
        }

        private static IEnumerable<Tuple<Vertex, Vertex>> Segments(IList<Vertex[]> parts)
        {
            foreach (var part in parts)
            {
                if (part.Length == 1)
                {
                    yield return Tuple.Create(part[0], part[0]);
                }

                for (int i = 0; i + 1 < part.Length; i++)
                {
                    yield return Tuple.Create(part[i], part[i + 1]);
                }
            }
        }

        private static double SegmentDistance(Vertex p1, Vertex p2, Vertex q1, Vertex q2)
        {
            double d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            {
                return 0;
            }

            return Math.Min(Math.Min(Length(p1, Project(p1, q1, q2)), Length(p2, Project(p2, q1, q2))),
                            Math.Min(Length(q1, Project(q1, p1, p2)), Length(q2, Project(q2, p1, p2))));
        }

        private static double Cross(Vertex a, Vertex b, Vertex p)
        {
            return (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
        }

        private static Vertex Project(Vertex p, Vertex a, Vertex b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
            return new Vertex(a.X + t * dx, a.Y + t * dy);
        }

        private static double Length(Vertex a, Vertex b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
