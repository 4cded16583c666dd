/*
 * Zooms the map to its full extent when clicked, using the presenter's extent first and the
 * background layers' extent second; if neither yields one, the view stays as it is.
 */
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal class MapToolFullExtent : MapToolBase
    {
        #region IMapTool 成员

        public override MapToolType ToolType
        {
            get { return MapToolType.FullExtent; }
        }

        protected override void OnClicked()
        {
            var fullExtent = MapPresent.FullExtent ?? BackLayerManager.GetFullExtent();
            if (fullExtent != null)
                SetMapCurrentExtent(fullExtent);
        }
        #endregion
    }
}
