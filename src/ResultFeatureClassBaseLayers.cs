using System;
using System.Collections.Generic;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    /// <summary>
    /// This count creates base feature layers used for building the rendering/geometry layers
    /// for the reach grids of a Mike1d quantity result.
    /// </summary>
    public class ResultFeatureClassBaseLayers
    {
        public const string ColumnReachID = @"ReachID";

        /// <summary>
        /// Gets the features of the grid segments layer.
        /// </summary>
        public GeoCollection<Feature> GridSegments
        {
            get { return GridSegmentsLayer.InternalFeatures; }
        }

        /// <summary>
        /// Gets the grid segments layer.
        /// </summary>
        public InMemoryFeatureLayer GridSegmentsLayer { get; private set; }

        /// <summary>
        /// Gets the result's network element type.
        /// </summary>
        public NetElementType NetType { get; private set; }

        /// <summary>
        /// Gets the layer that holds the base geometry/features of the reaches.
        /// </summary>
        public InMemoryFeatureLayer BaseFeatureLayer { get; private set; }

        /// <summary>
        /// Gets the layer that holds the points of the reach grids.
        /// </summary>
        public InMemoryFeatureLayer AddonFeatureLayer { get; private set; }

        /// <summary>
        /// Gets the reach grids mapping (i.e the grids and quantities per reach).
        /// </summary>
        public ReachGridsMap GridsMap { get; private set; }

        /// <summary>
        /// Gets a list of all quantity descriptions mapped to the actual quantities (e.g. water level, discharge, etc.)
        /// </summary>
        public IDictionary<IQuantity, IList<string>> QuantitiesMap { get; private set; }

        /// <summary>
        /// Gets the original extent.
        /// </summary>
        /// <returns>Returns the original extent.</returns>
        public RectangleShape GetGeometryExtent()
        {
            // calculate the Drawingextent
            if (_baseExtent == null)
            {
                // The layer is opened only for the bounding box query. The result is cached, so
                // features added later do not change the returned extent.
                BaseFeatureLayer.Open();
                _baseExtent = BaseFeatureLayer.GetBoundingBox();
                BaseFeatureLayer.Close();
            }

            return _baseExtent;
        }

        /// <summary>
        /// Gets a clone of the grid segments layer.
        /// </summary>
        /// <param name="cloneFeature">A value indicating whether to clone the feature.</param>
        /// <returns>A new instance of the grid segments layer.</returns>
        public InMemoryFeatureLayer GetGridSegmentsLayer(bool cloneFeature = false)
        {
            GridSegmentsLayer.Open();
            var features = GridSegmentsLayer.InternalFeatures;
            if (cloneFeature)
            {
                features = GetClone(features);
            }

            InMemoryFeatureLayer layer;
            // The returned segments layer starts hidden, and callers must turn it visible
            // themselves.
            layer = new InMemoryFeatureLayer(GridSegmentsLayer.Columns, features)
                        {
                            IsVisible = false,
                        };
            // Closed only after the copy is built, because InternalFeatures was read while the
            // layer was open.
            GridSegmentsLayer.Close();
            return layer;
        }

        /// <summary>
        /// Gets a base feature layer containing the base geometry/features of the reaches.
        /// </summary>
        /// <param name="cloneFeature">A value indicating whether to clone the feature.</param>
        /// <returns>Returns an instance of <see cref="InMemoryFeatureLayer"/> representing the base geometry/features of the reaches.</returns>
        public InMemoryFeatureLayer GetBaseFeatureLayer(bool cloneFeature = false)
        {
            BaseFeatureLayer.Open();
            var features = BaseFeatureLayer.InternalFeatures;
            if (cloneFeature)
            {
                features = GetClone(features);
            }

            // Unless cloneFeature is true, the returned layer is built from the same Feature
            // instances as BaseFeatureLayer.
            var layer = new InMemoryFeatureLayer(BaseFeatureLayer.Columns, features);
            BaseFeatureLayer.Close();
            return layer;
        }

        /// <summary>
        /// Gets a new instance of the addon feature layer.
        /// </summary>
        /// <param name="cloneFeature">A value indicating whether to clone the feature.</param>
        /// <returns>A new instance of the addon feature layer.</returns>
        public InMemoryFeatureLayer GetAddonFeatureLayer(bool cloneFeature = false)
        {
            AddonFeatureLayer.Open();
            var features = AddonFeatureLayer.InternalFeatures;
            if (cloneFeature)
            {
                features = GetClone(features);
            }

            var layer = new InMemoryFeatureLayer(AddonFeatureLayer.Columns, features);
            AddonFeatureLayer.Close();
            return layer;
        }

        /// <summary>
        /// Gets the clone of the <paramref name="original"/> features.
        /// </summary>
        private GeoCollection<Feature> GetClone(GeoCollection<Feature> original)
        {
            var clone = new GeoCollection<Feature>();
            foreach (Feature feature in original)
            {
                // A deep copy means edits to a feature in the returned layer do not change this
                // object's features.
                var cloneFeature = feature.CloneDeep();
                // Every clone gets Legend "-1". The original features are not given this value.
                cloneFeature.ColumnValues.Add(@"Legend", @"-1");
                clone.Add(cloneFeature);
            }

            return clone;
        }

        public IList<Guid> SharedResultFiles;
        private RectangleShape _baseExtent;

        public ResultFeatureClassBaseLayers(Guid fileId, NetElementType nType)
        {
            NetType = nType;
            GridsMap = new ReachGridsMap();
            QuantitiesMap = new Dictionary<IQuantity, IList<string>>();
            // The file that creates the layers is always the first entry in SharedResultFiles.
            SharedResultFiles = new List<Guid>{fileId};
            // Every layer has a Legend column, because GetClone writes a Legend value on every
            // cloned feature.
            BaseFeatureLayer = new InMemoryFeatureLayer(new[]
                                                            {
                                                                new FeatureSourceColumn(@"Legend")
                                                            }, new List<Feature>());

            GridSegmentsLayer = new InMemoryFeatureLayer(new[]
                                                             {
                                                                 new FeatureSourceColumn(ColumnReachID),
                                                                 new FeatureSourceColumn(@"Legend")
                                                             },
                                                         new List<Feature>());

            AddonFeatureLayer = new InMemoryFeatureLayer(new[]
                                                             {
                                                                 new FeatureSourceColumn(Resource.ColumnChainageName, @"Double", 12),
                                                                 new FeatureSourceColumn(@"Legend"),
                                                             }, new List<Feature>());
        }

        /// <summary>
        /// Creates the segments between neighbouring grid points of each reach, unless they were created before.
        /// </summary>
        public void CreateGridSegments()
        {
            // Any existing segment stops the whole build, so reaches added to GridsMap after the
            // first call never get segments here.
            if (GridSegments.Count > 0)
            {
                // already created before, skip
                return;
            }

            var points = AddonFeatureLayer.InternalFeatures;
            foreach (var kvp in GridsMap)
            {
                var reachId = kvp.Key;
                var ceps = kvp.Value;

                // create segments for this reach
                for (var i = 1; i < ceps.Count; i++)
                {
                    // Grid points are keyed "reachId;n" with n counted from 1, so segment i joins
                    // points i and i+1. For a reach with 3 grid points this gives two segments:
                    // 1–2 tagged with ceps[0], ceps[1], and 2–3 tagged with ceps[1], ceps[2]. A
                    // reach with 0 or 1 points gives no segments.
                    var shape1 = (PointShape)points[reachId + @";" + i].GetShape();
                    var shape2 = (PointShape)points[reachId + @";" + (i + 1)].GetShape();
                    var line = new LineShape(new[] { new Vertex(shape1), new Vertex(shape2) });
                    // The column value uses the "name:value" form, and the name must match
                    // ColumnReachID.
                    Feature seg = new Feature(line, new[] { @"ReachID:" + reachId })
                    {
                        Tag = new[] { ceps[i - 1], ceps[i] }
                    };
                    GridSegments.Add(seg);
                }
            }
        }
    }

    public class ComparerLayerByNetType : IComparer<ResultFeatureClassBaseLayers>
    {
        public int Compare(ResultFeatureClassBaseLayers x, ResultFeatureClassBaseLayers y)
        {

            // Orders layers by the numeric value of NetType, ascending. Either argument being null
            // throws a NullReferenceException.
            return x.NetType - y.NetType;

        }
    }
}
