/*
 * A zoom tool: while active, it turns the extent overlay's left drag into a zoom-in box that needs
 * no key, turns panning off and shows a zoom cursor. Disabling the tool turns the drag off again
 * and restores the default cursor.
 */
using System.Windows.Forms;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    /// <summary>
    /// Zooms the map to a box dragged with the left mouse button.
    /// </summary>
    internal class MapToolTrackZoomin : MapToolBase
    {
        private readonly Cursor _zoomin;

        public override MapToolType ToolType
        {
            get { return MapToolType.TrackZoomIn; }
        }

        public MapToolTrackZoomin()
        {
            // The cursor is built once per tool, with its hot spot at pixel (8, 8) of the image.
            _zoomin = MapUtils.CreateCursor(Resource.zoomin.ToBitmap(), 8, 8);
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            MapHook.ExtentOverlay.PanMode = MapPanMode.Disabled;
            MapHook.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.ZoomInWithKey;
            // ZoomInWithKey with Keys.None makes a plain left drag draw the zoom box.
            MapHook.ExtentOverlay.LeftClickDragKey = Keys.None;
            MapHook.Cursor = _zoomin;
            return true;
        }

        protected override void OnDisabled()
        {
            MapHook.ExtentOverlay.LeftClickDragMode = MapLeftClickDragMode.Disabled;
            MapHook.ExtentOverlay.LeftClickDragKey = Keys.None;
            MapHook.Cursor = Cursors.Default;
            base.OnDisabled();
        }
    }
}
