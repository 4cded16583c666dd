/*
 * Builds the adornments of a WinformsMap and keeps them in place: a title header, a scale bar, a
 * compass made from the embedded north-arrow image, a legend the user can drag, and a mini map.
 * The constructor creates the compass, legend overlay and mini map and subscribes to the map's
 * Resize event. InitializeMap must then be called once to add the layers to AdornmentOverlay and
 * hook up legend dragging. UpdateLegend rebuilds the legend from the result overlays on show, then
 * sizes and places it. The shared fields _legendInvX and _legendInvY hold the legend's distance to
 * the right and bottom edges, so a resize can keep it anchored there.
 */
namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments {
    using System;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using LANNOLOR.Mike1D.ResultDataAccess;
    using LANNOLOR.ResultPresenter.ResultDataService.Interface;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>
    /// The adornments manager.
    /// </summary>
    public class AdornmentsManager {
        #region Constants

        /// <summary>
        /// ScaleBarAdornmentLayerName
        /// </summary>
        private const string ScaleBarAdornmentLayerName = "ScaleBarAdornmentLayer";

        /// <summary>
        /// LegendLayerName
        /// </summary>
        public const string LegendLayerName = "AdornmentLegendLayer";

        /// <summary>
        /// AnimateTitleLayerName
        /// </summary>
        public const string AnimateTitleLayerName = "AnimateTitleLayerName";

        #endregion
        #region Fields
        /// <summary>
        /// The legend adornment.
        /// </summary>
        private LegendAdornmentLayer _legendMapHeader;

        /// <summary>
        /// The _scale bar adornment layer.
        /// </summary>
        private ScaleBarAdornmentLayer _scaleBarAdornmentLayer;

        /// <summary>
        /// The compass adornment layer.
        /// </summary>
        private readonly CompassAdornmentLayer _compassLayer;

        /// <summary>
        /// The legend interactive overlay.
        /// </summary>
        private readonly LegendInteractiveOverlay _legendInteractiveOverlay;

        /// <summary>
        /// The mini map adornment layer.
        /// </summary>
        private readonly MiniMapAdornmentLayer _miniMapAdornmentLayer;

        /// <summary>
        /// The _winforms map.
        /// </summary>
        private readonly WinformsMap _winformsMap;

        /// <summary>
        /// The _legend has shown.
        /// </summary>
        private bool _legendHasShown;
        #endregion
        /// <summary>
        /// Gets the legend map header.
        /// </summary>
        internal LegendAdornmentLayer LegendMapHeader {
            // Created on first access with empty text and reused afterwards; SetMapTitle supplies
            // the text later.
            get {
                if (_legendMapHeader == null) {
                    var textStyle = new TextStyle(string.Empty, new GeoFont("Arial", 18), new GeoSolidBrush(GeoColor.SimpleColors.BrightRed));
                    // The XOffset of -200 moves the 600 px wide header left of the upper center.
                    _legendMapHeader = new LegendAdornmentLayer {
                        Location = AdornmentLocation.UpperCenter,
                        XOffsetInPixel = -200,
                        Title = new LegendItem {
                            TextStyle = textStyle
                        },
                        Height = 36,
                        Width = 600,
                        BackgroundMask = new AreaStyle()
                    };
                }

                return _legendMapHeader;
            }
        }

        /// <summary>
        /// Gets the mini map adornment layer.
        /// </summary>
        internal MiniMapAdornmentLayer MiniMapAdornmentLayer {
            get {
                return _miniMapAdornmentLayer;
            }
        }

        /// <summary>
        /// Gets the legend layer.
        /// </summary>
        internal LegendAdornmentLayer LegendLayer {
            get {
                return _legendInteractiveOverlay.LegendAdornmentLayer;
            }
        }

        /// <summary>
        /// Gets the compass adornment.
        /// </summary>
        internal CompassAdornmentLayer CompassLayer {
            get {
                return _compassLayer;
            }
        }

        /// <summary>
        /// Gets the scalebarAdornmentLayer.
        /// </summary>
        internal ScaleBarAdornmentLayer ScaleBarLayer {
            get {
                // Created on first access, showing metric units in the lower-right corner.
                if (_scaleBarAdornmentLayer == null) {
                    _scaleBarAdornmentLayer = new ScaleBarAdornmentLayer {
                        UnitFamily = UnitSystem.Metric,
                        Location = AdornmentLocation.LowerRight
                    };
                }

                return _scaleBarAdornmentLayer;
            }
        }

        #region Fields

        /// <summary>
        /// NaN means the legend is not anchored to that edge. Otherwise the value is the pixel
        /// distance from the legend's top-left corner to the right edge (X) or bottom edge (Y), as
        /// set by UpdateLegendRelativePositionData.
        /// </summary>
        private float _legendInvX = float.NaN;
        private float _legendInvY = float.NaN;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AdornmentsManager"/> class.
        /// Initialize AdornmentsManager
        /// </summary>
        /// <param name="map">
        /// </param>
        internal AdornmentsManager(WinformsMap map) {
            _winformsMap = map;

            // use png for more transparent effect.

            // compass
            var ms = new MemoryStream();
            // A size of 100 percent draws the needle at the image's own pixel size, placed upper
            // left with a 10 px padding.
            Resource.north_arrow.Save(ms, ImageFormat.Png);
            _compassLayer = new CompassAdornmentLayer(new GeoImage(ms), Position.UpperLeft, 100);
            _legendInteractiveOverlay = new LegendInteractiveOverlay { IsVisible = false };
            _miniMapAdornmentLayer = new MiniMapAdornmentLayer {
                Location = AdornmentLocation.LowerRight,
                IsVisible = false
            };
            // On resize, the legend keeps its recorded distance to the right and bottom edges.
            _winformsMap.Resize += _winformsMap_Resize;
        }

        #region Methods

        /// <summary>
        /// _winformsMap_Resize
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void _winformsMap_Resize(object sender, EventArgs e) {
            // Example: the map is 600 px high and YOffset is 450, so _legendInvY is 150. After a
            // resize to 800 px, YOffset becomes 650 and the 150 px gap to the bottom stays. When
            // the value is NaN the offset is left alone, so the legend keeps its distance from the
            // top or left.
            if (!float.IsNaN(_legendInvY)) {
                _legendInteractiveOverlay.LegendAdornmentLayer.YOffsetInPixel = _winformsMap.Height - _legendInvY;
            }

            if (!float.IsNaN(_legendInvX)) {
                _legendInteractiveOverlay.LegendAdornmentLayer.XOffsetInPixel = _winformsMap.Width - _legendInvX;
            }
        }
        #endregion
        /// <summary>
        /// Update MiniMap BackGroundMap
        /// </summary>
        /// <param name="backgroundMap">
        /// </param>
        internal void UpdateBackgroundMap(Layer backgroundMap) {
            // Clearing first makes each call replace the old mini-map content rather than stack on
            // it; a null map leaves the mini map empty.
            _miniMapAdornmentLayer.Layers.Clear();
            if (backgroundMap != null) {
                // The white background layer is added before the map, so the map is drawn over it.
                _miniMapAdornmentLayer.Layers.Add(new BackgroundLayer(new GeoSolidBrush(GeoColor.StandardColors.White)));
                _miniMapAdornmentLayer.Layers.Add(backgroundMap);
            }
        }

        /// <summary>
        /// initialize map adornments
        /// </summary>
        internal void InitializeMap() {
            // Header control
            _winformsMap.AdornmentOverlay.Layers.Add(AnimateTitleLayerName, LegendMapHeader);

            // ScaleBar control
            _winformsMap.AdornmentOverlay.Layers.Add(ScaleBarAdornmentLayerName, ScaleBarLayer);

            // Compass control
            _winformsMap.AdornmentOverlay.Layers.Add(_compassLayer);

            // Legend control
            _winformsMap.AdornmentOverlay.Layers.Add(LegendLayerName, _legendInteractiveOverlay.LegendAdornmentLayer);
            // Put at index 0 of the interactive overlays, ahead of those already in the list.
            _winformsMap.InteractiveOverlays.Insert(0, _legendInteractiveOverlay);

            // MiniMap control
            _winformsMap.AdornmentOverlay.Layers.Add(_miniMapAdornmentLayer);

            // Each drag step raises LegendMoved, which redraws the adornments and records the new
            // anchor distances.
            _legendInteractiveOverlay.LegendMoved += legendInteractiveOverlay_ReDrawnLegend;
        }

        /// <summary>
        /// set map title
        /// </summary>
        /// <param name="titleText">
        /// </param>
        internal void SetMapTitle(string titleText) {
            // Sets the header text through the title's TextColumnName; the header is created first
            // if it does not exist yet.
            LegendMapHeader.Title.TextStyle.TextColumnName = titleText;
        }

        /// <summary>
        /// update legend of the map
        /// </summary>
        /// <param name="mapResultOverlays">
        /// </param>
        internal void UpdateLegend(GeoCollection<Overlay> mapResultOverlays) {
            var legendLayer = LegendLayer;
            // The legend is rebuilt from scratch on each call, so items from earlier calls never
            // remain.
            legendLayer.LegendItems.Clear();

            var layerCount = 0;

            foreach (var overlay in OverlayCollectionEx.GetResultsOverlayOnShow(mapResultOverlays)) {
                var currentLayer = overlay.CurrentLayer;
                var theme = currentLayer.ClassifiedStyle;

                // The alias wins over the title when it is non-empty.
                var layerTitle = string.IsNullOrEmpty(currentLayer.Alias) ? currentLayer.Title : currentLayer.Alias;
                var unitDescription = currentLayer.QType.EumQuantity.UnitDescription;

                var classBreaks = theme.ClassBreaks;
                var classCount = 0;
                foreach (var classBreak in classBreaks) {
                    // Example: a break value of 12.3456789 with unit "m" gives the label "TS Value
                    // > 12.3457(m)".
                    var classBreakDisplayName = string.Format(CultureInfo.CurrentCulture, "TS Value > {0:g6}({1})", classBreak.Value, unitDescription);
                    // The symbol matches the geometry: point features use the point style, model
                    // grids use the area style, and every other type uses the line style.
                    var style = currentLayer.LayerType == NetElementType.PointFeature ? (Style)classBreak.DefaultPointStyle
                        : currentLayer.LayerType == NetElementType.ModelGrid ? (Style)classBreak.DefaultAreaStyle
                        : classBreak.DefaultLineStyle;

                    var legendItem = new LegendItem {
                        TextStyle = new TextStyle(classBreakDisplayName, new GeoFont("Arial", 8), new GeoSolidBrush(GeoColor.SimpleColors.Black)),
                        ImageStyle = style,
                        ImageLeftPadding = 3,
                        Height = 18
                    };

                    // classCount restarts at 0 for each overlay, so this overlay's breaks go to
                    // the top in their own order, then the title is inserted above them. Example:
                    // A with breaks a1, a2, then B with b1, gives [B, b1, A, a1, a2]; the overlay
                    // processed last appears first.
                    legendLayer.LegendItems.Insert(classCount++, legendItem);
                }

                legendLayer.LegendItems.Insert(0, new LegendItem {
                    Height = 18,
                    TextStyle = new TextStyle(layerTitle, new GeoFont("Arial", 8), new GeoSolidBrush(GeoColor.SimpleColors.Red))
                });

                layerCount++;
            }

            // Every item is 18 px high, plus a 3 px margin; 5 items give 93 px. With no layers the
            // height is unchanged and the legend is hidden below.
            if (layerCount > 0) {
                // DevNote: compute the legend height dynamically.
                legendLayer.Height = 3 + 18 * legendLayer.LegendItems.Count;
            }

            legendLayer.Width = 220;
            MapLegendVisible(legendLayer.LegendItems.Count > 0);
            SetInitLegendLocation();
        }

        /// <summary>
        /// set the visibility of the map legend
        /// </summary>
        /// <param name="bShow">
        /// </param>
        internal void MapLegendVisible(bool bShow) {
            _legendInteractiveOverlay.LegendAdornmentLayer.IsVisible = bShow;
            _legendInteractiveOverlay.IsVisible = bShow;
        }

        /// <summary>
        /// set the position of the Map legend
        /// </summary>
        internal void SetInitLegendLocation() {
            // On the first show, or when the legend would run past the bottom edge, it is placed
            // flush with the bottom. Example: map height 600 and legend height 93 give YOffset
            // 507.
            if (!_legendHasShown || _winformsMap.Height - _legendInteractiveOverlay.LegendAdornmentLayer.YOffsetInPixel < _legendInteractiveOverlay.LegendAdornmentLayer.Height) {
                _legendHasShown = true;
                _legendInteractiveOverlay.LegendAdornmentLayer.YOffsetInPixel = _winformsMap.Height - _legendInteractiveOverlay.LegendAdornmentLayer.Height;
            }

            // The same rule holds for the right edge, using the fixed width of 220.
            if (_winformsMap.Width - _legendInteractiveOverlay.LegendAdornmentLayer.XOffsetInPixel < _legendInteractiveOverlay.LegendAdornmentLayer.Width) {
                _legendInteractiveOverlay.LegendAdornmentLayer.XOffsetInPixel = _winformsMap.Width - _legendInteractiveOverlay.LegendAdornmentLayer.Width;
            }

            // Clamping to 0 keeps the top-left corner visible when the legend is larger than the
            // map.
            if (_legendInteractiveOverlay.LegendAdornmentLayer.XOffsetInPixel < 0) {
                _legendInteractiveOverlay.LegendAdornmentLayer.XOffsetInPixel = 0;
            }

            if (_legendInteractiveOverlay.LegendAdornmentLayer.YOffsetInPixel < 0) {
                _legendInteractiveOverlay.LegendAdornmentLayer.YOffsetInPixel = 0;
            }

            // Stores the anchor distances for the new position so later resizes keep it there.
            UpdateLegendRelativePositionData();
        }

        /// <summary>
        /// legendInteractiveOverlay_ReDrawnLegend
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void legendInteractiveOverlay_ReDrawnLegend(object sender, DrawingOverlayEventArgs e) {
            // Only the adornment overlay is refreshed, which is enough to redraw the legend at its
            // new offset.
            _winformsMap.Refresh(_winformsMap.AdornmentOverlay);
            UpdateLegendRelativePositionData();
        }

        /// <summary>
        /// update legend position data
        /// </summary>
        private void UpdateLegendRelativePositionData() {
            // These are the distances from the legend's top-left corner to the map's right and
            // bottom edges.
            _legendInvX = _winformsMap.Width - _legendInteractiveOverlay.LegendAdornmentLayer.XOffsetInPixel;
            _legendInvY = _winformsMap.Height - _legendInteractiveOverlay.LegendAdornmentLayer.YOffsetInPixel;

            // The legend stays anchored to an edge only while it lies in the half of the map
            // nearest that edge. Example: width 1000 and XOffset 700 give 300, which is at most
            // 500, so it is kept. XOffset 200 gives 800, so the value becomes NaN and resizes
            // leave X alone.
            if (_legendInvX > _winformsMap.Width / 2.0) {
                _legendInvX = float.NaN;
            }

            if (_legendInvY > _winformsMap.Height / 2.0) {
                _legendInvY = float.NaN;
            }
        }
    }
}
