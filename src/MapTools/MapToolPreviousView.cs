/*
 * Moves the map back to the previous extent in its view history on click, then redraws the map to
 * show it.
 */
using System.Windows.Forms;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal class MapToolPreviousView : MapToolBase
    {
        public override MapToolType ToolType { get { return MapToolType.PreviousView; } }

        protected override void OnClicked()
        {
            MapHook.ZoomToPreviousExtent();
            MapHook.Refresh();

        }

    }
}
