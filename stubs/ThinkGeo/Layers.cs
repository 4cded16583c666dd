// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.Core): layers, the in-memory feature layer and its queries,
// zoom level styles, and the adornment layers (legend, scale bar, background).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    public abstract class Layer
    {
        protected Layer()
        {
            Name = string.Empty;
            IsVisible = true;
        }

        public string Name { get; set; }

        public bool IsVisible { get; set; }

        // Draws whether visible or not: the overlays skip invisible layers.
        public void Draw(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            DrawCore(canvas, labelsInAllLayers);
        }

        protected abstract void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers);
    }

    public class FeatureSourceColumn
    {
        // The column name is not used: features keep their values by name.
        public FeatureSourceColumn(string columnName)
        {
        }

        // Type and length are not used.
        public FeatureSourceColumn(string columnName, string typeName, int maxLength) : this(columnName)
        {
        }
    }

    public class ZoomLevel
    {
        public PointStyle DefaultPointStyle { get; set; }

        public LineStyle DefaultLineStyle { get; set; }

        public AreaStyle DefaultAreaStyle { get; set; }

        public TextStyle DefaultTextStyle { get; set; }

        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }
    }

    // Only the first zoom level exists; its styles apply at every scale.
    public class ZoomLevelSet
    {
        public ZoomLevel ZoomLevel01 { get; } = new ZoomLevel();
    }

    public class InMemoryFeatureLayer : Layer
    {
        public InMemoryFeatureLayer()
        {
            InternalFeatures = new GeoCollection<Feature>();
            Columns = new Collection<FeatureSourceColumn>();
            ZoomLevelSet = new ZoomLevelSet();
            QueryTools = new QueryTools(this);
        }

        // The features are keyed by their Id (a feature whose Id is already taken gets a generated key).
        public InMemoryFeatureLayer(IEnumerable<FeatureSourceColumn> columns, IEnumerable<Feature> features) : this()
        {
            foreach (var column in columns)
            {
                Columns.Add(column);
            }

            foreach (var feature in features)
            {
                if (feature.Id != null && !InternalFeatures.Contains(feature.Id))
                {
                    InternalFeatures.Add(feature.Id, feature);
                }
                else
                {
                    InternalFeatures.Add(feature);
                }
            }
        }

        // Usable whether the layer is open or not.
        public GeoCollection<Feature> InternalFeatures { get; }

        public Collection<FeatureSourceColumn> Columns { get; }

        public ZoomLevelSet ZoomLevelSet { get; }

        public QueryTools QueryTools { get; }

        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        // The union of the features' extents; null when no feature has a shape.
        public RectangleShape GetBoundingBox()
        {
            RectangleShape result = null;
            foreach (var shape in InternalFeatures.Select(f => f.GetShape()).Where(s => s != null))
            {
                if (result == null)
                {
                    result = shape.GetBoundingBox();
                }
                else
                {
                    result.ExpandToInclude(shape.GetBoundingBox());
                }
            }

            return result;
        }

        // Draws with the first zoom level's styles: areas, lines, points, then labels.
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var level = ZoomLevelSet.ZoomLevel01;
            var features = InternalFeatures.Where(f => f.GetShape() != null).ToList();
            Style.DrawWithStyles(features, canvas, new Collection<SimpleCandidate>(), labelsInAllLayers,
                level.DefaultAreaStyle, level.DefaultLineStyle, level.DefaultPointStyle, level.DefaultTextStyle);
        }
    }

    // Queries on a layer's features with real distances. With AllColumns the stored features themselves are returned;
    // with NoColumns copies without column values (same Id, shape and Tag reference).
    public class QueryTools
    {
        private readonly InMemoryFeatureLayer _layer;

        internal QueryTools(InMemoryFeatureLayer layer)
        {
            _layer = layer;
        }

        public Collection<Feature> GetFeaturesWithinDistanceOf(BaseShape targetShape, GeographyUnit unitOfData, DistanceUnit distanceUnit,
            double distance, ReturningColumnsType returningColumnType)
        {
            double limit = distance / GeometryMath.MetresPerUnit(unitOfData);
            var box = targetShape.GetBoundingBox();
            return Select(shape =>
            {
                var b = shape.GetBoundingBox();
                return b.MinX - box.MaxX <= limit && box.MinX - b.MaxX <= limit && b.MinY - box.MaxY <= limit && box.MinY - b.MaxY <= limit
                       && GeometryMath.Distance(shape, targetShape) <= limit;
            }, returningColumnType);
        }

        // The features whose geometry meets the box.
        public Collection<Feature> GetFeaturesInsideBoundingBox(RectangleShape boundingBox, ReturningColumnsType returningColumnType)
        {
            return Select(shape => GeometryMath.Distance(shape, boundingBox) == 0, returningColumnType);
        }

        private Collection<Feature> Select(Func<BaseShape, bool> predicate, ReturningColumnsType returningColumnType)
        {
            var result = new Collection<Feature>();
            foreach (var feature in _layer.InternalFeatures.Where(f => f.GetShape() != null && predicate(f.GetShape())))
            {
                result.Add(returningColumnType == ReturningColumnsType.AllColumns ? feature : feature.WithoutColumns());
            }

            return result;
        }
    }

    // Fills the whole canvas.
    public class BackgroundLayer : Layer
    {
        private readonly GeoSolidBrush _brush;

        public BackgroundLayer(GeoSolidBrush backgroundBrush)
        {
            _brush = backgroundBrush;
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            using (var path = new GraphicsPath())
            using (var brush = new SolidBrush(_brush.Color.ToColor()))
            {
                path.AddRectangle(new RectangleF(0, 0, canvas.Width, canvas.Height));
                canvas.DrawPath(path, brush, null);
            }
        }
    }

    public abstract class AdornmentLayer : Layer
    {
        public AdornmentLocation Location { get; set; }

        public float XOffsetInPixel { get; set; }

        public float YOffsetInPixel { get; set; }

        // Top-left screen position for an adornment of the given size at Location, shifted by the offsets.
        // With UseOffsets it is (XOffsetInPixel, YOffsetInPixel).
        protected ScreenPointF GetDrawingLocation(GeoCanvas canvas, float adornmentWidth, float adornmentHeight)
        {
            float right = canvas.Width - adornmentWidth, bottom = canvas.Height - adornmentHeight, x = 0, y = 0;
            switch (Location)
            {
                case AdornmentLocation.UpperCenter: x = right / 2; break;
                case AdornmentLocation.UpperRight: x = right; break;
                case AdornmentLocation.CenterLeft: y = bottom / 2; break;
                case AdornmentLocation.CenterRight: x = right; y = bottom / 2; break;
                case AdornmentLocation.LowerLeft: y = bottom; break;
                case AdornmentLocation.LowerCenter: x = right / 2; y = bottom; break;
                case AdornmentLocation.LowerRight: x = right; y = bottom; break;
            }

            return new ScreenPointF(x + XOffsetInPixel, y + YOffsetInPixel);
        }
    }

    public class LegendItem
    {
        private const float ImageWidth = 16;

        public TextStyle TextStyle { get; set; }

        public Style ImageStyle { get; set; }

        public float ImageLeftPadding { get; set; }

        // 0: one and a half lines of the text's font.
        public float Height { get; set; }

        internal float RowHeight => Height > 0 ? Height : TextStyle != null ? TextStyle.Font.PixelHeight * 1.5f : 18;

        // The image style's sample, then TextStyle.TextColumnName as literal text.
        internal void Draw(GeoCanvas canvas, float left, float top)
        {
            float x = left + ImageLeftPadding, height = RowHeight;
            if (ImageStyle != null)
            {
                ImageStyle.DrawSample(canvas, new RectangleF(x, top + 2, ImageWidth, Math.Max(1, height - 4)));
                x += ImageWidth + 4;
            }

            TextStyle?.DrawLiteral(canvas, x + 2, top + height / 2);
        }
    }

    // Title and items stacked from the top of the box [location, location + (Width, Height)].
    public class LegendAdornmentLayer : AdornmentLayer
    {
        public LegendAdornmentLayer()
        {
            LegendItems = new Collection<LegendItem>();
        }

        public AreaStyle BackgroundMask { get; set; }

        // Kept; the mask's own colours give its transparency.
        public int Transparency { get; set; }

        public Collection<LegendItem> LegendItems { get; }

        public float Width { get; set; }

        public float Height { get; set; }

        public LegendItem Title { get; set; }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var origin = GetDrawingLocation(canvas, Width, Height);
            var box = new RectangleF(origin.X, origin.Y, Width, Height);
            BackgroundMask?.DrawSample(canvas, box);
            float top = box.Top + 3;
            var items = Title == null ? LegendItems : new[] { Title }.Concat(LegendItems);
            foreach (var item in items.ToList())
            {
                if (top >= box.Bottom)
                {
                    break;
                }

                item.Draw(canvas, box.Left, top);
                top += item.RowHeight;
            }
        }
    }

    // A plain bar of a round length (1, 2 or 5 times a power of ten metres) up to 100 pixels long, with its length written above.
    public class ScaleBarAdornmentLayer : AdornmentLayer
    {
        public UnitSystem UnitFamily { get; set; }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            double metresPerPixel = canvas.CurrentWorldExtent.Width * GeometryMath.MetresPerUnit(canvas.MapUnit) / canvas.Width;
            if (!(metresPerPixel > 0) || double.IsInfinity(metresPerPixel))
            {
                return;
            }

            double target = metresPerPixel * 100, power = Math.Pow(10, Math.Floor(Math.Log10(target)));
            double length = power * (target / power >= 5 ? 5 : target / power >= 2 ? 2 : 1);
            float barWidth = (float)(length / metresPerPixel);
            var origin = GetDrawingLocation(canvas, 120, 34);
            string text = length >= 1000 ? (length / 1000).ToString("g", CultureInfo.InvariantCulture) + " km"
                                         : length.ToString("g", CultureInfo.InvariantCulture) + " m";
            using (var path = new GraphicsPath())
            using (var brush = new SolidBrush(Color.Black))
            {
                path.AddRectangle(new RectangleF(origin.X + 10, origin.Y + 22, barWidth, 4));
                canvas.DrawPath(path, brush, null);
            }

            canvas.DrawText(text, new GeoFont("Arial", 8), new GeoSolidBrush(GeoColor.StandardColors.Black), origin.X + 10, origin.Y + 12, false);
        }
    }
}
