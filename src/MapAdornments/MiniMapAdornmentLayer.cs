using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments {

    /// <summary>
    /// Draw the input layers into an overview map.
    /// </summary>
    public class MiniMapAdornmentLayer : AdornmentLayer {
        private readonly Collection<Layer> _layers;

        /// <summary>
        /// MWidth and MHeight change the size used on the next draw.
        /// </summary>
        private int _width;
        private int _height;

        /// <summary>
        /// Initializes a new instance of the  MiniMapAdornmentLayer  with default width and height.
        /// </summary>
        public MiniMapAdornmentLayer() : this(new Layer[0], 100, 100) {
        }

        /// <summary>
        /// Initializes a new instance of the  MiniMapAdornmentLayer  class with specified width and height.
        /// </summary>
        /// <param name="width">The width of the MiniMapAdornmentLayer.</param>
        /// <param name="height">The height of the MiniMapAdornmentLayer.</param>
        public MiniMapAdornmentLayer(int width, int height) : this(new Layer[0], width, height) {
        }

        /// <summary>
        /// Initializes a new instance of the  MiniMapAdornmentLayer  with layers, width and height.
        /// </summary>
        /// <param name="layers">An array of layer that used to draw the MiniMapAdornmentLayer content.</param>
        /// <param name="width">The width of the MiniMapAdornmentLayer to be drawn.</param>
        /// <param name="height">The height of the MiniMapAdornmentLayer to be drawn.</param>
        public MiniMapAdornmentLayer(IEnumerable<Layer> layers, int width, int height) {
            _layers = new Collection<Layer>();
            // The layers are copied into a new collection, so later changes to the passed sequence
            // don't affect it; the layer objects themselves are shared.
            foreach (Layer layer in layers) {
                _layers.Add(layer);
            }
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Gets the layers in MiniMapAdornmentLayer.
        /// </summary>
        public Collection<Layer> Layers {
            get { return _layers; }
        }

        /// <summary>
        /// Gets or sets the width of the MiniMapAdornmentLayer.
        /// </summary>
        public int MWidth {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Gets or sets the height of the MiniMapAdornmentLayer.
        /// </summary>
        public int MHeight {
            get { return _height; }
            set { _height = value; }
        }

        private void GetXyOffsetInScreen(ScreenPointF drawingLocation, out float xOffset, out float yOffset) {
            float xoffsetInPixel = 0;
            float yoffsetInPixel = 0;
            // Locations not listed here, such as Center or UseOffsets, get no margin.
            switch (Location) {
                case AdornmentLocation.CenterLeft:
                    xoffsetInPixel = 10;
                    break;

                case AdornmentLocation.CenterRight:
                    xoffsetInPixel = -10;
                    break;

                case AdornmentLocation.LowerCenter:
                    yoffsetInPixel = -10;
                    break;

                case AdornmentLocation.LowerLeft:
                    xoffsetInPixel = 10;
                    yoffsetInPixel = -10;
                    break;

                case AdornmentLocation.LowerRight:
                    xoffsetInPixel = -10;
                    yoffsetInPixel = -10;
                    break;

                case AdornmentLocation.UpperCenter:
                    yoffsetInPixel = 10;
                    break;

                case AdornmentLocation.UpperLeft:
                    xoffsetInPixel = 10;
                    yoffsetInPixel = 10;
                    break;

                case AdornmentLocation.UpperRight:
                    xoffsetInPixel = -10;
                    yoffsetInPixel = 10;
                    break;
            }

            // Gives the image centre, with a 10-pixel margin from the edge; e.g. a 100x100 image
            // at UpperLeft with drawing location (0,0) is centred at (60,60).
            xOffset = drawingLocation.X + (_width / 2.0f) + xoffsetInPixel;
            yOffset = drawingLocation.Y + (_height / 2.0f) + yoffsetInPixel;
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers) {
            GeoImage geoImageOverview = new GeoImage(_width, _height);
            RectangleShape drawingExtent = ExtentHelper.GetDrawingExtent(canvas.CurrentWorldExtent,
                                                                         _width,
                                                                         _height);
            // Enlarges the extent by 350 percent so the main view appears as a small box within
            // its surroundings.
            drawingExtent.ScaleUp(350);
            GdiPlusGeoCanvas drawCanvas = new GdiPlusGeoCanvas();
            drawCanvas.BeginDrawing(geoImageOverview, drawingExtent, canvas.MapUnit);

            foreach (Layer overviewLayer in _layers) {
                if (overviewLayer.IsVisible) {
                    overviewLayer.Draw(drawCanvas, labelsInAllLayers);
                }
            }

            // Gray frame drawn just inside the image border.
            drawCanvas.DrawArea(AreaBaseShape.ScaleDown(drawCanvas.CurrentWorldExtent, 1),
                    new GeoPen(GeoColor.StandardColors.Gray, 2), DrawingLevel.LevelOne);

            RectangleShape rectangle = canvas.CurrentWorldExtent;

            // Black box marking the main map's current extent inside the overview.
            drawCanvas.DrawArea(rectangle, new GeoPen(GeoColor.StandardColors.Black, 2), DrawingLevel.LevelOne);

            drawCanvas.EndDrawing();
            ScreenPointF point = GetDrawingLocation(canvas, _width, _height);
            float xoffsetInPixel;
            float yoffsetInPixel;
            GetXyOffsetInScreen(point, out xoffsetInPixel, out yoffsetInPixel);
            canvas.DrawScreenImageWithoutScaling(geoImageOverview, xoffsetInPixel, yoffsetInPixel, DrawingLevel.LevelOne, 0, 0, 0);
            // The image is released only after the main canvas has drawn it.
            geoImageOverview.Dispose();
        }
    }
}
