// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.Core): styles, the preset style holders, colours, brushes, pens, fonts.
// Styles draw plainly with GDI+: points as symbols or images, lines with their pen, areas filled and outlined.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    public abstract class Style
    {
        public void Draw(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers)
        {
            DrawCore(features, canvas, labelsInThisLayer, labelsInAllLayers);
        }

        protected abstract void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers);

        // Draws the style's symbol into a legend cell given in screen coordinates.
        internal virtual void DrawSample(GeoCanvas canvas, RectangleF cell)
        {
        }

        // The features of the wanted geometry kind whose shapes reach into the canvas extent.
        internal static IEnumerable<BaseShape> ShapesInView<TShape>(IEnumerable<Feature> features, GeoCanvas canvas)
        {
            return features.Select(f => f.GetShape()).Where(s => s is TShape && canvas.IsInView(s));
        }

        internal static void DrawWithStyles(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers, params Style[] styles)
        {
            foreach (var style in styles.Where(s => s != null))
            {
                style.Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
            }
        }
    }

    public class PointStyle : Style
    {
        private readonly GeoImage _image;
        private readonly PointSymbolType _symbolType;
        private readonly GeoSolidBrush _fillBrush;
        private readonly int _size;

        public PointStyle(GeoImage image)
        {
            _image = image;
        }

        public PointStyle(PointSymbolType symbolType, GeoSolidBrush fillBrush, int size)
        {
            _symbolType = symbolType;
            _fillBrush = fillBrush;
            _size = size;
        }

        public float XOffsetInPixel { get; set; }

        public float YOffsetInPixel { get; set; }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers)
        {
            foreach (PointShape point in ShapesInView<PointShape>(features, canvas))
            {
                var p = canvas.ToScreen(point.X, point.Y);
                DrawSymbol(canvas, p.X + XOffsetInPixel, p.Y + YOffsetInPixel, 1);
            }
        }

        internal override void DrawSample(GeoCanvas canvas, RectangleF cell)
        {
            float largest = _image != null ? Math.Max(_image.GetWidth(), _image.GetHeight()) : _size;
            DrawSymbol(canvas, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, Math.Min(1, cell.Height / Math.Max(1, largest)));
        }

        private void DrawSymbol(GeoCanvas canvas, float x, float y, float zoom)
        {
            if (_image != null)
            {
                canvas.DrawImage(_image.Image, x, y, _image.GetWidth() * zoom, _image.GetHeight() * zoom, 0);
                return;
            }

            float r = _size * zoom / 2f;
            using (var path = new GraphicsPath())
            using (var brush = new SolidBrush(_fillBrush.Color.ToColor()))
            {
                // Only Diamond gets its own shape in this stub, and every other symbol type is
                // drawn as a circle. ThinkGeo draws each PointSymbolType as its own figure, such
                // as a square or a triangle.
                if (_symbolType == PointSymbolType.Diamond)
                {
                    path.AddPolygon(new[] { new PointF(x, y - r), new PointF(x + r, y), new PointF(x, y + r), new PointF(x - r, y) });
                }
                else
                {
                    path.AddEllipse(x - r, y - r, 2 * r, 2 * r);
                }

                canvas.DrawPath(path, brush, null);
            }
        }
    }

    public class LineStyle : Style
    {
        public LineStyle(GeoPen outerPen)
        {
            OuterPen = outerPen;
        }

        internal GeoPen OuterPen { get; }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers)
        {
            using (var pen = OuterPen.ToPen())
            {
                foreach (var line in ShapesInView<LineShape>(features, canvas))
                {
                    using (var path = canvas.ToScreenPath(line))
                    {
                        canvas.DrawPath(path, null, pen);
                    }
                }
            }
        }

        internal override void DrawSample(GeoCanvas canvas, RectangleF cell)
        {
            using (var pen = OuterPen.ToPen())
            using (var path = new GraphicsPath())
            {
                path.AddLine(cell.Left, cell.Top + cell.Height / 2, cell.Right, cell.Top + cell.Height / 2);
                canvas.DrawPath(path, null, pen);
            }
        }
    }

    public class AreaStyle : Style
    {
        // Draws nothing.
        public AreaStyle()
        {
        }

        public AreaStyle(GeoSolidBrush fillBrush)
        {
            FillBrush = fillBrush;
        }

        internal GeoSolidBrush FillBrush { get; set; }

        internal GeoPen OutlinePen { get; set; }

        // When set, the fill is a linear gradient from FillBrush's colour to this one.
        internal GeoColor? GradientToColor { get; set; }

        internal float GradientAngle { get; set; }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers)
        {
            foreach (var area in ShapesInView<AreaBaseShape>(features, canvas))
            {
                using (var path = canvas.ToScreenPath(area))
                {
                    Fill(canvas, path);
                }
            }
        }

        internal override void DrawSample(GeoCanvas canvas, RectangleF cell)
        {
            using (var path = new GraphicsPath())
            {
                path.AddRectangle(cell);
                Fill(canvas, path);
            }
        }

        private void Fill(GeoCanvas canvas, GraphicsPath path)
        {
            using (var brush = CreateBrush(path.GetBounds()))
            using (var pen = OutlinePen?.ToPen())
            {
                canvas.DrawPath(path, brush, pen);
            }
        }

        private Brush CreateBrush(RectangleF bounds)
        {
            if (FillBrush == null)
            {
                return null;
            }

            if (GradientToColor == null || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return new SolidBrush(FillBrush.Color.ToColor());
            }

            return new LinearGradientBrush(bounds, FillBrush.Color.ToColor(), GradientToColor.Value.ToColor(), GradientAngle);
        }
    }

    public class TextStyle : Style
    {
        public TextStyle(string textColumnName, GeoFont font, GeoSolidBrush textSolidBrush)
        {
            TextColumnName = textColumnName;
            Font = font;
            TextBrush = textSolidBrush;
        }

        // On a feature layer: the column whose value is the label. In a legend item: the literal text.
        public string TextColumnName { get; set; }

        public float XOffsetInPixel { get; set; }

        public float YOffsetInPixel { get; set; }

        /// <summary>
        /// In this stub, this and the next four settings are only stored, and no code here reads
        /// them. In ThinkGeo they decide where labels are placed and whether duplicate or
        /// overlapping labels are dropped.
        /// </summary>
        public bool FittingLineInScreen { get; set; }

        public LabelDuplicateRule DuplicateRule { get; set; }

        public LabelOverlappingRule OverlappingRule { get; set; }

        public PointPlacement PointPlacement { get; set; }

        public int GridSize { get; set; }

        internal GeoFont Font { get; }

        internal GeoSolidBrush TextBrush { get; }

        // Labels are centred above their anchor: a point, the middle vertex of a line, the centre of an area's box.
        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers)
        {
            string text;
            foreach (var feature in features)
            {
                var shape = feature.GetShape();
                if (shape == null || TextColumnName == null || !feature.ColumnValues.TryGetValue(TextColumnName, out text) || !canvas.IsInView(shape))
                {
                    continue;
                }

                PointF p;
                if (shape is AreaBaseShape)
                {
                    var box = shape.GetBoundingBox();
                    p = canvas.ToScreen(box.CenterX, box.CenterY);
                }
                else
                {
                    var vertices = shape.GetParts()[0];
                    var anchor = vertices[vertices.Length / 2];
                    p = canvas.ToScreen(anchor.X, anchor.Y);
                }

                canvas.DrawText(text, Font, TextBrush, p.X + XOffsetInPixel, p.Y + YOffsetInPixel - Font.PixelHeight / 2, true);
            }
        }

        internal void DrawLiteral(GeoCanvas canvas, float x, float y)
        {
            canvas.DrawText(TextColumnName, Font, TextBrush, x, y, false);
        }
    }

    // The project never draws with a ClassBreakStyle: it splits the features into one layer per class.
    public class ClassBreakStyle : Style
    {
        public ClassBreakStyle()
        {
            ClassBreaks = new Collection<ClassBreak>();
        }

        public Collection<ClassBreak> ClassBreaks { get; }

        /// <summary>
        /// Draws nothing in this stub, so features handed to it stay blank. ThinkGeo's
        /// ClassBreakStyle instead draws each feature with the styles of the class break that its
        /// column value falls into.
        /// </summary>
        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }

    public class ClassBreak
    {
        public double Value { get; set; }

        public LineStyle DefaultLineStyle { get; set; }

        public PointStyle DefaultPointStyle { get; set; }

        public AreaStyle DefaultAreaStyle { get; set; }
    }

    // Each feature is drawn with the first item whose Value equals its value in the column; features matching no item are not drawn.
    public class ValueStyle : Style
    {
        private readonly string _columnName;
        private readonly Collection<ValueItem> _valueItems;

        public ValueStyle(string columnName, Collection<ValueItem> valueItems)
        {
            _columnName = columnName;
            _valueItems = valueItems;
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer,
            Collection<SimpleCandidate> labelsInAllLayers)
        {
            var byValue = features.Where(f => f.ColumnValues.ContainsKey(_columnName))
                                  .ToLookup(f => f.ColumnValues[_columnName], StringComparer.Ordinal);
            foreach (var item in _valueItems.Where(i => i.Value != null).GroupBy(i => i.Value).Select(g => g.First()))
            {
                if (byValue.Contains(item.Value))
                {
                    DrawWithStyles(byValue[item.Value], canvas, labelsInThisLayer, labelsInAllLayers,
                        item.DefaultAreaStyle, item.DefaultLineStyle, item.DefaultPointStyle);
                }
            }
        }
    }

    public class ValueItem
    {
        public string Value { get; set; }

        public PointStyle DefaultPointStyle { get; set; }

        public LineStyle DefaultLineStyle { get; set; }

        public AreaStyle DefaultAreaStyle { get; set; }
    }

    // Preset styles: plain look-alikes of ThinkGeo's; each access gives a new instance.
    public static class PointStyles
    {
        public static PointStyle Capital2 => new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(new GeoColor(255, 255, 0, 0)), 10);

        public static PointStyle City5 => new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(new GeoColor(255, 64, 64, 64)), 6);
    }

    public static class LineStyles
    {
        public static LineStyle Canal1 => new LineStyle(new GeoPen(new GeoColor(255, 0, 191, 255), 4));

        public static LineStyle LocalRoad4 => new LineStyle(new GeoPen(new GeoColor(255, 128, 128, 128), 2));

        public static LineStyle CreateSimpleLineStyle(GeoColor centerlineColor, float centerlineWidth, bool roundCap)
        {
            return new LineStyle(new GeoPen(centerlineColor, centerlineWidth) { RoundCap = roundCap });
        }
    }

    public static class AreaStyles
    {
        public static AreaStyle Evergreen1 => new AreaStyle(new GeoSolidBrush(new GeoColor(160, 0, 160, 0)))
        {
            OutlinePen = new GeoPen(new GeoColor(255, 0, 100, 0), 1)
        };

        public static AreaStyle Country2 => new AreaStyle(new GeoSolidBrush(new GeoColor(255, 242, 239, 233)))
        {
            OutlinePen = new GeoPen(new GeoColor(255, 128, 128, 128), 1)
        };

        public static AreaStyle CreateLinearGradientStyle(GeoColor fromColor, GeoColor toColor, float angle, GeoColor outlineColor)
        {
            return new AreaStyle(new GeoSolidBrush(fromColor))
            {
                GradientToColor = toColor,
                GradientAngle = angle,
                OutlinePen = new GeoPen(outlineColor, 1)
            };
        }
    }

    public struct GeoColor
    {
        private static readonly Random RandomSource = new Random();

        public GeoColor(int alpha, int red, int green, int blue)
        {
            A = (byte)alpha;
            R = (byte)red;
            G = (byte)green;
            B = (byte)blue;
        }

        internal byte A { get; }

        internal byte R { get; }

        internal byte G { get; }

        internal byte B { get; }

        // numberOfColors distinct colours of the base colour's saturation and lightness, their hues spread round the circle.
        public static Collection<GeoColor> GetColorsInQualityFamily(GeoColor baseColor, int numberOfColors)
        {
            var baseColour = baseColor.ToColor();
            double hue = baseColour.GetHue();
            double saturation = Math.Max(0.5, baseColour.GetSaturation());
            double lightness = Math.Min(0.65, Math.Max(0.35, baseColour.GetBrightness()));
            var result = new Collection<GeoColor>();
            for (int i = 0; i < numberOfColors; i++)
            {
                double h = (hue + 360.0 * i / numberOfColors) % 360;
                var colour = FromHsl(h, saturation, lightness);
                for (int attempt = 1; result.Contains(colour) && attempt < 200; attempt++)
                {
                    colour = FromHsl(h, saturation, 0.2 + (lightness - 0.2 + 0.0037 * attempt) % 0.6);
                }

                result.Add(colour);
            }

            return result;
        }

        /// <summary>
        /// The colorType argument is ignored in this stub, which always gives a fully saturated
        /// colour at half lightness with a random hue. ThinkGeo uses the RandomColorType to choose
        /// the kind of colour it returns.
        /// </summary>
        public static GeoColor GetRandomGeoColor(RandomColorType colorType)
        {
            lock (RandomSource)
            {
                return FromHsl(RandomSource.NextDouble() * 360, 1, 0.5);
            }
        }

        internal Color ToColor()
        {
            return Color.FromArgb(A, R, G, B);
        }

        private static GeoColor FromHsl(double h, double s, double l)
        {
            double c = (1 - Math.Abs(2 * l - 1)) * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = l - c / 2;
            double r = 0, g = 0, b = 0;
            switch ((int)(h / 60) % 6)
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }

            return new GeoColor(255, (int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }

        public static class StandardColors
        {
            public static GeoColor Blue => new GeoColor(255, 0, 0, 255);

            public static GeoColor GreenYellow => new GeoColor(255, 173, 255, 47);

            public static GeoColor Black => new GeoColor(255, 0, 0, 0);

            public static GeoColor Gray => new GeoColor(255, 128, 128, 128);

            public static GeoColor White => new GeoColor(255, 255, 255, 255);
        }

        public static class SimpleColors
        {
            public static GeoColor White => new GeoColor(255, 255, 255, 255);

            public static GeoColor BrightRed => new GeoColor(255, 255, 0, 0);

            public static GeoColor Black => new GeoColor(255, 0, 0, 0);

            public static GeoColor Red => new GeoColor(255, 200, 0, 0);
        }
    }

    public class GeoSolidBrush
    {
        public GeoSolidBrush(GeoColor color)
        {
            Color = color;
        }

        internal GeoColor Color { get; }
    }

    public class GeoPen
    {
        public GeoPen(GeoColor color, float width)
        {
            Color = color;
            Width = width;
        }

        internal GeoColor Color { get; }

        internal float Width { get; }

        internal bool RoundCap { get; set; }

        internal Pen ToPen()
        {
            var pen = new Pen(Color.ToColor(), Width) { LineJoin = LineJoin.Round };
            if (RoundCap)
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
            }

            return pen;
        }
    }

    public class GeoFont
    {
        public GeoFont() : this("Arial", 10)
        {
        }

        public GeoFont(string fontName, float emSize)
        {
            FontName = fontName;
            EmSize = emSize;
        }

        internal string FontName { get; }

        // In points.
        internal float EmSize { get; }

        internal float PixelHeight => EmSize * 96f / 72f;

        internal Font ToFont()
        {
            return new Font(FontName, EmSize, FontStyle.Regular, GraphicsUnit.Point);
        }
    }
}
