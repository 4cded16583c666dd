using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services.GIS;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.ResultDataSource
{
    /// <summary>
    /// Result 1d dataset wrapper.
    /// </summary>
    internal class Result1DDataSource : BaseResultSource
    {
        #region Private Fields

        private IResultDatasetVector _res1DDataset;
        #endregion

        #region construction

        /// <inheritdoc />
        public Result1DDataSource(IResultDatasetVector rDataset)
        {
            ResultDataset = rDataset;
            _res1DDataset = rDataset;
        }
        /// <inheritdoc />
        public override bool ResetUnderlyingDataset(IResultDataset rDataset)
        {
            // Non-vector datasets are rejected and the current dataset is kept.
            if (!(rDataset is IResultDatasetVector res))
            {
                return false;
            }
            ResultDataset = res;
            _res1DDataset = res;
            return true;
        }
        #endregion

        /// <summary>
        /// Create feature from map features. 
        /// Get coordinates and attribute values
        /// Geometry type given by dimension
        /// Id which linked to layer Id
        /// </summary>
        /// <param name="dFeature"></param>
        /// <param name="dimension"></param>
        /// <param name="gId"></param>
        /// <returns></returns>
        public static ThinkGeo.MapSuite.Core.Feature Create(LANNOLOR.Services.GIS.Feature dFeature, int dimension, string gId = null)
        {
            // An explicit id takes precedence; without one the "ID" attribute must be present.
            var id = gId ?? dFeature.AttributeValues["ID"].ToString();

            // Declared dynamic so each case can cast to its own coordinate type; a dimension that
            // doesn't match the geometry fails at that cast.
            dynamic coordinates = dFeature.Geometry.Coordinates;
            BaseShape bShape = null;
            switch (dimension)
            {
                case 0:
                    {
                        //point
                        var points = (Position) coordinates;
                        bShape = new PointShape(points.X, points.Y);
                        break;
                    }
                case 1:
                    {
                        //Line
                        var points = (IList<Position>) coordinates;
                        var vertexs = points.Select(coord => new Vertex(coord.X, coord.Y));
                        bShape = new LineShape(vertexs);
                        break;
                    }
                case 2:
                    //Polygon
                    {
                        var points = (IList<List<Position>>) coordinates;
                        // Only the first ring is used as the shell and any further rings are
                        // ignored; with no rings the feature gets a null shape.
                        if (points.Count > 0)
                        {
                            var vertexs = points[0].Select(coord => new Vertex(coord.X, coord.Y));
                            var shell = new RingShape(vertexs);
                            bShape = new PolygonShape(shell);
                        }

                        break;
                    }
            }

            return
                new ThinkGeo.MapSuite.Core.Feature(bShape)
                {
                    Id =id,
                    Tag = dFeature.AttributeValues
                };
        }

        /// <inheritdoc />
        public override void LoadBaseGis(System.Guid fileId, ResultFeatureClassBaseLayersList rFeatureBaseLayersList)
        {

            var dict = _res1DDataset.GetNetFeatures();
            foreach (var dictItem in dict)
            {
                var nType = dictItem.Key;//HD/ADDON
                // The first entry holds the network shapes and the second the grid points, so
                // every value needs at least two entries.
                var netshp = dictItem.Value[0];
                var grids = dictItem.Value[1];
                // Reaches become lines (1), catchments polygons (2) and every other element type
                // points (0); Create casts the coordinates according to this value.
                var dimension = nType.IsReach() ? 1 : nType==NetElementType.Catchment?2:0;
                var bLyr = rFeatureBaseLayersList.GetOrCreateBaseLayers(fileId, nType);
                foreach (var feature in netshp.Features)
                {
                    var id = feature.AttributeValues["ID"].ToString();
                    var quantities = feature.AttributeValues["Quantities"] as IList<IQuantity>;
                    //i)baseLayer and gridsMap
                    var f = Create(feature, dimension);
                    bLyr.BaseFeatureLayer.InternalFeatures.Add(f.Id, f);
                    var qMap = bLyr.QuantitiesMap;

                    if (quantities != null)
                    {
                        foreach (var quantity in quantities)
                        {
                            if (!qMap.ContainsKey(quantity))
                            {
                                qMap.Add(quantity, new List<string>());
                            }

                            // Each quantity maps to the ids of the features carrying it; a
                            // quantity listed twice adds the id twice.
                            qMap[quantity].Add(id);
                        }
                    }
                }

                //Addon
                foreach (var feature in grids.Features)
                {
                    var id = feature.AttributeValues["ID"].ToString();
                    var quantities = feature.AttributeValues["Quantities"] as IList<IQuantity>;
                    //ii)gridmap
                    var gMap = bLyr.GridsMap;
                    // This is an unboxing cast, so Chainage must be stored as a double.
                    var chainage = (double) feature.AttributeValues["Chainage"];
                    // The returned grid id is appended to the feature id below, so several grid
                    // points of one reach get distinct keys such as "R1;3".
                    var gId = gMap.AddChainageEums(id, chainage, quantities ?? new List<IQuantity>());
                    //iii)feature layer for add on
                    if (!(feature.Geometry.Coordinates is Position pos) ||
                        (!double.IsNaN(pos.X) && !double.IsNaN(pos.Y)))
                    {
                        // Points with a NaN coordinate are skipped, but their chainage entry stays
                        // in GridsMap, so such a grid point has data and no map feature.
                        var f = Create(feature, 0, $"{id};{gId}");
                        bLyr.AddonFeatureLayer.InternalFeatures.Add(f.Id, f);
                    }
                }
            }
        }

        /// <inheritdoc />
        public override double? GetStepData(IDictionary<System.DateTime, double> dTimes, NetElementType nType, IQuantity q, string fid,
            IList<double> chainages = null)
        {
            return _res1DDataset.GetStepData(dTimes, nType, q, fid, chainages);
        }

        /// <inheritdoc />
        public override StatisticData GetTimeSeriesStatistic(IList<string> fIds,
            ReachGridsMap chainagesMap, ResultLayer layer,
            StatisticType sType = StatisticType.Undefined,
            StatisticData.DataItem dItems = StatisticData.DataItem.Max)
        {
            if (sType == StatisticType.Undefined)
            {
                // Undefined means the statistic follows the layer's mode.
                sType = StatisticTypeEx.GetStatisticType(layer.Mode);
            }

            return _res1DDataset.GetTimeSeriesStatistic(fIds, chainagesMap, layer.LayerType, layer.QType,
                sType, dItems);
        }

    }
}
