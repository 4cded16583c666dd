using System.Collections.Generic;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    /// <summary>
    /// Operations a result map offers: overlays, adornment, refresh, unit and extent, legend, title
    /// and scale.
    /// </summary>
    public interface IResultMap
    {
        /// <summary>
        /// Result map used grid overlays only
        /// </summary>
        /// <returns></returns>
        AdornmentOverlay GetAdornment();
        /// <summary>
        /// Get grid overlays
        /// </summary>
        /// <returns></returns>
        GeoCollection<Overlay> GetOverlays();
        /// <summary>
        /// Refresh a map by overlays collection, adorns are included only when requested
        /// </summary>
        /// <param name="overlays"></param>
        /// <param name="includeSurrounding"></param>
        void Refresh(IEnumerable<Overlay> overlays = null, bool includeSurrounding = false);
        /// <summary>
        /// Set maps extent and unit
        /// </summary>
        /// <param name="unt"></param>
        /// <param name="ext"></param>
        void SetUnitExtent(GeographyUnit unt, RectangleShape ext);
        /// <summary>
        /// Update legend on map
        /// </summary>
        void UpdateLegend();

        /// <summary>
        /// Update map title
        /// </summary>
        /// <param name="title"></param>
        void UpdateMapTitle(string title);

        /// <summary>
        /// Gets the map's current scale.
        /// </summary>
        double GetScale();
    }
}
