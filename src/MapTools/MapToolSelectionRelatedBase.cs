/*
 * Base for selection tools that highlight and collect network elements under the cursor.
 * Activation either creates a named in-memory overlay or reuses one already on the map, resets the
 * snapped and selected maps and turns on panning. Each mouse move queries the manager's target
 * overlay near the cursor and keeps in Snapped the features whose data carry the target quantity;
 * GetPickedIds turns Selected into series ids. Deactivation clears and removes the overlay, then
 * activates again the tool that was current before.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using AnimateState = LANNOLOR.ResultPresenter.ResultTocControl.Interface.AnimateState;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal abstract class MapToolSelectionRelatedBase : MapToolBase
    {


        #region Constants for selection layer

        public const string SelectionLayerName = "SelectionReflectionLayer";
        public const string SelectionOverlayName = "SelectionReflectionOverlay";
        #endregion

        public enum SelectionOptionEnum
        {
            NewSelection = 0,
            AppendSelection = 1,
            RemoveSelection = 2,
            SelectSelection = 3
        }

        /// <summary>
        /// Features under the cursor from the last mouse move, keyed by element; rebuilt on every
        /// move.
        /// </summary>
        protected IDictionary<ElementId, IList<Feature>> Snapped;
        /// <summary>
        /// Read by GetPickedIds and emptied by ClearSelection.
        /// </summary>
        protected IDictionary<string, ElementId> Selected;

        protected InMemoryFeatureLayer SelectionLayer { get; private set; }
        protected LayerOverlay SelectionOverlay { get; private set; }
        /// <summary>
        /// Selection配置
        /// </summary>
        public static SelectionOptionEnum SelectionOption { get; set; }

        private MapToolBase _previousTool;

        protected override bool OnActivated()
        {
            // Read before base.OnActivated so that the tool active until now is known; OnDisabled
            // activates it again.
            _previousTool = ToolsManager.CurrentTool;
            if (!base.OnActivated())
                return false;


            Snapped = new Dictionary<ElementId, IList<Feature>>();
            Selected = new Dictionary<string, ElementId>();
            if (!MapHook.Overlays.Contains(SelectionOverlayName))
            {
                CreateSelectionOverlay();
                MapHook.Overlays.Add(SelectionOverlayName, SelectionOverlay);
            }
            else
            {
                SelectionOverlay = MapHook.Overlays[SelectionOverlayName] as LayerOverlay;
                if (SelectionOverlay == null)
                    throw new InvalidDataException("Error in selection overlay!");
                // The layer is looked up under the overlay name, the same key
                // CreateSelectionOverlay uses when it adds the layer.
                SelectionLayer = SelectionOverlay.Layers[SelectionOverlayName] as InMemoryFeatureLayer;
            }

            MapHook.ExtentOverlay.PanMode = MapPanMode.StandardPanning;

            return true;
        }

        protected void CreateSelectionOverlay()
        {
            SelectionOverlay = new LayerOverlay();
            SelectionLayer = new InMemoryFeatureLayer();
            // The default styles of a single zoom level, applied through level 20, cover points,
            // lines and areas.
            SelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = PointStyles.Capital2;
            SelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.Canal1;
            SelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.Evergreen1;
            SelectionLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            SelectionOverlay.Layers.Add(SelectionOverlayName, SelectionLayer);
        }

        protected override void OnDisabled()
        {
            MapHook.Cursor = Cursors.Default;

            MapHook.ExtentOverlay.PanMode = MapPanMode.Disabled;

            // The layer is emptied and the overlay redrawn before it is removed from the map, so
            // the next activation finds no overlay and builds a new one.
            ClearSelection();
            MapHook.Refresh(SelectionOverlay);
            MapHook.Overlays.Remove(SelectionOverlayName);

            base.OnDisabled();

            // Returns control to the tool captured at activation, if there is one.
            if (_previousTool != null)
                _previousTool.Activate();
        }

        protected override bool IsEnable()
        {
            return ToolsManager.CurrentAnimationState != AnimateState.Playing && base.IsEnable();
        }

        protected virtual void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            if (ToolsManager.SelectionTargetOverlay == null) return;
            var worldCoord = ExtentHelper.ToWorldCoordinate(MapHook.CurrentExtent, e.X, e.Y, MapHook.Width, MapHook.Height);

            // Reach items are matched against the add-on layer, and other items against the base
            // layer.
            var targetLayer = ToolsManager.SelectionTargetOverlay.ItemType.IsReach() ? ToolsManager.SelectionTargetOverlay.Addonlayer : ToolsManager.SelectionTargetOverlay.Baselayer;

            var features = new Collection<Feature>();

            var asyncMap = MapHook as AsyncDrawingMap;
            // During asynchronous drawing no query runs and features stays empty, so Snapped ends
            // up cleared and the cursor resets.
            if (asyncMap == null || !asyncMap.AsyncDrawingOngoing)
            {
                // The layer is opened only for the query and closed again afterwards.
                if (!targetLayer.IsOpen) targetLayer.Open();
                features = targetLayer.QueryTools.GetFeaturesWithinDistanceOf(worldCoord, MapHook.MapUnit, DistanceUnit.Meter,
                    SelectionDistanceEx(MapHook, ToolsManager.SelectionTargetOverlay.FeatureBaseLayers.GetGeometryExtent()), ReturningColumnsType.AllColumns);
                if (targetLayer.IsOpen) targetLayer.Close();
                
            }

            Snapped.Clear();
            foreach (var feature in features)
            {
                var isReachData = ToolsManager.SelectionTargetOverlay.ItemType.IsReach();
                if (isReachData)
                {
                    // Reach feature ids have the form name;index with a 1-based index, e.g. "R1;3"
                    // gives gridip 2 in that reach's grid set.
                    var splitted = feature.Id.Split(';');
                    // An id without a separator ends the handler at once, before the cursor is
                    // updated.
                    if (splitted.Length < 2)
                        return;
                    var gridip = int.Parse(splitted[1]) - 1;
                    var layer = ToolsManager.SelectionTargetOverlay.FeatureBaseLayers;
                    // Unknown reaches and indices beyond the grid set are skipped.
                    if (!layer.GridsMap.ContainsKey(splitted[0])) continue;
                    
                    var gridSet = layer.GridsMap[splitted[0]];
                    var nGrid = gridSet.Count;

                    if (gridSet == null || nGrid <= gridip)
                        continue;

                    var addons = new List<Feature> { feature };

                    // additional
                    var addIndex = gridip == 0 ? nGrid : (gridip == nGrid - 1 ? 1 : 0);
                    // When a grid set has more than two points, the first point also adds the
                    // add-on feature with index nGrid and the last point adds the one with index
                    // 1; e.g. with nGrid 5, gridip 0 adds "R1;5", gridip 4 adds "R1;1" and gridip
                    // 2 adds nothing.
                    if (addIndex > 0 && nGrid > 2)
                    {
                        var addId = splitted[0] + ";" + addIndex;
                        if (layer.AddonFeatureLayer.InternalFeatures.Contains(addId))
                            addons.Add(layer.AddonFeatureLayer.InternalFeatures[addId]);
                    }

                    var allQs = gridSet[gridip].Qs;
                    // Only grid points whose quantities include the target item set's quantity are
                    // snapped, keyed by reach name and that point's chainage.
                    if (allQs.Contains(ToolsManager.SelectionTargetItemset.Q))
                        Snapped.Add(new ElementId(splitted[0], gridSet[gridip].Chainage), addons);
                }
                else
                {
                    // Other features carry their quantities in a dictionary Tag; a match compares
                    // EumQuantity items, and the key uses NaN as chainage.
                    var qs = ((Dictionary<string, object>)feature.Tag)["Quantities"] as IList<IQuantity>;

                    if (qs != null && qs.Count > 0)
                        if (qs.Any(q => q.EumQuantity.Item == ToolsManager.SelectionTargetItemset.Q.EumQuantity.Item))
                            Snapped.Add(new ElementId(feature.Id, double.NaN), new[] { feature });
                }

            }
            SetToolCursor(Snapped.Count > 0);
        }

        /// <summary>
        /// 获取已经选择的元素的Id
        /// </summary>
        public IList<TsDataId> GetPickedIds()
        {
            // Each selected element becomes a TsDataId with the manager's target file and the item
            // set's quantity and net type.
            return Selected.Values.Select(snappedId => new TsDataId(ToolsManager.SelectionTargetFile, snappedId,
                                                                    ToolsManager.SelectionTargetItemset.Q, ToolsManager.SelectionTargetItemset.NetType)).ToList();
        }
        protected void ClearSelection()
        {
            SelectionLayer.InternalFeatures.Clear();
            Selected.Clear();
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapHook.Cursor = bSet ? Cursors.Cross : Cursors.Default;
        }
    }
}
