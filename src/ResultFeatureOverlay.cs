/*
 * Draws a network result map as ThinkGeo layers: a base layer, an addon layer, an optional grid
 * segment layer and the numbered result layers "ResultDatalayer0".."ResultDatalayerN-1", one per
 * class break. StartResult stores the result layer, builds grid segments, creates and styles the
 * result layers and then shows either a static statistic or one animation step. For each shown
 * feature, a value is read from CurrentResultSource, turned into a class index by GetClassifiedNum
 * and used to put the feature into the matching result layer. While results are shown, the base
 * and addon layers are hidden. The derived animation class does not fill result layers; it hands
 * per-feature class indices to an asynchronous animation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo;
using LANNOLOR.MapSuite.DesktopEdition;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Tracing;

using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    /// <summary>
    /// 
    /// </summary>
    public class ResultFeatureOverlay : AsyncDrawingOverlay
    {
        private const string BaseLayerName = "BaseLayer";
        private const string AddonLayerName = "AddonLayer";
        protected const string SegmentLayerName = "SegmentLayer";
        /// <summary>
        /// Result layer keys and names are this prefix plus an invariant-culture index starting at
        /// 0; the indices must stay contiguous because ShowBaseLayer and CreateResultLayers stop at
        /// the first missing index.
        /// </summary>
        private const string ResultDataLayer = "ResultDatalayer";

        /// <summary>
        /// Compared with the base feature count times the visible area fraction from GetScale, both
        /// to hide the base layer and to decide whether grid segments are animated instead of whole
        /// base features.
        /// </summary>
        private const int LargeDataThreshold = 10000;

        /// <summary>
        /// When less than this fraction of the base extent is in view, GetTargetFeatures queries
        /// only the features inside the view box; at or above it, the whole source layer is used.
        /// </summary>
        private const double LargeDataUseFilterThreshold = 0.7;

        /// <summary>
        /// Cached result of the last bounding-box query; it is reused by later GetTargetFeatures
        /// calls until a new view extent arrives.
        /// </summary>
        private IList<Feature> _targetFeatures;

        /// <summary>
        /// Tells per-step drawing whether features are grid segments (id from the "ReachID" column,
        /// chainages from the feature Tag) or base features (id from Feature.Id).
        /// </summary>
        protected bool IsLinkSegmentAnimationUse;

        private bool _visible; //think geo has bug on set isvisible, so keep a local value

        /// <summary>
        /// 
        /// </summary>
        public ResultFeatureClassBaseLayers FeatureBaseLayers { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ResultLayer CurrentLayer { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ResultDataSource.BaseResultSource CurrentResultSource { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public IList<Guid> SharedFileSource { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public NetElementType ItemType { get; set; }

        /// <summary>
        /// Only a setter: the local copy is what UpdateBaseLayerVisibility reads.
        /// </summary>
        public new bool Visible
        {
            set
            {
                _visible = value;
                IsVisible = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int BaseFeatureCount
        {
            get { return Baselayer.InternalFeatures.Count; }
        }

        /// <summary>
        /// Returns null until CreateResultLayers or the derived SetClassifiedRender has added the
        /// segment layer, so callers check for null first.
        /// </summary>
        protected InMemoryFeatureLayer SegmentLayer
        {
            get
            {
                if (!Layers.Contains(SegmentLayerName))
                    return null;

                return Layers[SegmentLayerName] as InMemoryFeatureLayer;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public InMemoryFeatureLayer Baselayer
        {
            get { return Layers[BaseLayerName] as InMemoryFeatureLayer; }
        }

        /// <summary>
        /// used to show node catchment in
        /// </summary>
        public InMemoryFeatureLayer Addonlayer
        {
            get { return Layers[AddonLayerName] as InMemoryFeatureLayer; }
        }

        /// <summary>
        /// 
        /// </summary>
        public RectangleShape CurrentUpdatedMapExtent { get; set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="iType">the element type of this layer basing on </param>
        /// <param name="baseFeatureClass"></param>
        public ResultFeatureOverlay(NetElementType iType, ResultFeatureClassBaseLayers baseFeatureClass)
        {
            // Both layers must be added before the Addonlayer and Baselayer properties are read
            // below, because those properties look layers up by name.
            ItemType = iType;
            FeatureBaseLayers = baseFeatureClass;
            SharedFileSource = new List<Guid>();

            Layers.Add(BaseLayerName, baseFeatureClass.GetBaseFeatureLayer(!this.ItemType.IsReach()));

            Layers.Add(AddonLayerName, baseFeatureClass.GetAddonFeatureLayer(false));

            #region addon layer related

            // The addon and base layers get one style set that applies from zoom level 1 through
            // 20, so it holds at every zoom.
            Addonlayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(PointSymbolType.Diamond,
                                                                                   new GeoSolidBrush(GeoColor.StandardColors
                                                                                                             .Black),
                                                                                   2);
            Addonlayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            #endregion

            #region Main Base layer related

            Baselayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = PointStyles.City5;
            Baselayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.LocalRoad4;
            Baselayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.Country2;
            Baselayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            #endregion
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public RectangleShape GetBaseExtent()
        {
            return FeatureBaseLayers.GetGeometryExtent();
        }

        /// <summary>
        /// 
        /// </summary>
        public void UpdateBaseLayerVisibility()
        {
            if (IsBaseLayerHiding() || !_visible) return;
            var hiding = (Baselayer.InternalFeatures.Count*GetScale() > LargeDataThreshold);
            //watershed is treated as first class
            Addonlayer.IsVisible = !hiding;

            if (CurrentLayer == null)
            { IsVisible = !hiding; }//only for base class
        }

        /// <summary>
        /// Picks the features to classify for one animation step. Grid segments are used for reach
        /// layers when count times visible fraction is under 10000; for example, 20000 features at
        /// 0.3 gives 6000, so segments are used, and because 0.3 is under 0.7 only features inside
        /// the view box are queried. The view extent is cleared after use, so later calls reuse the
        /// cached query or, if it is null, the whole source layer.
        /// </summary>
        private IList<Feature> GetTargetFeatures()
        {
            var scalePerc = GetScale();
            //if almost whole network is available then not use filter
            var linkSegmentUse = CurrentLayer.LayerType.IsReach() && Baselayer.InternalFeatures.Count * scalePerc < LargeDataThreshold;

            var sourceLayer = linkSegmentUse ? SegmentLayer : Baselayer;

            if (CurrentUpdatedMapExtent != null)
            {
                if (scalePerc < LargeDataUseFilterThreshold)
                {
                    sourceLayer.Open();
                    _targetFeatures = sourceLayer.QueryTools.GetFeaturesInsideBoundingBox(CurrentUpdatedMapExtent,
                                                                                 ReturningColumnsType.AllColumns);
                    sourceLayer.Close();
                }
                else
                {
                    _targetFeatures = null;
                }
                CurrentUpdatedMapExtent = null;
                IsLinkSegmentAnimationUse = linkSegmentUse;
            }
            // Without a cached query, the segment choice is refreshed on every call, even when no
            // new extent arrived.
            if (_targetFeatures == null) IsLinkSegmentAnimationUse = linkSegmentUse; //the whole source layer is used

            return _targetFeatures ?? sourceLayer.InternalFeatures;
        }

        /// <summary>
        /// Fraction of the base geometry extent's area covered by the current view extent, from 0
        /// to 1. It is 1 when either extent is null, which includes every call after
        /// GetTargetFeatures has cleared the view extent.
        /// </summary>
        private double GetScale()
        {
            var baseExtent = FeatureBaseLayers.GetGeometryExtent();

            if (CurrentUpdatedMapExtent != null && baseExtent != null)
            {
                var actualExtentCoveredByLayer = CurrentUpdatedMapExtent.GetIntersection(baseExtent);

                return actualExtentCoveredByLayer.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters) /
                       baseExtent.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters);
            }
            return 1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ItemType + " " + BaseFeatureCount;
        }

        /// <summary>
        /// True only when both the base and the addon layer are hidden; the result code uses that
        /// state to mean that results are on screen.
        /// </summary>
        public bool IsBaseLayerHiding()
        {
            return !(Baselayer.IsVisible || this.Addonlayer.IsVisible);
        }

        /// <summary>
        /// Shows either the base network or the results, never both. The base and addon layers take
        /// the given flag, every numbered result layer takes its opposite, and the segment layer is
        /// always hidden here. The scan over result layers ends at the first missing index.
        /// </summary>
        public void ShowBaseLayer(bool isVisible)
        {
            Baselayer.IsVisible = isVisible;
            Addonlayer.IsVisible = isVisible;

            if (SegmentLayer != null)
            {
                this.SegmentLayer.IsVisible = false;
            }

            int i = 0;

            while (true)
            {
                var key = ResultDataLayer + i.ToString(CultureInfo.InvariantCulture);
                if (!Layers.Contains(key))
                    break;

                Layers[key].IsVisible = !isVisible;
                i++;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cStyle"></param>
        public virtual void SetClassifiedRender(ClassBreakStyle cStyle)
        {
            var nClass = cStyle.ClassBreaks.Count;

            CreateResultLayers(nClass);

            for (int i = 0; i < nClass; i++)
            {
                var resultLayer = this.ResultMapLayer(i);
                switch (this.ItemType)
                {
                    case NetElementType.Reach:
                    case NetElementType.Lateral:
                    case NetElementType.Link:
                    case NetElementType.Link2D:
                    case NetElementType.CrossSection:
                        resultLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle =
                            cStyle.ClassBreaks[i].DefaultLineStyle;
                        break;

                    case NetElementType.Node:
                        resultLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle =
                            cStyle.ClassBreaks[i].DefaultPointStyle;
                        break;

                    case NetElementType.CatchPoly:
                        resultLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle =
                            cStyle.ClassBreaks[i].DefaultAreaStyle;
                        break;
                }
                resultLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="aInfo"></param>
        public void StartResult(ResultLayer layer, AnimateInfo aInfo)
        {
            var cStyle = layer.ClassifiedStyle;
            if (cStyle == null)
            {
                return;
            }

            CurrentLayer = layer;

            FeatureBaseLayers.CreateGridSegments();

            SetClassifiedRender(cStyle);

            ShowResultMap(aInfo);
        }

        /// <summary>
        /// Keeps only the chainages whose quantity set includes the requested quantity, in their
        /// original order.
        /// </summary>
        protected IList<double> GetChainages(IList<ChainageEumsPair> gridIds, IQuantity eum)
        {
            return gridIds.Where(cep => cep.Qs.Contains(eum)).Select(cep => cep.Chainage).ToList();
        }

        private void ShowResultMap(AnimateInfo aInfo)
        {
            if (CurrentLayer.Mode == LayerDataMode.Dynamic)
            {
                UpdateDynamicResult(aInfo);
                return;
            }

            if (CurrentLayer.Mode != LayerDataMode.Dynamic)
            {
                ShowStaticResult();
            }
        }

        /// <summary>
        /// Classifies each feature by one statistic over the whole time series. Reach layers use
        /// grid segments, with the id taken from the "ReachID" column and all chainages taken from
        /// the Tag. Other layers use base features by Id with a single NaN chainage. Features with
        /// no value stay undrawn. If the quantity is not mapped, the method returns after the base
        /// layer is hidden and the result layers are cleared, so the map is left empty.
        /// </summary>
        public void ShowStaticResult()
        {
            ShowBaseLayer(false);

            var cStyle = CurrentLayer.ClassifiedStyle;
            ResetResultLayer();

            var itemType = CurrentLayer.LayerType;
            var isReach = itemType.IsReach();

            var baseLayer = isReach ? FeatureBaseLayers.GridSegments : Baselayer.InternalFeatures;
            var quantity = CurrentLayer.QType;

            if(!FeatureBaseLayers.QuantitiesMap.ContainsKey(quantity))
                return;

            var wholeStat = CurrentResultSource.GetTimeSeriesStatistic(null, null, CurrentLayer,
                                                                       StatisticType.Undefined,
                                                                       StatisticData.DataItem.ValueAndTime);

            foreach (Feature feature in baseLayer)
            {
                var chainages = isReach
                                    ? ((IList<ChainageEumsPair>)feature.Tag).
                                            Select(cq => cq.Chainage).ToList()
                                    : new List<double> { Double.NaN };

                var gridId = isReach ? feature.ColumnValues["ReachID"] : feature.Id;

                var resultValue = wholeStat.GetStatisticValueWithT(gridId, chainages);
                if (resultValue.HasValue)
                {
                    var classifiedIndex = GetClassifiedNum(resultValue.Value, cStyle);
                    ResultMapLayer(classifiedIndex).InternalFeatures.Add(feature);
                }
            }
        }

        /// <summary>
        /// update addonlayer and result layers at the same time
        /// </summary>
        /// <param name="aInfo"></param>
        /// <returns></returns>
        public bool UpdateDynamicResult(AnimateInfo aInfo)
        {
            if (aInfo != null && aInfo.StepNo1 > 0)
            {
                var resultFilePath = this.CurrentResultSource.ResultDataset.DataSource;
                var timeStepNums = aInfo.Axes.GetStepNums(resultFilePath, aInfo.StepNo1);
                if (timeStepNums != null && timeStepNums.Count > 0)
                {
                    if (!IsBaseLayerHiding())
                        ShowBaseLayer(false);

                    if (ShowResultPerStepQuantity(timeStepNums))
                        return true;
                }
            }

            if (IsBaseLayerHiding())
                ShowBaseLayer(true);
            return false;
        }

        /// <summary>
        /// Needs an active dynamic layer, a hidden base layer and at least one step entry. It
        /// clears the result layers, then places each target feature with a value into the result
        /// layer of its class. It returns true even when no feature got a value.
        /// </summary>
        protected virtual bool ShowResultPerStepQuantity(IDictionary<DateTime, double> timeStepNums)
        {
            if (CurrentLayer == null || Baselayer.IsVisible || CurrentLayer.Mode != LayerDataMode.Dynamic ||
                timeStepNums.Count < 1)
            {
                return false;
            }

            var cStyle = CurrentLayer.ClassifiedStyle;
            ResetResultLayer();

            var quantity = CurrentLayer.QType;
            var itemType = CurrentLayer.LayerType;
            var isReach = itemType.IsReach();

            var targetFeatures = GetTargetFeatures();
            var gridsMap = FeatureBaseLayers.GridsMap;
            foreach (Feature feature in targetFeatures)
            {
                var gridId = IsLinkSegmentAnimationUse ? feature.ColumnValues["ReachID"] : feature.Id;
                var chainages = IsLinkSegmentAnimationUse
                                    ? GetChainages((IList<ChainageEumsPair>) feature.Tag, quantity)
                                    : (isReach ? gridsMap.GetChainages(gridId, quantity) : null);

                var resultValue = CurrentResultSource.GetStepData(timeStepNums, itemType, quantity, gridId, chainages);

                if (resultValue.HasValue)
                {
                    var classifiedIndex = GetClassifiedNum(resultValue.Value, cStyle);
                    ResultMapLayer(classifiedIndex).InternalFeatures.Add(feature);
                }
            }

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="resultLayer"></param>
        public void SetLayerBreaks(ResultLayer resultLayer)
        {
            if (resultLayer.Mode == LayerDataMode.Dynamic)
            {
                var min = CurrentResultSource.GetTimeSeriesStatistic(null, null, resultLayer,
                                                                     StatisticType.MIN_Value,
                                                                     StatisticData.DataItem.Value).GlobalValue;

                var max = CurrentResultSource.GetTimeSeriesStatistic(null, null, resultLayer,
                                                                     StatisticType.MAX_Value,
                                                                     StatisticData.DataItem.Value).GlobalValue;
                resultLayer.SetupBreaksValue(min, max);
                return;
            }

            var dStatistic = CurrentResultSource.GetTimeSeriesStatistic(null, null, resultLayer,
                                                                        StatisticType.MIN_MAX_Value,
                                                                        StatisticData.DataItem.ValueAndTime);

            resultLayer.SetupBreaksValue(dStatistic.GetIndividualStat(StatisticType.MIN_Value),
                                         dStatistic.GetIndividualStat(StatisticType.MAX_Value));
        }

        /// <summary>
        /// Returns the index of the last break whose value is at or below v, comparing from the
        /// second break onward. With break values 0, 10 and 20: v=5 gives 0, v=15 gives 1, v=25
        /// gives 2, and v=-3 gives 0, because the first break's value is never compared. With one
        /// break, the result is always 0.
        /// </summary>
        protected int GetClassifiedNum(double v, ClassBreakStyle cStyle)
        {
            var breakCollection = cStyle.ClassBreaks;
            int res = 1;

            for (; res < breakCollection.Count; res++)
            {
                if (v < breakCollection[res].Value)
                    break;
            }
            return res - 1;
        }

        /// <summary>
        /// Returns null if the key holds a layer that is not an InMemoryFeatureLayer.
        /// </summary>
        protected InMemoryFeatureLayer ResultMapLayer(int index)
        {
            var key = ResultDataLayer + index.ToString(CultureInfo.InvariantCulture);
            return Layers[key] as InMemoryFeatureLayer;
        }

        protected void ResetResultLayer()
        {
            // Matches by the Name that CreateResultLayers set on each result layer; the layers are
            // kept and only their features are removed.
            foreach (InMemoryFeatureLayer layer in Layers.OfType<InMemoryFeatureLayer>().Where(layer => layer.Name.Contains(ResultDataLayer)))
                layer.InternalFeatures.Clear();
        }

        /// <summary>
        /// Keeps exactly indices 0..nClass-1. Layers at or above nClass are removed, missing ones
        /// below nClass are added, and the loop stops at the first missing index at or above
        /// nClass. For example, with layers 0 through 4 and nClass 3, layers 3 and 4 are removed
        /// and the loop stops at 5; with layers 0 and 1 and nClass 3, layer 2 is added and the loop
        /// stops at 3.
        /// </summary>
        protected void CreateResultLayers(int nClass)
        {
            for (int i = 0;; i++)
            {
                var key = ResultDataLayer + i.ToString(CultureInfo.InvariantCulture);
                if (Layers.Contains(key))
                {
                    if (i >= nClass)
                        Layers.Remove(key);
                }
                else
                {
                    if (i >= nClass)
                        break;

                    Layers.Add(key, new InMemoryFeatureLayer { Name = key });
                }
            }

            if (!Layers.Contains(SegmentLayerName))
            {
                Layers.Add(SegmentLayerName, FeatureBaseLayers.GetGridSegmentsLayer(true));
            }
        }
    }

    /// <summary>
    /// cited from single 1d result, different behavior in asynchronised drawing 
    /// </summary>
    internal class ResultFeatureOverlayAnimationSpecial : ResultFeatureOverlay
    {
        /// <summary>
        /// 
        /// </summary>
        protected InMemoryFeatureLayer AsyncTargetLayer
        {
            // Reach overlays animate grid segments; all other types animate base features.
            get
            {
                return !ItemType.IsReach() ? Baselayer : SegmentLayer;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="iType"></param>
        /// <param name="baseFeatureClass"></param>
        public ResultFeatureOverlayAnimationSpecial(NetElementType iType, ResultFeatureClassBaseLayers baseFeatureClass)
            : base(iType, baseFeatureClass)
        {
            // Segment mode is fixed here by element type, because the overridden
            // ShowResultPerStepQuantity never calls GetTargetFeatures, which is the only place
            // that changes it.
            AsyncDrawing = true;
            IsLinkSegmentAnimationUse = iType.IsReach();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool StartAsynAnimation()
        {
            // Animation runs only for a visible overlay with an active dynamic layer.
            // AnimationLayer is assigned even when animation is disabled. When enabled, reach
            // overlays show the segment layer and hide the base and addon layers, and other types
            // do the reverse.
            var enable = IsVisible && CurrentLayer != null && CurrentLayer.Mode == LayerDataMode.Dynamic;

            EnableAnimation = enable;
            AnimationLayer = AsyncTargetLayer;

            var isReach = ItemType.IsReach();
            if (enable)
            {
                if (SegmentLayer != null)
                {
                    SegmentLayer.IsVisible = isReach;
                }

                Baselayer.IsVisible = !isReach;
                Addonlayer.IsVisible = !isReach;
            }

            return enable;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cStyle"></param>
        public override void SetClassifiedRender(ClassBreakStyle cStyle)
        {
            // Static layers fall back to the base class, which fills result layers, and switch
            // animation off.
            if (CurrentLayer.Mode != LayerDataMode.Dynamic)
            {
                base.SetClassifiedRender(cStyle);
                EnableAnimation = false;
                return;
            }

            // Removes every numbered result layer, because dynamic drawing is done by the
            // animation legend style instead.
            CreateResultLayers(0);

            //regenerate ClassBreakStyle
            var valueItems = new Collection<ValueItem> { new ValueItem() { Value = "0", 
                        DefaultPointStyle = PointStyles.City5, DefaultLineStyle = LineStyles.LocalRoad4, DefaultAreaStyle = AreaStyles.Country2 } };
            // Legend item i+1 carries class break i's styles, matching the index plus one that
            // GetDynamicResult returns; for example, class 1 becomes item "2".
            for (int i = 0; i < cStyle.ClassBreaks.Count; i++)
            {
                var classBreak = cStyle.ClassBreaks[i];
                valueItems.Add(new ValueItem { Value = (i + 1).ToString(), 
                        DefaultPointStyle = classBreak.DefaultPointStyle, DefaultLineStyle = classBreak.DefaultLineStyle, DefaultAreaStyle = classBreak.DefaultAreaStyle });
            }
            AnimLengendStyle = new ValueStyle("Legend", valueItems);

            //0 for not included, 1..n for [min,v1),[v1,v2),...[v_{n-1},max) 

            if (!Layers.Contains(SegmentLayerName))
            {
                Layers.Add(SegmentLayerName, FeatureBaseLayers.GetGridSegmentsLayer(true));
            }

            // The segment layer's default line style matches legend item "0".
            SegmentLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.LocalRoad4;
            SegmentLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
        }

        /// <summary>
        /// Runs the same guard as the base class but draws nothing, and returns true so that
        /// UpdateDynamicResult leaves the base layer hidden while the asynchronous animation
        /// colours the features.
        /// </summary>
        protected override bool ShowResultPerStepQuantity(IDictionary<DateTime, double> timeStepNums)
        {
            //check
            if (CurrentLayer == null || Baselayer.IsVisible || CurrentLayer.Mode != LayerDataMode.Dynamic ||
                timeStepNums.Count < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get a list of string types, in the format of classId|value, used for external repartners to update features by themselves
        /// </summary>
        /// <param name="stepNo1"></param>
        public Dictionary<string, string> GetDynamicResult(int stepNo1)
        {
            var dynamicResults = new Dictionary<string, string>();
            var timeAxes = AnimateService.Instance.CurrentAnimateInfo.Axes;
            var aInfo = new AnimateInfo(stepNo1, timeAxes, false);
            if (aInfo.StepNo1 > 0)
            {
                //show dynamic values
                var resultFilePath = CurrentResultSource.ResultDataset.DataSource;
                var timeStepNums = aInfo.Axes.GetStepNums(resultFilePath, aInfo.StepNo1);
                if (timeStepNums != null && timeStepNums.Count > 0)
                {
                    var quantity = this.CurrentLayer.QType;
                    var itemType = CurrentLayer.LayerType;
                    var isReach = itemType.IsReach();

                    var cStyle = this.CurrentLayer.ClassifiedStyle;

                    var targetFeatures = AsyncTargetLayer.InternalFeatures;
                    var gridsMap = FeatureBaseLayers.GridsMap;
                    foreach (Feature feature in targetFeatures)
                    {
                        var gridId = IsLinkSegmentAnimationUse ? feature.ColumnValues["ReachID"] : feature.Id;
                        var chainages = IsLinkSegmentAnimationUse
                                            ? GetChainages((IList<ChainageEumsPair>)feature.Tag, quantity)
                                            : (isReach ? gridsMap.GetChainages(gridId, quantity) : null);

                        var resultValue = CurrentResultSource.GetStepData(timeStepNums, itemType, quantity, gridId, chainages);

                        if (resultValue.HasValue)
                        {
                            var classifiedIndex = this.GetClassifiedNum(resultValue.Value, cStyle) + 1;
                            dynamicResults.Add(feature.Id, classifiedIndex.ToString());
                        }
                    }
                }
            }
            return dynamicResults;
        }
    }
}
