// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.DesktopEdition): the WinForms map control and its event args.
// Refresh renders synchronously into a back buffer that OnPaint copies to the screen. The extent is kept at the
// control's aspect ratio (a set extent is widened in one direction about its centre), so screen and world agree.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.DesktopEdition
{
    /// <summary>
    /// Mouse-wheel and double-click zooming are not handled anywhere in this stub, whereas the
    /// ThinkGeo control zooms on both by default through its extent overlay.
    /// </summary>
    public class WinformsMap : Control
    {
        private const int ClickTolerance = 3;

        private readonly List<RectangleShape> _history = new List<RectangleShape>();
        private int _historyIndex = -1;
        private RectangleShape _extent;
        private double _scale;
        private Bitmap _buffer;
        private Size _lastSize;

        // Mouse state between down and up.
        private Point? _downPoint;
        private MouseButtons _downButton;
        private bool _downHandled;
        private bool _panning;
        private bool _zoomBox;
        private Point _currentPoint;

        public WinformsMap()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                     | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            Overlays = new GeoCollection<Overlay>();
            AdornmentOverlay = new AdornmentOverlay();
            InteractiveOverlays = new GeoCollection<InteractiveOverlay>();
            ExtentOverlay = new ExtentInteractiveOverlay();
            TrackOverlay = new TrackInteractiveOverlay();
            MinimumScale = 200;
            MaximumScale = 80000000000000;
        }

        public event EventHandler<MapClickWinformsMapEventArgs> MapClick;

        public event EventHandler<CurrentExtentChangedWinformsMapEventArgs> CurrentExtentChanged;

        // Drawn in order, each visible one.
        public GeoCollection<Overlay> Overlays { get; }

        public AdornmentOverlay AdornmentOverlay { get; }

        public GeoCollection<InteractiveOverlay> InteractiveOverlays { get; }

        public ExtentInteractiveOverlay ExtentOverlay { get; }

        public TrackInteractiveOverlay TrackOverlay { get; }

        // May be set to null. Every change raises CurrentExtentChanged; set extents are recorded for
        // ZoomToPreviousExtent / ZoomToNextExtent.
        public RectangleShape CurrentExtent
        {
            get { return _extent; }
            set { SetExtent(value, true); }
        }

        // The scale denominator of the current extent (see ExtentHelper.GetScale). Setting it rescales the extent
        // about its centre; without an extent the value is only kept.
        public double CurrentScale
        {
            get { return _extent != null && Width > 0 ? ExtentHelper.GetScale(_extent, Width, MapUnit) : _scale; }
            set
            {
                _scale = value;
                double current = CurrentScale;
                if (_extent != null && Width > 0 && value > 0 && current > 0)
                {
                    var extent = _extent.Copy();
                    extent.Resize(value / current);
                    SetExtent(extent, true);
                }
            }
        }

        public GeographyUnit MapUnit { get; set; }

        /// <summary>
        /// Stored only: nothing in this stub holds CurrentScale or zooms within MinimumScale and
        /// MaximumScale, whereas ThinkGeo keeps zooms inside these bounds.
        /// </summary>
        public double MinimumScale { get; set; }

        public double MaximumScale { get; set; }

        /// <summary>
        /// This property, DrawingQuality, SmoothingMode and TextRenderingHint are only stored here
        /// and never reach the canvas, unlike ThinkGeo, which applies them when drawing.
        /// </summary>
        public CompositingQuality CompositingQuality { get; set; }

        public DrawingQuality DrawingQuality { get; set; }

        public MapFocusMode MapFocusMode { get; set; }

        /// <summary>
        /// Ignored in this stub: OnSizeChanged always keeps the scale and centre, while ThinkGeo
        /// chooses between preserving the scale and preserving the extent by this setting.
        /// </summary>
        public MapResizeMode MapResizeMode { get; set; }

        public SmoothingMode SmoothingMode { get; set; }

        public TextRenderingHint TextRenderingHint { get; set; }

        public MapThreadingMode ThreadingMode { get; set; }

        /// <summary>
        /// Stored only: extents and scales set here are never snapped to zoom levels, unlike
        /// ThinkGeo, which snaps to them by default.
        /// </summary>
        public ZoomLevelSnappingMode ZoomLevelSnapping { get; set; }

        public void ZoomToPreviousExtent()
        {
            if (_historyIndex > 0)
            {
                _historyIndex--;
                SetExtent(_history[_historyIndex].Copy(), false);
            }
        }

        public void ZoomToNextExtent()
        {
            if (_historyIndex < _history.Count - 1)
            {
                _historyIndex++;
                SetExtent(_history[_historyIndex].Copy(), false);
            }
        }

        // Renders the whole map now, then invalidates the control.
        public override void Refresh()
        {
            RenderMap();
            Invalidate();
        }

        // Renders the whole map, like Refresh().
        public void Refresh(Overlay overlay)
        {
            Refresh();
        }

        // Renders the whole map, like Refresh().
        public void Refresh(IEnumerable<Overlay> overlays)
        {
            Refresh();
        }

        // Draws, in order: the visible Overlays, the AdornmentOverlay, the visible InteractiveOverlays.
        protected virtual void DrawOverlays(GeoCanvas canvas)
        {
            foreach (var overlay in Overlays.Where(o => o.IsVisible).ToList())
            {
                overlay.Draw(canvas);
            }

            if (AdornmentOverlay.IsVisible)
            {
                AdornmentOverlay.Draw(canvas);
            }

            foreach (var overlay in InteractiveOverlays.Where(o => o.IsVisible).ToList())
            {
                overlay.Draw(canvas);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (_buffer != null)
            {
                var offset = _panning && _downPoint.HasValue ? new Point(_currentPoint.X - _downPoint.Value.X, _currentPoint.Y - _downPoint.Value.Y) : Point.Empty;
                e.Graphics.DrawImageUnscaled(_buffer, offset);
            }

            if (_zoomBox && _downPoint.HasValue)
            {
                using (var pen = new Pen(Color.Black) { DashStyle = DashStyle.Dash })
                {
                    e.Graphics.DrawRectangle(pen, DragRectangle());
                }
            }

            base.OnPaint(e);
        }

        // Keeps the scale and the centre: the extent grows or shrinks with the control.
        protected override void OnSizeChanged(EventArgs e)
        {
            if (_extent != null && Width > 0 && Height > 0)
            {
                RectangleShape extent;
                if (_lastSize.Width > 0 && _lastSize.Height > 0)
                {
                    double resolution = _extent.Width / _lastSize.Width;
                    double halfWidth = resolution * Width / 2, halfHeight = resolution * Height / 2;
                    extent = new RectangleShape(_extent.CenterX - halfWidth, _extent.CenterY + halfHeight, _extent.CenterX + halfWidth, _extent.CenterY - halfHeight);
                }
                else
                {
                    extent = _extent;
                }

                SetExtent(extent, false);
                RenderMap();
            }

            _lastSize = Size;
            base.OnSizeChanged(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            _downPoint = e.Location;
            _currentPoint = e.Location;
            _downButton = e.Button;
            _panning = false;
            _zoomBox = false;
            _downHandled = Dispatch((o, a) => o.MouseDown(a), e);
            if (_downHandled || e.Button != MouseButtons.Left || _extent == null)
            {
                return;
            }

            if (ExtentOverlay.LeftClickDragMode == MapLeftClickDragMode.ZoomInWithKey && IsKeyHeld(ExtentOverlay.LeftClickDragKey))
            {
                _zoomBox = true;
            }
            else if (ExtentOverlay.PanMode == MapPanMode.StandardPanning)
            {
                _panning = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Dispatch((o, a) => o.MouseMove(a), e))
            {
                return;
            }

            if (_downPoint.HasValue && (_panning || _zoomBox))
            {
                _currentPoint = e.Location;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var down = _downPoint;
            bool panning = _panning, zoomBox = _zoomBox, downHandled = _downHandled, sameButton = e.Button == _downButton;
            _downPoint = null;
            _panning = false;
            _zoomBox = false;
            _currentPoint = e.Location;
            if (Dispatch((o, a) => o.MouseUp(a), e) || !down.HasValue || downHandled || !sameButton)
            {
                Invalidate();
                return;
            }

            int dx = e.X - down.Value.X, dy = e.Y - down.Value.Y;
            bool moved = Math.Abs(dx) > ClickTolerance || Math.Abs(dy) > ClickTolerance;
            if (moved && panning)
            {
                var extent = _extent;
                double resX = extent.Width / Width, resY = extent.Height / Height;
                SetExtent(new RectangleShape(extent.MinX - dx * resX, extent.MaxY + dy * resY, extent.MaxX - dx * resX, extent.MinY + dy * resY), true);
                Refresh();
            }
            else if (moved && zoomBox)
            {
                var p1 = ExtentHelper.ToWorldCoordinate(_extent, down.Value.X, down.Value.Y, Width, Height);
                var p2 = ExtentHelper.ToWorldCoordinate(_extent, e.X, e.Y, Width, Height);
                SetExtent(new RectangleShape(p1.X, p1.Y, p2.X, p2.Y), true);
                Refresh();
            }
            else if (!moved && (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right))
            {
                Invalidate();
                var world = ToWorld(e.X, e.Y);
                MapClick?.Invoke(this, new MapClickWinformsMapEventArgs(
                    e.Button == MouseButtons.Left ? MapMouseButton.Left : MapMouseButton.Right, e.X, e.Y, world.X, world.Y));
            }
            else
            {
                Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buffer?.Dispose();
                _buffer = null;
            }

            base.Dispose(disposing);
        }

        private static bool IsKeyHeld(Keys key)
        {
            switch (key)
            {
                case Keys.None: return true;
                case Keys.ShiftKey: key = Keys.Shift; break;
                case Keys.ControlKey: key = Keys.Control; break;
                case Keys.Menu: key = Keys.Alt; break;
            }

            return (ModifierKeys & key) == key;
        }

        private void SetExtent(RectangleShape extent, bool record)
        {
            _extent = extent == null ? null : Width > 0 && Height > 0 ? ExtentHelper.GetDrawingExtent(extent, Width, Height) : extent.Copy();
            if (record && _extent != null)
            {
                _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
                _history.Add(_extent.Copy());
                _historyIndex = _history.Count - 1;
            }

            CurrentExtentChanged?.Invoke(this, new CurrentExtentChangedWinformsMapEventArgs(_extent));
        }

        private void RenderMap()
        {
            if (Width <= 0 || Height <= 0 || _extent == null)
            {
                return;
            }

            if (_buffer == null || _buffer.Width != Width || _buffer.Height != Height)
            {
                _buffer?.Dispose();
                _buffer = new Bitmap(Width, Height);
            }

            using (var graphics = Graphics.FromImage(_buffer))
            {
                graphics.Clear(BackColor);
            }

            var canvas = new GdiPlusGeoCanvas();
            canvas.BeginDrawing(_buffer, _extent, MapUnit);
            try
            {
                DrawOverlays(canvas);
            }
            finally
            {
                canvas.EndDrawing();
            }
        }

        private Vertex ToWorld(float x, float y)
        {
            if (_extent == null || Width <= 0 || Height <= 0)
            {
                return new Vertex(double.NaN, double.NaN);
            }

            var p = ExtentHelper.ToWorldCoordinate(_extent, x, y, Width, Height);
            return new Vertex(p.X, p.Y);
        }

        // True when an interactive overlay asked that nothing else handles the event.
        private bool Dispatch(Func<InteractiveOverlay, InteractionArguments, InteractiveResult> call, MouseEventArgs e)
        {
            var arguments = new InteractionArguments { ScreenX = e.X, ScreenY = e.Y };
            foreach (var overlay in InteractiveOverlays.Where(o => o.IsVisible).ToList())
            {
                var result = call(overlay, arguments);
                if (result != null && result.ProcessOtherOverlaysMode == ProcessOtherOverlaysMode.DoNotProcessOtherOverlays)
                {
                    return true;
                }
            }

            return false;
        }

        private Rectangle DragRectangle()
        {
            var d = _downPoint ?? _currentPoint;
            return Rectangle.FromLTRB(Math.Min(d.X, _currentPoint.X), Math.Min(d.Y, _currentPoint.Y), Math.Max(d.X, _currentPoint.X), Math.Max(d.Y, _currentPoint.Y));
        }
    }

    public class MapClickWinformsMapEventArgs : EventArgs
    {
        public MapClickWinformsMapEventArgs(MapMouseButton mouseButton, float screenX, float screenY, double worldX, double worldY)
        {
            MouseButton = mouseButton;
            ScreenX = screenX;
            ScreenY = screenY;
            WorldX = worldX;
            WorldY = worldY;
        }

        public MapMouseButton MouseButton { get; }

        public float ScreenX { get; }

        public float ScreenY { get; }

        public double WorldX { get; }

        public double WorldY { get; }

        public PointShape WorldLocation => new PointShape(WorldX, WorldY);
    }

    public class CurrentExtentChangedWinformsMapEventArgs : EventArgs
    {
        public CurrentExtentChangedWinformsMapEventArgs(RectangleShape currentExtent)
        {
            CurrentExtent = currentExtent;
        }

        public RectangleShape CurrentExtent { get; }
    }
}
