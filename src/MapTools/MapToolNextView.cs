/*
 * Moves the map forward to the next extent in its view history on click, then redraws the map to
 * show it.
 */
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal class MapToolNextView : MapToolBase
    {
        public override MapToolType ToolType { get { return MapToolType.NextView; } }
        protected override void OnClicked()
        {
            MapHook.ZoomToNextExtent();
            MapHook.Refresh();
        }
    }
}
