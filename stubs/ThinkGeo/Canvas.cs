// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.Core): GeoCanvas, its GDI+ implementation, GeoImage, SimpleCandidate.
// World coordinates map onto the image linearly: the extent's upper left corner is pixel (0,0), Y is flipped.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>
    /// Has no members in this stub, so the label collections handed between layers carry nothing,
    /// whereas Map Suite's candidate records a label already drawn.
    /// </summary>
    public class SimpleCandidate
    {
    }

    public class GeoImage : IDisposable
    {
        // Reads the whole stream from its start (the callers hand over a MemoryStream positioned at its end).
        public GeoImage(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                copy.Position = 0;
                using (var image = System.Drawing.Image.FromStream(copy))
                {
                    Image = new Bitmap(image);
                }
            }
        }

        // A blank (transparent) image.
        public GeoImage(int width, int height)
        {
            Image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        }

        internal Bitmap Image { get; }

        public void Dispose()
        {
            Image.Dispose();
        }

        public int GetWidth()
        {
            return Image.Width;
        }

        public int GetHeight()
        {
            return Image.Height;
        }
    }

    public abstract class GeoCanvas
    {
        public float Width { get; protected set; }

        public float Height { get; protected set; }

        public RectangleShape CurrentWorldExtent { get; private set; }

        public GeographyUnit MapUnit { get; private set; }

        // nativeImage is a System.Drawing.Image or a GeoImage; the canvas draws onto it until EndDrawing.
        public void BeginDrawing(object nativeImage, RectangleShape worldExtent, GeographyUnit drawingMapUnit)
        {
            CurrentWorldExtent = worldExtent;
            MapUnit = drawingMapUnit;
            BeginDrawingCore(nativeImage);
        }

        public void EndDrawing()
        {
            EndDrawingCore();
        }

        // Outline of an area given in world coordinates. The drawing level is not used: drawing is immediate.
        public void DrawArea(AreaBaseShape shape, GeoPen outlinePen, DrawingLevel drawingLevel)
        {
            using (var path = ToScreenPath(shape))
            using (var pen = outlinePen.ToPen())
            {
                DrawPath(path, null, pen);
            }
        }

        /// <summary>
        /// The drawing level is ignored here, so images land in call order, whereas Map Suite
        /// stacks its drawing by level, with higher levels over lower ones.
        /// </summary>
        public void DrawScreenImage(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen,
            DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            DrawImage(image.Image, centerXInScreen + xOffset, centerYInScreen + yOffset, widthInScreen, heightInScreen, rotateAngle);
        }

        public void DrawScreenImageWithoutScaling(GeoImage image, float centerXInScreen, float centerYInScreen, DrawingLevel drawingLevel,
            float xOffset, float yOffset, float rotateAngle)
        {
            DrawImage(image.Image, centerXInScreen + xOffset, centerYInScreen + yOffset, image.GetWidth(), image.GetHeight(), rotateAngle);
        }

        protected abstract void BeginDrawingCore(object nativeImage);

        protected abstract void EndDrawingCore();

        // Screen-space primitives used by the styles and adornments.
        internal abstract void DrawPath(GraphicsPath path, Brush fill, Pen outline);

        // Text vertically centred on y; horizontally centred on x, or starting at x.
        internal abstract void DrawText(string text, GeoFont font, GeoSolidBrush brush, float x, float y, bool centred);

        internal abstract void DrawImage(Image image, float centerX, float centerY, float width, float height, float rotateAngle);

        internal PointF ToScreen(double x, double y)
        {
            var e = CurrentWorldExtent;
            double sx = e.Width == 0 ? Width / 2 : (x - e.MinX) * Width / e.Width;
            double sy = e.Height == 0 ? Height / 2 : (e.MaxY - y) * Height / e.Height;
            // Keep far-away coordinates within what GDI+ accepts.
            return new PointF((float)Math.Max(-1e6, Math.Min(1e6, sx)), (float)Math.Max(-1e6, Math.Min(1e6, sy)));
        }

        internal bool IsInView(BaseShape shape)
        {
            var box = shape.GetBoundingBox();
            var e = CurrentWorldExtent;
            return box.MaxX >= e.MinX && box.MinX <= e.MaxX && box.MaxY >= e.MinY && box.MinY <= e.MaxY;
        }

        // Lines become open figures, areas closed ones.
        internal GraphicsPath ToScreenPath(BaseShape shape)
        {
            var path = new GraphicsPath(FillMode.Alternate);
            foreach (var part in shape.GetParts())
            {
                var points = Array.ConvertAll(part, v => ToScreen(v.X, v.Y));
                if (points.Length < 2)
                {
                    continue;
                }

                path.StartFigure();
                path.AddLines(points);
                if (shape is AreaBaseShape)
                {
                    path.CloseFigure();
                }
            }

            return path;
        }
    }

    public class GdiPlusGeoCanvas : GeoCanvas
    {
        private Graphics _graphics;

        protected override void BeginDrawingCore(object nativeImage)
        {
            var image = nativeImage as Image ?? (nativeImage as GeoImage)?.Image;
            if (image == null)
            {
                throw new ArgumentException("The native image must be an Image or a GeoImage.", nameof(nativeImage));
            }

            Width = image.Width;
            Height = image.Height;
            _graphics = Graphics.FromImage(image);
            _graphics.SmoothingMode = SmoothingMode.AntiAlias;
        }

        protected override void EndDrawingCore()
        {
            _graphics?.Dispose();
            _graphics = null;
        }

        internal override void DrawPath(GraphicsPath path, Brush fill, Pen outline)
        {
            if (path.PointCount == 0)
            {
                return;
            }

            if (fill != null)
            {
                _graphics.FillPath(fill, path);
            }

            if (outline != null)
            {
                _graphics.DrawPath(outline, path);
            }
        }

        internal override void DrawText(string text, GeoFont font, GeoSolidBrush brush, float x, float y, bool centred)
        {
            using (var gdiFont = font.ToFont())
            using (var gdiBrush = new SolidBrush(brush.Color.ToColor()))
            using (var format = new StringFormat { Alignment = centred ? StringAlignment.Center : StringAlignment.Near, LineAlignment = StringAlignment.Center })
            {
                _graphics.DrawString(text ?? string.Empty, gdiFont, gdiBrush, x, y, format);
            }
        }

        internal override void DrawImage(Image image, float centerX, float centerY, float width, float height, float rotateAngle)
        {
            var state = _graphics.Save();
            _graphics.TranslateTransform(centerX, centerY);
            _graphics.RotateTransform(rotateAngle);
            _graphics.DrawImage(image, -width / 2, -height / 2, width, height);
            _graphics.Restore(state);
        }
    }
}
