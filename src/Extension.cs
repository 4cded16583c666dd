/*
 * Extension methods over a map's overlay collection that pick out the ResultFeatureOverlay entries
 * and filter them by source file, file id, element type, visibility or layer mode. Most queries
 * filter on two overlay states: whether a current layer is assigned and whether the base layer is
 * hidden. AnimationStart and AnimationReset act on the base layer of the same kind of overlays,
 * hiding it before playback and showing it again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.Mike1D.ResultDataAccess;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    internal static class OverlayCollectionEx
    {
        //Get result overlays whose source file is in the list
        public static IList<ResultFeatureOverlay> GetFileRelated(this GeoCollection<Overlay> overs, IList<string> rsFileList)
        {
            // Overlays with no current result source are skipped; paths are compared with
            // invariant culture and case ignored, so "C:\A.res" matches "c:\a.RES".
            return overs.OfType<ResultFeatureOverlay>()
                .Where(ro => ro.CurrentResultSource != null &&
                            rsFileList.Any(f => f.Equals(ro.CurrentResultSource.ResultDataset.DataSource, StringComparison.InvariantCultureIgnoreCase)))
                .ToList();
        }

        public static void AnimationReset(this GeoCollection<Overlay> overs)
        {
            // Only visible overlays that still hold a layer and whose base layer is hidden are
            // restored, undoing what AnimationStart hid.
            foreach (var ro in overs.OfType<ResultFeatureOverlay>().Where(ro => ro.IsVisible && ro.IsBaseLayerHiding() && ro.CurrentLayer != null))
            {
                ro.ShowBaseLayer(true);
            }
        }

        public static void AnimationStart(this GeoCollection<Overlay> overs)
        {
            // Only visible overlays whose current layer is in Dynamic mode lose their base layer;
            // static ones keep it during animation.
            var eRos = overs.OfType<ResultFeatureOverlay>().Where(ro => ro.IsVisible && ro.CurrentLayer != null && ro.CurrentLayer.Mode == LayerDataMode.Dynamic).ToList();

            foreach (var ro in eRos)
            {
                ro.ShowBaseLayer(false);
            }
        }

        /// <summary>
        /// Remove all result overlays from overs
        /// </summary>
        public static void ClearResultOverlays(this GeoCollection<Overlay> overs)
        {
            // The overlays are gathered into a list first, so overs is not enumerated while
            // entries are removed from it.
            var eOvers = overs.GetResultOverlays().ToList();
            foreach (var over in eOvers)
            {
                overs.Remove(over);
            }
        }

        /// <summary>
        /// If the layer is not visible, it is not shown
        /// </summary>
        public static IList<ResultFeatureOverlay> GetResultsOverlayOnShow(this GeoCollection<Overlay> overs)
        {
            return overs.OfType<ResultFeatureOverlay>().Where(ro => ro.IsVisible && ro.CurrentLayer != null).ToList();
        }

        public static IList<ResultFeatureOverlay> GetDynamicResultShowing(this GeoCollection<Overlay> overs)
        {
            return overs.OfType<ResultFeatureOverlay>().Where(ro => ro.IsVisible && ro.CurrentLayer != null && ro.CurrentLayer.Mode == LayerDataMode.Dynamic).ToList();
        }

        public static IList<ResultFeatureOverlay> GetBackLayers(this GeoCollection<Overlay> overs)
        {
            // Overlays with no current layer whose base layer is still showing, that is, ones
            // showing only their base layer.
            return overs.OfType<ResultFeatureOverlay>().Where(ro => !ro.IsBaseLayerHiding() && ro.CurrentLayer == null).ToList();
        }

        //Get all result overlays in current map
        public static GeoCollection<ResultFeatureOverlay> GetResultOverlays(this GeoCollection<Overlay> overs)
        {
            var overlays = new GeoCollection<ResultFeatureOverlay>();
            // Keys are carried over, so the returned collection can be indexed with the same keys
            // as the map's collection.
            foreach (var key in (overs.GetKeys()).Where(k => overs[k] is ResultFeatureOverlay))
            {
                overlays.Add(key, overs[key] as ResultFeatureOverlay);
            }
            return overlays;
        }

        //Get result overlays related with toc container
        public static IList<ResultFeatureOverlay> GetResultOverlays(this GeoCollection<Overlay> overs, ResultLayerList rLayers)
        {
            // An overlay matches when any of its shared source ids belongs to a layer in the list.
            var files = rLayers.Select(l => l.SourceFileId).ToList();
            return overs.OfType<ResultFeatureOverlay>()
                 .Where(ro => ro.SharedFileSource.Any(files.Contains)).ToList();
        }

        public static IList<ResultFeatureOverlay> GetResultOverlays(this GeoCollection<Overlay> overs, string file)
        {
            // One file name can resolve to several result file entries; an overlay matches if it
            // shares any of their source node ids.
            var fIds = ResultContainer.Instance.ResultFiles.GetResultFile(file).Select(f => f.SourceNodeID).ToList();
            return overs.GetResultOverlays().Where(ove => fIds.Any(id => ove.SharedFileSource.Contains(id))).ToList();
        }

        //Get result overlays related particular source file
        public static IList<ResultFeatureOverlay> GetResultOverlays(this GeoCollection<Overlay> overs, Guid sourceFileId)
        { 
            return overs.GetResultOverlays().Where(ove => ove.SharedFileSource.Contains(sourceFileId)).ToList();
        }

        //Get result overlays related particular source file
        public static IList<ResultFeatureOverlay> GetResultOverlays(this IEnumerable<ResultFeatureOverlay> overs, Guid sourceFileId)
        {
            return overs.Where(ove => ove.SharedFileSource.Contains(sourceFileId)).ToList();
        }

        //Get UI overlay by layer
        public static ResultFeatureOverlay GetResultOverlay(this IEnumerable<ResultFeatureOverlay> overs, ResultLayer layer)
        {
            // Both the element type and the layer's source file id must match; the first match
            // wins and null is returned when none does.
            return overs.FirstOrDefault(ove => ove.ItemType == layer.LayerType && ove.SharedFileSource.Contains(layer.SourceFileId));
        }

        public static ResultFeatureOverlay GetResultOverlay(this GeoCollection<Overlay> overs, string rFile, NetElementType nType)
        {
            return overs.GetResultOverlays(rFile).FirstOrDefault(ove => ove.ItemType == nType);
        }

        public static ResultFeatureOverlay GetResultOverlay(this GeoCollection<Overlay> overs, Guid sourceFileId, NetElementType nType)
        {
            return overs.GetResultOverlays(sourceFileId).FirstOrDefault(ove => ove.ItemType == nType);
        }

        public static List<String> GetResultOverlays(this GeoCollection<Overlay> overs, NetElementType geoType)
        {
            var rOvers = overs.GetResultOverlays();
            // Returns overlay keys rather than overlays, filtered by element type.
            return overs.GetResultOverlays().GetKeys().Where(k => rOvers[k].ItemType.Equals(geoType)).ToList();
        }

        //Find suspected result overlay
        public static ResultFeatureOverlay FindSuspected(this GeoCollection<Overlay> overs, NetElementType geoType, int fCount, RectangleShape extent = null)
        {
            // The extent test runs only when an extent is given. Width and height must each be
            // within 10% of the base extent, and the lower-left corner within 1% of the extent's
            // size: with a base width of 100, an extent width of 105 gives 0.05 and passes, while
            // 110 gives 0.1 and fails. Feature count and element type must match exactly.
            return overs.GetResultOverlays().FirstOrDefault(ove => ove.ItemType.Equals(geoType) && ove.BaseFeatureCount == fCount &&
            (extent == null || Math.Abs(1.0 - extent.Width / ove.GetBaseExtent().Width) < 0.1 &&
             Math.Abs(1.0 - extent.Height / ove.GetBaseExtent().Height) < 0.1 &&
             Math.Abs(((extent.LowerLeftPoint.Y - ove.GetBaseExtent().LowerLeftPoint.Y) / extent.Height)) < 0.01 &&
             Math.Abs(((extent.LowerLeftPoint.X - ove.GetBaseExtent().LowerLeftPoint.X) / extent.Width)) < 0.01));

        }

        public static String GetOrganization(this GeoCollection<Overlay> overs)
        {
            var builder = new StringBuilder();
            foreach (var ove in overs.GetResultOverlays())
            {
                // Each overlay adds name, visibility and base-hiding flag joined by ";", with no
                // separator between overlays.
                builder.Append(ove.Name + ";" + ove.IsVisible + ";" + ove.IsBaseLayerHiding());
            }
            return builder.ToString();
        }
    }
}
