using System.Diagnostics;
using System.Windows.Forms;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal class MapToolPreviousView : MapToolBase
    {
        public override MapToolType ToolType { get { return MapToolType.PreviousView; } }

        protected override void OnClicked()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            MapHook.ZoomToPreviousExtent();
            MapHook.Refresh();
            sw.Stop();

        }

    }
}
