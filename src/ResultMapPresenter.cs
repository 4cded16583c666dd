/*
 * Links a result map view to the shared result container and the animation service. AddToMap and
 * LoadGisAll create one feature overlay per feature class of a source, or reuse a matching overlay
 * that other sources share. RearrangeOverlays then orders these overlays and binds result layers
 * to them from a layer list. The class also keeps one time axis per animated file in AniTimeAxes,
 * answers nearest-element queries around a shape, and pushes animation steps to overlays.
 * StartAsynAnimation must run before GetStepData, because it fills the overlay list that
 * GetStepData reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools;
using LANNOLOR.Generic.MikeZero.EUM;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    internal class ResultMapPresenter
    {
        /// <summary>
        /// Keyed by result file path. It holds one time axis for each file that has an
        /// ElementValueWithPath layer, and UpdateTimeAxes hands the dictionary to AnimateService.
        /// </summary>
        private IDictionary<string, TsTimeAxis> AniTimeAxes { get; set; }

        private readonly IResultMap _mapview;
        private readonly ResultContainer _results = ResultContainer.Instance;
        /// <summary>
        /// The extent at which base-layer visibility was last recomputed. It stays null until the
        /// first extent change that is not ignored.
        /// </summary>
        private RectangleShape _formerExtent;

        /// <summary>
        /// Set when an animated (ElementValueWithPath) layer is added, removed or restyled. Callers
        /// read it to decide whether animation needs a refresh.
        /// </summary>
        public bool AnimateLayerChanged;
        /// <summary>
        /// True after RearrangeOverlays when at least one overlay placed on the map carries an
        /// animated layer.
        /// </summary>
        public bool AnimateLayerContained;

        /// <summary>
        /// Filled by StartAsynAnimation and read by GetStepData, so StartAsynAnimation must be
        /// called first.
        /// </summary>
        private IList<ResultFeatureOverlayAnimationSpecial> _currentAniOverlays;

        /// <summary>
        /// Constructor
        /// </summary>
        public ResultMapPresenter(IResultMap map)
        {
            _mapview = map;
            AniTimeAxes = new Dictionary<string, TsTimeAxis>();
        }

        /// <summary>
        /// Every result overlay gets the new extent first, so it is never stale. Visibility and
        /// animation updates that follow are skipped when the change is too small to matter.
        /// </summary>
        public void resultMapControl_CurrentExtentChanged(object sender, CurrentExtentChangedWinformsMapEventArgs e)
        {
            RectangleShape currentExtent = e.CurrentExtent;
            foreach (ResultFeatureOverlay over in _mapview.GetOverlays().GetResultOverlays())
            {
                over.CurrentUpdatedMapExtent = currentExtent;
            }
            {
                #region ExtentChange Detection

                // Two extents whose areas differ by less than 0.1% count as the same size.
                const double ratio = 1.001;
                // Same-size extents that overlap by more than 90% of the former area count as an
                // unchanged view.
                const double ratioArea = 0.9;
                bool futileUpdate = false;
                if (_formerExtent != null && currentExtent != null)
                {
                    double areaOriginal = _formerExtent.GetArea(GeographyUnit.Meter, AreaUnit.Hectares);
                    double areaComparing = currentExtent.GetArea(GeographyUnit.Meter, AreaUnit.Hectares);
                    // The ratio is at least 1 whichever extent is larger. Example: former 100 ha,
                    // current 100.05 ha gives 1.0005, below 1.001. An intersection of 95 ha gives
                    // 0.95 > 0.9, so the update is ignored. A pan leaving only 80 ha in common
                    // gives 0.8, so it is processed. Any real zoom changes the area enough to be
                    // processed.
                    double areaRatio = areaOriginal > areaComparing ? areaOriginal/areaComparing : areaComparing/areaOriginal;
                    if (areaRatio < ratio)
                    {
                        RectangleShape intersect = _formerExtent.GetIntersection(currentExtent);
                        double areaIntersect = intersect.GetArea(GeographyUnit.Meter, AreaUnit.Hectares);
                        futileUpdate = areaIntersect/areaOriginal > ratioArea;
                    }

                }
                // An ignored change leaves _formerExtent untouched. Small drifts therefore add up
                // against the last accepted extent until one exceeds the thresholds.
                if (futileUpdate)
                {
                    return;
                }

                foreach (ResultFeatureOverlay over in _mapview.GetOverlays().GetResultOverlays())
                {
                    over.UpdateBaseLayerVisibility();

                }

                _formerExtent = currentExtent;
                #endregion

                {
                    // While animation plays, the animation loop redraws steps itself, so only the
                    // visibility update above runs.
                    if (AnimateService.Instance.AnimationState == AnimateState.Played)
                    {
                        return;
                    }
                    AnimateInfo aInfo = AnimateService.Instance.CurrentAnimateInfo;
                    // Steps are 1-based (see GetAnimationMapStepTitle), so a step below 1 means no
                    // animation result is showing to redraw.
                    if (aInfo != null && aInfo.StepNo1 > 0)
                        UpdateAnimationResult(aInfo, false);
                }
                
            }
        }

        /// <summary>
        /// Rebuilds the result-overlay part of the map from layerList. It returns an empty list for
        /// null input. It returns the overlays the caller must refresh when an animated layer
        /// changed. Otherwise it refreshes the map itself and returns null.
        /// </summary>
        public IList<LayerOverlay> RearrangeOverlays(ResultLayerList layerList)
        {
            List<LayerOverlay> overlaysToRefresh = new List<LayerOverlay>();
            AnimateLayerChanged = false;
            AnimateLayerContained = false;

            // With null input both flags are false and the map is not touched.
            if (layerList == null) return overlaysToRefresh;

            // Snapshot compared at the end to choose between a partial and a full refresh.
            string organization = _mapview.GetOverlays().GetOrganization();

            // Takes the result overlays matching the list before clearing them from the map. They
            // are reinserted below in the new order.
            IList<ResultFeatureOverlay> removedResultOverlays = _mapview.GetOverlays().GetResultOverlays(layerList);
            _mapview.GetOverlays().ClearResultOverlays();

            // After clearing, this is the index at which all reinserted overlays go. Repeated
            // Insert at the same index places each new overlay below those inserted before it.
            int insertHook = _mapview.GetOverlays().Count;
            List<Overlay> toUpdateOverlays = new List<Overlay>();
            // i takes the values 16, 32 and 64, so three NetElementType values are processed, one
            // group per loop pass.
            for (int i = 16; i < 80; i *= 2)
            {
                NetElementType fLayerDims = (NetElementType)i; // capture variable for Linq
                List<ResultFeatureOverlay> oList = removedResultOverlays.Where(overlay =>(overlay.ItemType.HasSameDimension(fLayerDims))).ToList();
                if (oList.Count < 1) continue;

                foreach (ResultFeatureOverlay overlay in oList)
                {
                    // Every overlay in the group shows its base layer first. Only overlays that
                    // receive a layer below may hide it again.
                    overlay.ShowBaseLayer(true);
                }
                List<ResultFeatureOverlay> orderedOvers = new List<ResultFeatureOverlay>();
                foreach (ResultLayer layer in layerList.Where(l => l.Visible))
                {

                    if (layer.LayerType.HasSameDimension(fLayerDims))
                    {
                        ResultFeatureOverlay resultOverlay = removedResultOverlays.GetResultOverlay(layer);

                        // Several visible layers can map to the same overlay. Only the first in
                        // list order is applied, and later ones are ignored.
                        if (!orderedOvers.Contains(resultOverlay))
                        {
                            // Both leaving and entering animated mode count as an animation
                            // change.
                            if ((resultOverlay.CurrentLayer != null && resultOverlay.CurrentLayer.Mode == LayerDataMode.ElementValueWithPath) || layer.Mode == LayerDataMode.ElementValueWithPath)
                            {
                                AnimateLayerChanged = true;
                            }

                            // Reference comparison: an overlay already bound to this exact layer
                            // object keeps its current rendering. Only a switch to another layer
                            // restarts the result and marks the overlay for refresh.
                            if (!ReferenceEquals(resultOverlay.CurrentLayer, layer))
                            {
                                resultOverlay.StartResult(layer, AnimateService.Instance.CurrentAnimateInfo);
                                toUpdateOverlays.Add(resultOverlay);

                                // Animated layers are not queued for refresh here, because the
                                // animation path redraws them.
                                if (layer.Mode != LayerDataMode.ElementValueWithPath)
                                {
                                    overlaysToRefresh.Add(resultOverlay);
                                }
                            }
                            // A static layer always hides the base layer. An animated layer hides
                            // it only while animation is active.
                            if (layer.Mode != LayerDataMode.ElementValueWithPath || AnimateService.Instance.IsAnimated)
                            {
                                resultOverlay.ShowBaseLayer(false);
                            }

                            // The 1-based position in the full list, hidden layers included.
                            // GetNearestResultTsIDs sorts overlays by this value.
                            resultOverlay.Order = layerList.IndexOf(layer) + 1;
                            orderedOvers.Add(resultOverlay);
                        }
                    }
                }

                // Overlays of this group that got no visible layer are unbound. Those that had a
                // layer are queued for refresh, and they keep a place after the bound ones.
                foreach (ResultFeatureOverlay overlay in oList.Where(ov =>(!orderedOvers.Contains(ov))))
                {
                    if (overlay.CurrentLayer != null)
                    {
                        if (overlay.CurrentLayer.Mode == LayerDataMode.ElementValueWithPath)
                        {
                            AnimateLayerChanged = true;
                        }

                        overlaysToRefresh.Add(overlay);
                    }
                    
                    overlay.CurrentLayer = null;
                    orderedOvers.Add(overlay);
                }

                //Ordered!
                foreach (ResultFeatureOverlay overlay in orderedOvers)
                {
                    overlay.Visible = true;
                    overlay.UpdateBaseLayerVisibility();
                    // Because of the fixed insertHook, the first overlay in orderedOvers ends at
                    // the highest index of its group. Each later group is placed below the earlier
                    // groups.
                    _mapview.GetOverlays().Insert(insertHook, overlay);
                    if (overlay.CurrentLayer != null && overlay.CurrentLayer.Mode == LayerDataMode.ElementValueWithPath)
                    {
                        AnimateLayerContained = true;
                    }
                }
            }

            // Overlays from groups that had no matching layer are appended hidden, so they stay in
            // the collection.
            foreach (ResultFeatureOverlay removedOverlay in removedResultOverlays.Where(over => !_mapview.GetOverlays().Contains(over)))
            {
                removedOverlay.Visible = false;
                _mapview.GetOverlays().Add(removedOverlay);
            }
            _mapview.UpdateLegend();

            // The caller owns the refresh in this case, using the returned list.
            if (AnimateLayerChanged)
            {
                return overlaysToRefresh;
            }

            //else refresh
            if (organization.Equals(_mapview.GetOverlays().GetOrganization()))
            {
                _mapview.Refresh(toUpdateOverlays, true);
            }
            else
            {
                _mapview.Refresh(null,false);
            }
            return null;
        }

        /// <summary>
        /// First syncs the axes with the animated layers in layerList and passes them to
        /// AnimateService, identified by this presenter's hash code. Only after that does it
        /// rebuild the axes of files whose time steps changed.
        /// </summary>
        public void UpdateTimeAxes(ResultLayerList layerList, IList<string> axesChangedFiles = null)
        {
            UpdateCurrentExistingTimeAxes(layerList);
            AnimateService.Instance.OnUpdateAxes(AniTimeAxes, GetHashCode());
            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (axesChangedFiles != null && axesChangedFiles.Count > 0)
            {
                UpdateInsideAxes(axesChangedFiles);
            }
        }

        /// <summary>
        /// File paths are compared case-insensitively. An axis is dropped when its file no longer
        /// has an animated layer and added for each newly animated file. Files are deduplicated by
        /// Distinct before this.
        /// </summary>
        private void UpdateCurrentExistingTimeAxes(ResultLayerList layerList)
        {
            // Works on a copy of the keys, so entries can be removed inside the loop.
            List<string> axFiles = AniTimeAxes.Keys.ToList();
            List<ResultFile> existedFiles = layerList.Where(l => l.Mode == LayerDataMode.ElementValueWithPath).Select(layer => ResultContainer.Instance.ResultFiles.GetResultFile(layer.SourceFileId)).Where(rf => rf != null).Distinct().ToList();

            foreach (var file in axFiles)
            {
                if (!existedFiles.Any(rf => rf.ResultFilePath.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
                {
                    AniTimeAxes.Remove(file);
                }
            }

            foreach (ResultFile rf in existedFiles.Where(rf => !axFiles.Any(af => rf.ResultFilePath.Equals(af, StringComparison.InvariantCultureIgnoreCase))))
            {
                // The collection initializer adds the file's full list of date times as the new
                // axis.
                AniTimeAxes.Add(rf.ResultFilePath, new TsTimeAxis { new List<DateTime>(rf.Datasource.GetDateTimes()) });
            }
        }

        /// <summary>
        /// Only files that already have an axis and appear in fileChangedList are rebuilt. The
        /// match uses the list's default, case-sensitive equality.
        /// </summary>
        private void UpdateInsideAxes(IList<string> fileChangedList)
        {
            var containing = AniTimeAxes.Keys.ToList();
            foreach (var file in containing.Where(fileChangedList.Contains))
            {
                // The file is looked up by path. A file with an axis is expected to still be in
                // the container.
                ResultFile rf = ResultContainer.Instance.ResultFiles.FirstOrDefault(file);
                AniTimeAxes.Remove(file);
                AniTimeAxes.Add(file, new TsTimeAxis { new List<DateTime>(rf.Datasource.GetDateTimes()) });
            }
        }

        /// <summary>
        /// The style is applied only when the overlay currently shows the layer with this id, but
        /// the legend is updated in every case where the overlay has a layer. An animated layer
        /// just raises AnimateLayerChanged and leaves the redraw to animation. A static layer is
        /// re-rendered and its overlay refreshed.
        /// </summary>
        public void UpdateLayerStyle(ResultLayer layer)
        {
            ResultFeatureOverlay resultOverlay = _mapview.GetOverlays().GetResultOverlay(layer.SourceFileId, layer.LayerType);
            if (resultOverlay.CurrentLayer == null)
            {
                return;
            }
            if (resultOverlay.CurrentLayer.LayerId == layer.LayerId)
            {
                resultOverlay.SetClassifiedRender(layer.ClassifiedStyle);
            }
            _mapview.UpdateLegend();

            if (layer.Mode == LayerDataMode.ElementValueWithPath)
            {
                AnimateLayerChanged = true;
                return;
            }
            resultOverlay.ShowStaticResult();
            AnimateLayerChanged = false;
            _mapview.Refresh(new[] { resultOverlay }, true);
        }

        /// <summary>
        /// Returns an empty string when the step is outside 1..StepsCount. Otherwise it returns the
        /// step's base date time followed by the position, e.g. step 3 of 10 gives
        /// "&lt;datetime&gt;(3/10)".
        /// </summary>
        public string GetAnimationMapStepTitle(AnimateInfo aInfo)
        {
            string aniTimeStr = aInfo.StepNo1 < 1 || aInfo.StepNo1 > aInfo.Axes.StepsCount
                              ? string.Empty
                              : (aInfo.Axes.GetBaseStepDatetime(aInfo.StepNo1) + "(" + aInfo.StepNo1 + "/" +
                                 aInfo.Axes.StepsCount + ")");
            return aniTimeStr;
        }

        /// <summary>
        /// Maps a step of the base file to weighted steps of the target file, as percentages. An
        /// exact time match gets 100. A time between two target steps is split linearly. Null is
        /// returned for an out-of-range baseNum, and an empty dictionary when the time lies outside
        /// the target's range.
        /// </summary>
        [Obsolete]
        public IDictionary<int, double> GetCurrentTimeNums(string targetFilePath, string baseFilePath, int baseNum)
        {
            IList<DateTime> baseTs = _results.ResultFiles.FirstOrDefault(baseFilePath).Datasource.ResultDataset.GetDateTimes(false);
            string baseFile = _results.ResultFiles.FirstOrDefault(baseFilePath).ResultFilePath;

            if (baseNum < 0 || baseTs.Count <= baseNum)
            {
                return null;
            }
            var ret = new Dictionary<int, double>();
            // Ordinal, case-sensitive comparison. A matching path means the base step itself is
            // used at full weight.
            if (targetFilePath.Equals(baseFile))
            {
                ret.Add(baseNum, 100);
            }
            else
            {
                IList<DateTime> tfDates = _results.ResultFiles.FirstOrDefault(targetFilePath).Datasource.ResultDataset.GetDateTimes(false);

                DateTime dt = baseTs[baseNum];
                int idx = tfDates.IndexOf(dt);
                if (idx < 0)
                {
                    for (int i = 0; i < tfDates.Count - 1; i++)
                    {
                        if (tfDates[i] < dt && tfDates[i + 1] > dt)
                        {
                            // Example: target times 10:00 and 11:00 with base time 10:15. Step i
                            // gets (45 min / 60 min) × 100 = 75, and step i+1 gets 25, so the
                            // closer step weighs more.
                            ret.Add(i, (tfDates[i + 1].ToOADate() - dt.ToOADate()) / (tfDates[i + 1].ToOADate() - tfDates[i].ToOADate()) * 100);
                            ret.Add(i + 1, (dt.ToOADate() - tfDates[i].ToOADate()) / (tfDates[i + 1].ToOADate() - tfDates[i].ToOADate()) * 100);
                            break;
                        }
                    }
                }
                else
                {
                    ret.Add(idx, 100);
                }

            }

            return ret;
        }

        #region Methods

        /// <summary>
        /// The union of the base extents of all result overlays, or null when there are none.
        /// </summary>
        public RectangleShape FullExtent
        {
            get
            {
                RectangleShape theExtent = null;
                GeoCollection<ResultFeatureOverlay> resultFeatures = _mapview.GetOverlays().GetResultOverlays();

                foreach (ResultFeatureOverlay layer in resultFeatures)
                {
                    if (theExtent == null)
                    {
                        theExtent = layer.GetBaseExtent();
                    }
                    else
                    {
                        theExtent.ExpandToInclude(layer.GetBaseExtent());
                    }
                }
                return theExtent;
            }
        }

        /// <summary>
        /// Removes all result overlays and animation axes and blanks the map title. Other overlays
        /// stay.
        /// </summary>
        public void ClearAll()
        {
            _mapview.GetOverlays().ClearResultOverlays();
            AniTimeAxes.Clear();
            _mapview.UpdateMapTitle(string.Empty);
            _mapview.UpdateLegend();
        }

        /// <summary>
        /// The source is detached from the overlays before the container drops the file. The full
        /// refresh comes last, after the legend reflects the removal.
        /// </summary>
        public void FileRemove(TsFileProperties fProperties, Guid sourceId)
        {
            //clean oNodes on map
            RemoveFromMap(_mapview.GetOverlays(), sourceId);
            AniTimeAxes.Remove(fProperties.FilePath);
            _results.RemoveResultFile(sourceId);
            _mapview.UpdateLegend();
            _mapview.Refresh(null, false);
        }
        /// <summary>
        /// An overlay can be shared by several sources, tracked in SharedFileSource. It leaves the
        /// map only when its last source is removed. Otherwise its base layer is shown again in
        /// case the removed source's result had hidden it.
        /// </summary>
        public void RemoveFromMap(GeoCollection<Overlay> mapOverlays, Guid sourceNodeID)
        {
            foreach (ResultFeatureOverlay overlay in mapOverlays.GetResultOverlays(sourceNodeID))
            {
                overlay.SharedFileSource.Remove(sourceNodeID);
                if (overlay.SharedFileSource.Count < 1)
                {
                    mapOverlays.Remove(overlay);
                    continue;
                }
                if (overlay.IsBaseLayerHiding())
                {
                    overlay.ShowBaseLayer(true);
                }
            }
        }
        /// <summary>
        /// Adds an overlay for each non-empty feature class of the source. It fits the map to the
        /// union of those features and returns how many new overlays were added. Reused overlays
        /// are not counted.
        /// </summary>
        public int AddToMap(Guid sourceNodeID)
        {
            RectangleShape theExtent = null;
            GeoCollection<Overlay> mapOverlays = _mapview.GetOverlays();
            int cnt = 0;

            IList<ResultFeatureClassBaseLayers> featureLayers = ResultContainer.Instance.ResultFeatureLayers.GetResultFeatureClassBaseLayersList(sourceNodeID);
            // Sorted with ComparerLayerByNetType. Reverse() then enumerates that order backwards
            // without changing the list.
            featureLayers.Sort(new ComparerLayerByNetType());
            foreach (var feature in featureLayers.Reverse())
            {
                var overlay = new ResultFeatureOverlayAnimationSpecial(feature.NetType, feature);
                if (overlay.BaseFeatureCount > 0)
                {
                    if (theExtent == null)
                    {
                        theExtent = overlay.GetBaseExtent();
                    }
                    else
                    {
                        theExtent.ExpandToInclude(overlay.GetBaseExtent());
                    }
                    //基于MIKE+的ReachLayer，顺序是反向的
                    overlay.Name = _results.ResultFiles.GetResultFile(sourceNodeID).ResultFilePath + ";" +
                        // ReSharper disable once ImplicitlyCapturedClosure
                              overlay.BaseFeatureCount + ";" + overlay.ItemType;
                    // An existing overlay with the same item type, feature count and extent is
                    // reused, so files on the same network share one overlay. A match of another
                    // overlay type casts to null and a new overlay is added.
                    var suspected = mapOverlays.FindSuspected(overlay.ItemType, overlay.BaseFeatureCount, overlay.GetBaseExtent()) as ResultFeatureOverlayAnimationSpecial;
                    if (suspected != null)
                    {
                        overlay = suspected;
                    }
                    else
                    {
                        mapOverlays.Add(overlay);
                        cnt++;
                    }
                    // Registers this source on the overlay, without duplicates; RemoveFromMap
                    // relies on this.
                    if (!overlay.SharedFileSource.Contains(sourceNodeID)) overlay.SharedFileSource.Add(sourceNodeID);
                }
            }

            // The extent covers this source's features, including those on reused overlays.
            _mapview.SetUnitExtent(GeographyUnit.Meter, theExtent);
            return cnt;
        }

        /// <summary>
        /// Data is reloaded before the overlays restart, so StartResult reads the new values.
        /// Animated layers also get new class breaks first.
        /// </summary>
        public void ReloadTsFileData(IList<TsFileProperties> tsFileList)
        {
            _results.ReloadData(tsFileList);
            var filePathList = tsFileList.Select(ts => ts.FilePath).ToList();
            IList<ResultFeatureOverlay> renderOverlays = _mapview.GetOverlays().GetFileRelated(filePathList);
            foreach (ResultFeatureOverlay ov in renderOverlays.Where(ov => ov.CurrentLayer != null))
            {
                if (ov.CurrentLayer.Mode == LayerDataMode.ElementValueWithPath)
                {
                    ov.SetLayerBreaks(ov.CurrentLayer);
                }
                ov.StartResult(ov.CurrentLayer, AnimateService.Instance.CurrentAnimateInfo);
            }

            _mapview.Refresh(renderOverlays, false);
        }


        /// <summary>
        /// The number of added overlays from AddToMap is discarded.
        /// </summary>
        public void LoadGisAll(TsFileProperties fProperties, Guid sourceId)
        {
            _results.LoadResultData(fProperties, sourceId);
            AddToMap(sourceId);
        }

        #endregion Methods


        /// <summary>
        /// Splits each element into one pair per quantity. A pair is kept only when its type and
        /// quantity are enabled in the file's properties; VirtualLink is always kept. Example:
        /// element E with [Q1, Q2] and only Q1 enabled gives one pair {E, [Q1]}.
        /// </summary>
        private static IDictionary<NetElementType, IList<ElementEumsPair>> FilterValidTs(
            IEnumerable<KeyValuePair<NetElementType, IList<ElementEumsPair>>> tsDataDic, TsFileProperties filter)
        {
            Dictionary<NetElementType, IList<ElementEumsPair>> ret = new Dictionary<NetElementType, IList<ElementEumsPair>>();

            var existed = filter.DataTypesContained.Where(t => t.Value).Select(t => t.Key).ToList();
            foreach (KeyValuePair<NetElementType, IList<ElementEumsPair>> eumPairs in tsDataDic)
            {
                foreach (ElementEumsPair elementEumsPair in eumPairs.Value)
                {
                    foreach (IQuantity eum in elementEumsPair.Eums)
                    {
                        if (eumPairs.Key == NetElementType.VirtualLink || existed.Contains(eumPairs.Key, eum))
                        {
                            if (!ret.ContainsKey(eumPairs.Key))
                            {
                                ret.Add(eumPairs.Key,
                                    new List<ElementEumsPair>());
                            }

                            ret[eumPairs.Key].Add(new ElementEumsPair
                            {
                                EId = elementEumsPair.EId,
                                Eums = new[] { eum }
                            });
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Searches only visible overlays of the file that show a layer, in Order sequence. It
        /// returns each overlay's candidate elements with those holding the layer's own quantity
        /// first.
        /// </summary>
        private IEnumerable<KeyValuePair<NetElementType, IList<ElementEumsPair>>> GetNearestResultTsIDs(ResultFile file, BaseShape bShape, double distance, bool tsPropertiesFiltered = false, bool matchLayerType = false)
        {
            IOrderedEnumerable<ResultFeatureOverlay> layersWithResult = _mapview.GetOverlays().GetResultOverlays(file.SourceNodeID).Where(
                r =>
                {
                    return r.IsVisible && r.CurrentLayer != null;
                }).OrderBy(o => (o.Order));

            var tsDataDic = new Dictionary<NetElementType, IList<ElementEumsPair>>();

            foreach (ResultFeatureOverlay layer in layersWithResult)
            {
                bool isReach = layer.ItemType.IsReach();
                IQuantity cEum = layer.CurrentLayer.ItemSet.Q;

                // Reach overlays are searched on the add-on layer, whose feature ids have the form
                // "branch;gridIndex". Other overlays are searched on the base layer.
                InMemoryFeatureLayer featureLayer = isReach ? layer.Addonlayer : layer.Baselayer;
                // The layer is opened only if needed. It is closed after the query whatever state
                // it was in before.
                if (!featureLayer.IsOpen)
                {
                    featureLayer.Open();
                }

                Collection<Feature> sLinks = featureLayer.QueryTools.GetFeaturesWithinDistanceOf(bShape, GeographyUnit.Meter, DistanceUnit.Meter, distance,
                    ReturningColumnsType.NoColumns);

                if (featureLayer.IsOpen)
                {
                    featureLayer.Close();
                }

                var validBranchTss = new SortedDictionary<double, ElementEumsPair>();
                var validTsList = new List<ElementEumsPair>();

                foreach (Feature nearestLink in sLinks)
                {
                    if (isReach)
                    {
                        string[] gridsIds = nearestLink.Id.Split(';');
                        // An id without ';' stops the whole search with ArgumentException.
                        if (gridsIds.Length < 2) throw new ArgumentException("Invalid ID found!");

                        // The grid index in the id is 1-based and becomes 0-based here.
                        int idx = int.Parse(gridsIds[1]) - 1;
                        if (layer.FeatureBaseLayers.GridsMap.ContainsKey(gridsIds[0]))
                        {
                            IList<ChainageEumsPair> gridTss = layer.FeatureBaseLayers.GridsMap[gridsIds[0]];

                            if (gridTss != null && gridTss.Count > idx)
                            {
                                var candidate = new ElementEumsPair
                                {
                                    EId = new ElementId(gridsIds[0], gridTss[idx].Chainage),
                                    Eums = gridTss[idx].Qs.ToList()
                                };

                                if (matchLayerType && !candidate.Eums.Contains(cEum)) continue;
                                // The first grid point looks for a feature "branch;Count" and the
                                // last for "branch;1", each at the other end of the branch. Middle
                                // points get -1 and skip the lookup. Example: 5 grid points gives
                                // "B;1"→"B;5", "B;5"→"B;1", and "B;3" goes straight to the
                                // unsorted list.
                                int connectedFlag = idx == 0 ? gridTss.Count : (idx == gridTss.Count - 1 ? 1 : -1);
                                string proid = string.Format("{0};{1}", gridsIds[0], connectedFlag);
                                if (connectedFlag > 0 && featureLayer.InternalFeatures.Contains(proid))
                                {
                                    Feature proNode = featureLayer.InternalFeatures[proid];
                                    PointShape pProjection = nearestLink.GetNormalPoint(proNode);
                                    // Branch-end candidates are ranked by the distance from the
                                    // shape to the projected point. A candidate whose distance
                                    // equals an earlier one is dropped.
                                    double dis = pProjection.GetDistanceTo(bShape, GeographyUnit.Meter, DistanceUnit.Meter);
                                    if (!validBranchTss.ContainsKey(dis))
                                    {
                                        validBranchTss.Add(dis, candidate);
                                    }
                                }
                                else
                                {
                                    validTsList.Add(candidate);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-reach features carry their quantities in a Tag dictionary. Features
                        // without a Tag dictionary or without any quantities are skipped.
                        var attributes = nearestLink.Tag as IDictionary<string, object>;
                        if (attributes == null)
                            continue;
                        if (!(attributes["Quantities"] is IList<IQuantity> quantities) || quantities.Count <= 0)
                            continue;
                        var candidate = new ElementEumsPair
                        {
                            EId = new ElementId(nearestLink.Id, double.NaN),
                            Eums = quantities.ToList()
                        };


                        if (matchLayerType && !candidate.Eums.Contains(cEum))
                            continue;
                        validTsList.Add(candidate);
                    }
                }
                // Distance-sorted branch candidates come after the unsorted ones, nearest first.
                foreach (KeyValuePair<double, ElementEumsPair> branchTs in validBranchTss)
                {
                    validTsList.Add(branchTs.Value);
                }

                if (validTsList.Count > 0)
                {
                    // Example: [A, B, C] where B and C contain the current quantity becomes [B, C,
                    // A]. Each moved pair also gets that quantity first in its Eums.
                    List<ElementEumsPair> curVTs = validTsList.Where(g => (g.Eums.Contains(cEum))).ToList();
                    int idx1 = 0;
                    foreach (ElementEumsPair elementEumsPair in curVTs)
                    {
                        elementEumsPair.Eums.Remove(cEum);
                        elementEumsPair.Eums.Insert(0, cEum);
                        validTsList.Remove(elementEumsPair);
                        validTsList.Insert(idx1++, elementEumsPair);
                    }
                    tsDataDic.Add(layer.ItemType, validTsList);
                }
            }
            // Filtering by file properties also splits each pair into one pair per quantity.
            return tsPropertiesFiltered ? FilterValidTs(tsDataDic, file.FileProperties) : tsDataDic;
        }

        /// <summary>
        /// Retrieve the timeseries data whose coordinates are nearest to the given BaseShape. 
        /// The extreme thigns happened if use buffer, so a searching distance need to be passed
        /// </summary>
        /// <param name="bShape"></param>
        /// <param name="tsPropertiesFiltered">Meaning the gotten data will be filtered by its properties</param>
        /// <param name="dist"></param>
        /// <returns></returns>
        public IList<TsDataId> GetNearestResultTsIDs(BaseShape bShape, bool tsPropertiesFiltered = false, double? dist = null)
        {
            // The default radius is 0.002 × map scale, e.g. scale 5000 gives 10 m. Each element
            // with k quantities yields k ids.
            double distance = dist ?? 0.002 * _mapview.GetScale();

            return
                (from fv in _results.ResultFiles
                 from tsData in GetNearestResultTsIDs(fv, bShape, distance, tsPropertiesFiltered)
                 from eleEum in tsData.Value
                 from eum in eleEum.Eums
                 select new TsDataId(fv.ResultFilePath, eleEum.EId, TsItemSet.GetItemSet(tsData.Key, eum, fv.FileProperties.DataTypesContained.Keys.ToList()))).ToList();
        }


        /// <summary>
        /// Start a result layer by choosing a subject item in a data file
        /// </summary>
        /// <param name="tsFile"></param>
        /// <param name="sourceId"></param>
        /// <param name="itemType">Quantity needed to plot</param>
        /// <param name="plotType">How to plot</param>
        public ResultLayer StartResultLayer(string tsFile, Guid sourceId, TsItemSet itemType, LayerDataMode plotType)
        {
            // Returns null when itemType is null, the file is not loaded, or no overlay exists for
            // this source and type. The layer is not bound to the overlay here; RearrangeOverlays
            // does that through StartResult.
            ResultFile fileInfo = _results.ResultFiles.GetResultFile(sourceId);
            if (itemType == null || fileInfo == null) return null;
            string tsFilePath = tsFile;
            ResultFeatureOverlay resultOverlay = _mapview.GetOverlays().GetResultOverlay(sourceId, itemType.NetType);
            if (resultOverlay == null)
            {
                return null;
            }
            
            resultOverlay.CurrentResultSource = fileInfo.Datasource;
            var resultLayer = ResultLayer.Create(sourceId, itemType);
            
            resultLayer.Mode = plotType;
            resultOverlay.SetLayerBreaks(resultLayer);
            // The axis key is the given tsFile path, and an existing axis for that key is kept.
            if (plotType == LayerDataMode.ElementValueWithPath && !AniTimeAxes.ContainsKey(tsFilePath))
            {
                AniTimeAxes.Add(tsFilePath,
                        new TsTimeAxis { fileInfo.Datasource.GetDateTimes().ToList() });
            }
            return resultLayer;
        }
        /// <summary>
        /// stepNo is 0-based and overlays take 1-based steps, so stepNo 0 asks for step 1. Only
        /// visible animated overlays from the last StartAsynAnimation are included.
        /// </summary>
        public Dictionary<LayerOverlay, Dictionary<string, string>> GetStepData(int stepNo)
        {
            var ret = new Dictionary<LayerOverlay, Dictionary<string, string>>();

            IEnumerable<ResultFeatureOverlayAnimationSpecial> animationOvers = _currentAniOverlays.Where(ro => ro.IsVisible && ro.CurrentLayer != null
                                                                     &&
                                                                     ro.CurrentLayer.Mode ==
                                                                     LayerDataMode.ElementValueWithPath);
            foreach (ResultFeatureOverlayAnimationSpecial animationOver in animationOvers)
            {
                ret.Add(animationOver, animationOver.GetDynamicResult(stepNo + 1));
            }
            return ret;
        }

        /// <summary>
        /// Replaces the list on every call. It returns true when at least one overlay started.
        /// </summary>
        public bool StartAsynAnimation()
        {
            _currentAniOverlays = new List<ResultFeatureOverlayAnimationSpecial>();
            IEnumerable<ResultFeatureOverlayAnimationSpecial> animationOvers = _mapview.GetOverlays().OfType<ResultFeatureOverlayAnimationSpecial>();
            foreach (var overlay in animationOvers)
            {
                if (overlay.StartAsynAnimation())
                {
                    _currentAniOverlays.Add(overlay);
                }
            }

            return _currentAniOverlays.Count > 0;
        }


        /// <summary>
        /// Only a change to Played acts on the overlays; other states do nothing here.
        /// </summary>
        public void UpdateAnimationState(AnimateState newState)
        {

            GeoCollection<Overlay> overlays = _mapview.GetOverlays();
            if (newState == AnimateState.Played)
            {
                overlays.AnimationStart();
            }
        }

        /// <summary>
        /// With surroundingOnly true, animationOvers stays null. Then only the title is updated and
        /// Refresh gets null.
        /// </summary>
        public void UpdateAnimationResult(AnimateInfo aInfo, bool surroundingOnly = false)
        {

            bool changed = false;
            IList<ResultFeatureOverlay> animationOvers = null;
            
            if (!surroundingOnly)
            {
                animationOvers = _mapview.GetOverlays().GetDynamicResultShowing();
                if (animationOvers != null)
                {
                    foreach (ResultFeatureOverlay over in animationOvers)
                    {
                        if (over.UpdateDynamicResult(aInfo))
                        {
                            changed = true;
                        }
                    }
                }
            }
            _mapview.UpdateMapTitle(GetAnimationMapStepTitle(aInfo));
            
            _mapview.Refresh(animationOvers, true);
            // OR-ed, so a success reported earlier for this step is kept even if nothing changed
            // here.
            aInfo.Succeeded |= changed;

        }

    }
}
