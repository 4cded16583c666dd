/*
 * Shared logic for flag-placing and flag-removing tools. On activation it reuses or creates a
 * named overlay on the map. The overlay holds an in-memory point layer drawn with a flag icon and
 * number label, and an in-memory line layer for paths. Deactivation removes that overlay from the
 * map. When MapHook_MouseMove is wired to mouse moves, it collects web-node result features near
 * the cursor into Snapped and shows a hand cursor when any are found. Flags maps flag numbers to
 * element ids, from which the next free number and the list of ids are derived.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using LANNOLOR.MapSuite.DesktopEdition;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.Properties;

using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools {
    #region MapToolFlagBase

    /// <summary>
    /// Map tool abstract class for the ResultFlagTool and the RemoveFlagTool.
    /// </summary>
    internal abstract class MapToolFlagBase : MapToolBase {
        /// <summary>
        /// These names are the keys used to find the overlay and its layers again, so reuse in
        /// OnActivated depends on them matching.
        /// </summary>
        public const string ResultFlagLayerName = "ResultFlagLayer";
        public const string ResultPathLayerName = "ResultPathLayer";
        public const string ResultFlagOverlayName = "ResultFlagOverlay";

        /// <summary>
        /// Flag options contain three types.
        /// </summary>
        public enum FlagOptionEnum {
            NewFlag,
            ReorderFlag,
            RemoveFlag
        }

        /// <summary>
        /// Static, so the chosen option is shared by all flag tools.
        /// </summary>
        public static FlagOptionEnum FlagOption { get; set; }

        public static Dictionary<string, HashSet<string>> FlagMuids;

        /// <summary>
        /// Features currently under the cursor, keyed by an ElementId built from the feature id
        /// with 0 as the second argument.
        /// </summary>
        protected IDictionary<LANNOLOR.ResultPresenter.ResultDataService.Interface.ElementId, Feature> Snapped;
        /// <summary>
        /// Placed flags keyed by flag number.
        /// </summary>
        protected IDictionary<int, ElementId> Flags;
        protected InMemoryFeatureLayer ResultFlagLayer { get; private set; }
        protected InMemoryFeatureLayer ResultPathLayer { get; private set; }
        protected LayerOverlay ResultFlagOverlay { get; private set; }

        protected override bool OnActivated() {
            if (!base.OnActivated()) {
                return false;
            }

            // New dictionaries are made on each activation, so snapped features and flags from an
            // earlier activation are not kept.
            Snapped = new Dictionary<ElementId, Feature>();
            Flags = new Dictionary<int, ElementId>();

            #region add overlay

            if (!MapHook.Overlays.Contains(ResultFlagOverlayName)) {
                CreateFlagOverlay();
                MapHook.Overlays.Add(ResultFlagOverlayName, ResultFlagOverlay);
            }
            else {
                // An overlay with this name that is not a LayerOverlay throws. The layers are
                // looked up with as, so a layer of another type leaves the property null.
                ResultFlagOverlay = MapHook.Overlays[ResultFlagOverlayName] as LayerOverlay;
                if (ResultFlagOverlay == null) {
                    throw new InvalidDataException("Error in flag overlay!");
                }
                ResultFlagLayer = ResultFlagOverlay.Layers[ResultFlagLayerName] as InMemoryFeatureLayer;
                ResultPathLayer = ResultFlagOverlay.Layers[ResultPathLayerName] as InMemoryFeatureLayer;
            }

            #endregion add overlay

            return true;
        }

        /// <summary>
        /// Builds the overlay and both layers but does not add the overlay to the map; OnActivated
        /// does that.
        /// </summary>
        protected void CreateFlagOverlay() {
            ResultFlagOverlay = new LayerOverlay();
            ResultFlagLayer = new InMemoryFeatureLayer();

            #region point style

            // The flag bitmap resource is encoded to PNG in memory so that GeoImage can read it.
            MemoryStream stream = new MemoryStream();
            Resources.flag.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            PointStyle pointStyle = new PointStyle(new GeoImage(stream));
            pointStyle.XOffsetInPixel = 3;
            pointStyle.YOffsetInPixel = -4;
            ResultFlagLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = pointStyle;

            #endregion point style

            #region Label

            ZoomLevel zoomLevel1 = ResultFlagLayer.ZoomLevelSet.ZoomLevel01;
            // The label text is read from the column named by Resources.IdFlagNumber, which is
            // added to the layer below.
            TextStyle textStyle1 = new TextStyle(Resources.IdFlagNumber,
                                                 new GeoFont(),
                                                 new GeoSolidBrush(GeoColor.StandardColors.Blue));
            textStyle1.XOffsetInPixel = 6;
            textStyle1.YOffsetInPixel = 10;
            textStyle1.FittingLineInScreen = true;

            //to improved label algrithms
            textStyle1.DuplicateRule = LabelDuplicateRule.UnlimitedDuplicateLabels;
            // Together with the unlimited duplicate rule, this lets every flag label be drawn even
            // when flags sit close together.
            textStyle1.OverlappingRule = LabelOverlappingRule.AllowOverlapping;
            textStyle1.PointPlacement = PointPlacement.UpperCenter;
            textStyle1.GridSize = 15;
            zoomLevel1.DefaultTextStyle = textStyle1;
            #endregion Label

            // The column is added while the layer is open and the layer is closed again
            // afterwards.
            ResultFlagLayer.Open();
            ResultFlagLayer.Columns.Add(new FeatureSourceColumn(Resources.IdFlagNumber));
            ResultFlagLayer.Close();
            // Makes the zoom level 1 styles apply up to level 20, so flags look the same at every
            // zoom.
            ResultFlagLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;


            ResultPathLayer = new InMemoryFeatureLayer();
            ResultPathLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.GreenYellow, 3, true);
            ResultPathLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            ResultPathLayer.Open();
            ResultPathLayer.Columns.Add(new FeatureSourceColumn(Resources.IdFlagNumber));
            ResultPathLayer.Close();

            ResultFlagOverlay.Layers.Add(ResultFlagLayerName, ResultFlagLayer);
            ResultFlagOverlay.Layers.Add(ResultPathLayerName, ResultPathLayer);
        }

        /// <summary>
        /// Removing the overlay drops flags and paths from the map before the base class unhooks
        /// keys and unchecks buttons.
        /// </summary>
        protected override void OnDisabled() {
            MapHook.Cursor = Cursors.Default;
            MapHook.Overlays.Remove(ResultFlagOverlayName);
            base.OnDisabled();
        }

        protected override bool IsEnable() {
            // The tool is unavailable while the manager's animation is in the progressive state.
            return (ToolsManager.CurrentAnimationState != AnimateState.Progressive) && base.IsEnable();
        }

        protected virtual void MapHook_MouseMove(object sender, MouseEventArgs e) {
            ResultFeatureOverlay resultOverlay = null;
            // If several overlays are web-node result overlays, the last one in the map's order is
            // used.
            foreach (Overlay overlay in MapHook.Overlays) {
                ResultFeatureOverlay tmp = overlay as ResultFeatureOverlay;
                if ((tmp != null) && (tmp.ItemType == NetElementType.WebNode)) {
                    resultOverlay = tmp;
                }
            }
            // With no such overlay, the method returns early and leaves Snapped and the cursor
            // unchanged.
            if (resultOverlay == null) {
                return;
            }
            PointShape pointShape = ExtentHelper.ToWorldCoordinate(MapHook.CurrentExtent,
                                                                   e.X,
                                                                   e.Y,
                                                                   MapHook.Width,
                                                                   MapHook.Height);
            InMemoryFeatureLayer resultBaselayer = resultOverlay.Baselayer;
            Collection<Feature> features = new Collection<Feature>();
            var asyncMap = MapHook as AsyncDrawingMap;
            // While asynchronous drawing is in progress the query is skipped. The collection then
            // stays empty, so Snapped is cleared and the cursor goes back to default.
            if ((asyncMap == null) || (asyncMap.AsyncDrawingOngoing == false)) {
                if (!resultBaselayer.IsOpen) {
                    resultBaselayer.Open();
                }
                // The search radius comes from SelectionDistanceEx, using the extent of the
                // overlay's feature layers as the full extent.
                features = resultBaselayer.QueryTools.GetFeaturesWithinDistanceOf(pointShape,
                                                                                  MapHook.MapUnit,
                                                                                  DistanceUnit.Meter,
                                                                                  MapToolBase.SelectionDistanceEx(MapHook, resultOverlay.FeatureBaseLayers.GetGeometryExtent()),
                                                                                  ReturningColumnsType.NoColumns);
                if (resultBaselayer.IsOpen) {
                    resultBaselayer.Close();
                }
            }

            Snapped.Clear();
            foreach (Feature feature in features) {
                // Add throws if two returned features produce the same key.
                Snapped.Add(new ElementId(feature.Id, 0), feature);
            }

            SetToolCursor(Snapped.Count > 0);
        }

        protected override void SetToolCursor(bool bSet) {
            // A hand cursor shows that a feature can be picked at the mouse position.
            MapHook.Cursor = bSet ? Cursors.Hand : Cursors.Default;
        }

        /// <summary>
        /// Get the minimum number not in use.
        /// </summary>
        /// <returns>First useable number.</returns>
        protected int GetNextFlagNumber() {
            // Scans upward from 1 for the first unused key. For example, flags {1, 2, 4} give 3,
            // and no flags give 1.
            int nextNumber = 1;
            while (Flags.ContainsKey(nextNumber)) {
                nextNumber++;
            }
            return nextNumber;
        }

        protected List<string> GetMuids() {
            var muids = new List<string>();
            // The ids come in the dictionary's enumeration order, which is not guaranteed to
            // follow flag number.
            foreach (var flag in Flags) {
                muids.Add(flag.Value.Id);
            }
            return muids;
        }
    }
    #endregion MapToolFlagBase
}
