using System.Linq;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers
{
    /// <summary>
    /// Manages the map's background overlays: the overlays that are not result overlays.
    /// </summary>
    public class BackLayersManager
    {
        private readonly WinformsMap _map;

        public BackLayersManager(WinformsMap map)
        {
            _map = map;
        }

        /// <summary>
        /// Removes all background overlays from the map.
        /// </summary>
        public void ClearBackLayers()
        {
            // ToList copies the matches first, because removing from Overlays while enumerating it
            // would break the running enumeration.
            foreach (var overlay in _map.Overlays.Where(o => !(o is ResultFeatureOverlay)).ToList())
            {
                _map.Overlays.Remove(overlay);
            }
        }

        /// <summary>
        /// Gets the union of the background layers' extents, or null when there is none.
        /// </summary>
        public RectangleShape GetFullExtent()
        {
            RectangleShape extent = null;
            foreach (var layer in _map.Overlays.OfType<LayerOverlay>().Where(o => !(o is ResultFeatureOverlay))
                         .SelectMany(o => o.Layers.OfType<InMemoryFeatureLayer>()))
            {
                // The layer is opened only for the bounding-box query and closed again at once.
                layer.Open();
                var box = layer.GetBoundingBox();
                layer.Close();
                if (box == null)
                {
                    continue;
                }
                if (extent == null)
                {
                    // A new rectangle is built from the first box, so later ExpandToInclude calls
                    // change this rectangle rather than that box.
                    extent = new RectangleShape(box.UpperLeftPoint, box.LowerRightPoint);
                }
                else
                {
                    extent.ExpandToInclude(box);
                }
            }
            return extent;
        }
    }
}
