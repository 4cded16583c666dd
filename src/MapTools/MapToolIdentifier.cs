/*
 * Identify tool: while active it tracks the mouse, looks up result series near the cursor and, on
 * a left click, passes the found ids to the manager's identify callback. Activation clears the
 * cached extent and the search list and subscribes the mouse handlers, and deactivation
 * unsubscribes them. A cross cursor shows that something is under the pointer.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal class MapToolIdentifier : MapToolBase
    {
        #region IMapTool 成员
        /// <summary>
        /// 地图操作工具的类型
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.Identify; }
        }
        #endregion
        /// <summary>
        /// Result ids found by the last mouse move; each move replaces them, and the click handler
        /// reads them.
        /// </summary>
        private IList<TsDataId> _searched;
        private RectangleShape _fExtent;

        protected RectangleShape FullExtent
        {
            // Cached on first read and cleared on each activation, so a changed presenter extent
            // is read again the next time the tool starts.
            get { return _fExtent ?? (_fExtent = MapPresent.FullExtent); }
        }

        protected override void OnClicked()
        {
            // A click runs activation again, which resets the cache and the search list; the
            // handlers are not subscribed twice because each one is removed before it is added.
            OnActivated();
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;
            _fExtent = null;
            _searched = new List<TsDataId>();

            MapHook.MapClick -= MapHook_MapClick;
            MapHook.MapClick += MapHook_MapClick;

            MapHook.MouseMove -= MapHook_MouseMove;
            MapHook.MouseMove += MapHook_MouseMove;

            return true;
        }

        protected override void OnDisabled()
        {
            MapHook.MapClick -= MapHook_MapClick;
            MapHook.MouseMove -= MapHook_MouseMove;
            base.OnDisabled();
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapHook.Cursor = bSet ? Cursors.Cross : Cursors.Default;
        }

        protected override bool IsEnable()
        {
            return ToolsManager.CurrentAnimationState != ResultPresenter.ResultTocControl.Interface.AnimateState.Playing && base.IsEnable();
        }
        
        protected void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            var worldCoord = ExtentHelper.ToWorldCoordinate(MapHook.CurrentExtent, e.X, e.Y, MapHook.Width, MapHook.Height);
            var asyncMap = MapHook as AsyncDrawingMap;
            // While asynchronous drawing is running, no search is made and the list is emptied, so
            // a click in that state does nothing.
            if (asyncMap != null && asyncMap.AsyncDrawingOngoing)
                _searched.Clear();
            else
                _searched = MapPresent.GetNearestResultTsIDs(worldCoord, true, SelectionDistanceEx(MapHook, FullExtent));
            SetToolCursor(_searched.Count > 0);
        }

        protected void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            if (e.MouseButton == MapMouseButton.Left && _searched.Count > 0)
            {
                // The callback's bool result is not used; the cursor is reset either way.
                if (ToolsManager.IdentifierHandle != null)
                    ToolsManager.IdentifierHandle(_searched);
                SetToolCursor(false);
            }
        }
    }
}
