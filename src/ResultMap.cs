/*
 * Wraps a WinformsMap behind IResultMap. The constructor builds an AdornmentsManager on the same
 * map, so legend and title updates go through that manager, while overlay access, extent, unit,
 * scale and redraws go straight to the map. Refresh collects the adornment overlay when asked,
 * plus any given overlays, and redraws only those.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    public class ResultMap : IResultMap
    {
        private readonly WinformsMap _map;
        private readonly AdornmentsManager _adornmentsManager;

        /// <inheritdoc />
        public ResultMap(WinformsMap rMap)
        {
            this._map = rMap;
            this._adornmentsManager = new AdornmentsManager(rMap);
            // The manager prepares the map once, here, before any legend or title update reaches
            // it.
            this._adornmentsManager.InitializeMap();
        }

        public void UpdateLegend()
        {
            // The legend is built from the map's overlay collection as it stands at the time of
            // the call.
            _adornmentsManager.UpdateLegend(GetOverlays());
        }

        public void UpdateMapTitle(string title)
        {
            _adornmentsManager.SetMapTitle(title);
        }

        public AdornmentOverlay GetAdornment() => _map.AdornmentOverlay;

        public GeoCollection<Overlay> GetOverlays() => _map.Overlays;

        public void Refresh(IEnumerable<Overlay> overlays = null, bool includeSurrounding = false)
        {
            var lst = new List<Overlay>();
            if (includeSurrounding)
            {
                lst.Add(GetAdornment());
            }

            if (overlays != null)
            {
                lst.AddRange(overlays);
            }

            // With the default arguments the list stays empty, so the whole map is redrawn
            // instead.
            if (lst.Count > 0)
            {
                _map.Refresh(lst);
            }
            else
            {
                _map.Refresh();
            }
        }

        public void SetUnitExtent(GeographyUnit unt, RectangleShape ext)
        {
            _map.CurrentExtent = ext;
            _map.MapUnit = unt;
        }

        public double GetScale() => _map.CurrentScale;

        /// <summary>
        /// Refresh map with legend + the <paramref name="ovrLayers"/>
        /// </summary>
        /// <param name="map"></param>
        /// <param name="ovrLayers"></param>
        [Obsolete]
        public static void RefreshWithLegend(IResultMap map, IEnumerable<Overlay> ovrLayers)
        {
            // The adornment overlay is always first, so the list passed to Refresh is never empty,
            // even when ovrLayers is null.
            var lst = new List<Overlay> {map.GetAdornment()};
            if (ovrLayers != null)
            {
                lst.AddRange(ovrLayers);
            }

            map.Refresh(lst);
        }
    }
}
