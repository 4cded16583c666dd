/*
 * Pan tool: activation switches the map's extent overlay to standard panning, turns off left-click
 * dragging and shows a custom pan cursor; deactivation turns panning off and restores the default
 * cursor.
 */
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal class MapToolPan : MapToolBase
    {
        /// <summary>
        /// Built once per tool instance and reused on every activation.
        /// </summary>
        private readonly Cursor _pan;

        #region IMapTool 成员

        /// <summary>
        /// 地图操作工具的类型
        /// </summary>
        /// <value>The type of the tool.</value>
        public override MapToolType ToolType
        {
            get { return MapToolType.Pan; }
        }

        #endregion

        public MapToolPan()
        {
            _pan = MapUtils.CreateCursor(Resource.panB, 3, 3);
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            MapHook.ExtentOverlay.PanMode = MapPanMode.StandardPanning;
            MapHook.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.Disabled;
            MapHook.ExtentOverlay.LeftClickDragKey = Keys.None;
            MapHook.Cursor = _pan;
            return true;
        }

        protected override void OnDisabled()
        {
            // Undoes each setting made in OnActivated, so panning does not stay on after another
            // tool takes over.
            MapHook.ExtentOverlay.PanMode = MapPanMode.Disabled;
            MapHook.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.Disabled;
            MapHook.ExtentOverlay.LeftClickDragKey = Keys.None;
            MapHook.Cursor = Cursors.Default;
            base.OnDisabled();
        }
    }
}
