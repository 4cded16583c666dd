/*
 * Owns one instance of each map tool, keyed by tool type, and holds the state the tools share: the
 * current tool, the animation state, the identify callback and the selection target. Each tool is
 * initialized with the map, the presenter, the background layer manager and this manager, and
 * reads the shared state through this manager. Callers activate tools by type, bind UI components
 * to them and ask them to refresh their button status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    /// <summary>
    /// 地图操作的工具类
    /// </summary>
    internal class MapToolManager
    {
        /// <summary>
        /// Public field that the tools read; the selection tools store it on activation and
        /// activate it again when they are disabled.
        /// </summary>
        public MapToolBase CurrentTool;

        #region 构造函数

        public MapToolManager(WinformsMap map, ResultMapPresenter mapPresenter, BackLayersManager bklManager)
        {
            CreateTools(map, mapPresenter, bklManager);
        }

        #endregion

        #region Tool's Backup

        #region Cursor
        public Cursor OldCursor;
        #endregion

        #region MapHook CurrentTool
        public TrackMode OldTrackMode;
        #endregion

        #region Animation
        public LANNOLOR.ResultPresenter.ResultTocControl.Interface.AnimateState CurrentAnimationState;
        #endregion

        #region MapToolIdentifier

        /// <summary>
        /// Called by the identify tool with the ids found under a left click; if it is null,
        /// nothing is sent.
        /// </summary>
        public Func<IList<TsDataId>, bool> IdentifierHandle;
        #endregion

        #region Selection related
        /// <summary>
        /// The file, item set and overlay that the selection tools query, and that they write into
        /// each picked TsDataId.
        /// </summary>
        public string SelectionTargetFile;

        public TsItemSet SelectionTargetItemset;

        public Func<IList<TsDataId>, bool> FeaturePickedCallback;

        public ResultFeatureOverlay SelectionTargetOverlay;

        #endregion

        #endregion
        /// <summary>
        /// 当前功能包含的工具集<see cref="MapToolBase"/>
        /// </summary>
        private IDictionary<MapToolType, MapToolBase> _mapTools;
        void CreateTools(WinformsMap map, ResultMapPresenter mapPresenter, BackLayersManager bklManager)
        {
            _mapTools = new Dictionary<MapToolType, MapToolBase>
                {
                    {MapToolType.SelectorPoint, new MapToolSelectorPoint()},
                    {MapToolType.Pan, new MapToolPan()},
                    {MapToolType.PreviousView, new MapToolPreviousView()},
                    {MapToolType.NextView, new MapToolNextView()},
                    {MapToolType.TrackZoomIn, new MapToolTrackZoomin()},
                    {MapToolType.FullExtent, new MapToolFullExtent()},
                    {MapToolType.Identify, new MapToolIdentifier()},
                    {MapToolType.FlagCreate, new MapToolFlag()}
                };

            foreach (var tool in _mapTools.Values)
            {
                tool.Initialize(map, mapPresenter, bklManager, this);
            }
        }

        public void Activate(MapToolType mTool)
        {
            // Throws KeyNotFoundException for a type not registered in CreateTools, while the
            // binding and status methods ignore unknown types.
            _mapTools[mTool].Activate();
        }

        internal void ToolsUiStatusUpdate(MapToolType toolId = MapToolType.None)
        {
            // MapToolType.None, the default, refreshes every tool; any other type refreshes only
            // that tool, and only if it is registered.
            if (toolId != MapToolType.None)
            {
                if (_mapTools.ContainsKey(toolId))
                    _mapTools[toolId].UpdateButtonsStatus();
            }
            else
            {
                foreach (var item in _mapTools)
                    item.Value.UpdateButtonsStatus();
            }
        }

        public void BindToolControls(IDictionary<Component, MapToolType> toolButtonPairsTypes)
        {
            foreach (var item in toolButtonPairsTypes)
                BindToolControl(item.Key, item.Value);
        }

        public void BindToolControl(Component button, MapToolType toolID)
        {
            if (!_mapTools.ContainsKey(toolID))
                return;
            _mapTools[toolID].BindingControl(button);
        }
    }

}
