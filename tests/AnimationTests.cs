/*
 * Exercises the map view's animation: a dynamic node layer's value range and class breaks, merging
 * a second file's times into the shared time axis, stepping through every step while checking the
 * title, the label and each feature's "Legend" class, and a pan re-running the result for the
 * current step. A second test checks that a dynamic reach layer is cut into grid segments, each
 * classed by the mean of its two end values. Expected values come straight from the JSON, through
 * ValueAt and ClassOf, not from the view. AnimateService.Instance is one shared object, so its
 * state is reset in finally.
 */
using System;
using System.IO;
using System.Linq;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using Newtonsoft.Json.Linq;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Xunit;

namespace ResultMapViewThinkgeo.Tests
{
    public class AnimationTests
    {
        // A second file whose times fall between the sample's: the global axis gets its half hours.
        private const string HalfHours = @"{ ""times"": [""2024-01-01T00:30:00"", ""2024-01-01T02:30:00""],
  ""quantities"": { ""WaterLevel"": { ""description"": ""Water level"", ""item"": ""eumIWaterLevel"", ""unit"": ""m"" } },
  ""nodes"": [ { ""id"": ""M1"", ""x"": -150, ""y"": 350, ""values"": { ""WaterLevel"": [10.0, 12.2] } },
             { ""id"": ""M2"", ""x"": 950, ""y"": -650, ""values"": { ""WaterLevel"": [11.1, 9.0] } } ] }";

        /// <summary>A series' value at time t, linear between the file's times; null outside them.</summary>
        private static double? ValueAt(JToken file, JToken series, DateTime t)
        {
            // Times and values are parsed from the JSON tokens and stay index-aligned, so v[i] is
            // the value at times[i].
            var times = file["times"].Select(x => (DateTime)x).ToList();
            var v = series.Select(x => (double)x).ToList();
            // A time equal to a file time returns that value; a time strictly between two
            // neighbours is interpolated. For example, values 10.0 and 12.2 two hours apart, at
            // one hour past the first, give 10.0 + 2.2 * 3600 / 7200 = 11.1.
            for (int i = 0; i < times.Count; i++)
            {
                if (times[i] == t) return v[i];
                if (i > 0 && times[i - 1] < t && t < times[i])
                    return v[i - 1] + (v[i] - v[i - 1]) * (t - times[i - 1]).TotalSeconds / (times[i] - times[i - 1]).TotalSeconds;
            }
            // A time before the first or after the last file time is null, which ClassOf turns
            // into "0".
            return null;
        }

        /// <summary>"Legend" class of a value: 1..n by the layer's breaks, "0" for none.</summary>
        private static string ClassOf(ResultLayer layer, double? v)
        {
            // The class is the count of breaks at or below the value, so a value equal to the
            // lowest break is class 1. With breaks 1, 2, 3 and value 2.5 the result is "2".
            return v.HasValue ? layer.ClassifiedStyle.ClassBreaks.Count(b => b.Value <= v.Value).ToString() : "0";
        }

        [Fact]
        public void DynamicLayers_PlayStepByStep_ClassesOfInterpolatedValues_TitlesPanAndExtentChange()
        {
            // The second file goes to a unique temp path, so runs cannot collide; it is deleted in
            // finally.
            var path2 = Path.Combine(Path.GetTempPath(), "rmv-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path2, HalfHours);
            var file2 = new TsFileProperties(path2, Guid.NewGuid());
            var ani = AnimateService.Instance;
            using (var host = new MapHost())
            {
                try
                {
                    int targetChanged = 0;
                    // Counts AnimationTargetChanged: showing the first dynamic layer raises it
                    // once, and the later combined change raises it once more.
                    host.View.AnimationTargetChanged += (s, e) => targetChanged++;
                    var layer = host.Show(NetElementType.Node, "WaterLevel", LayerDataMode.Dynamic);
                    var sample = JObject.Parse(File.ReadAllText(MapHost.SamplePath));
                    var levels = sample["nodes"].SelectMany(n => n["values"]["WaterLevel"]).Select(x => (double)x).ToList();
                    // The layer's range is the min and max over every node's WaterLevel series in
                    // the sample.
                    Assert.Equal(new[] { levels.Min(), levels.Max() }, new[] { layer.ValueMin, layer.ValueMax });
                    var breaks = layer.ClassifiedStyle.ClassBreaks.Select(c => c.Value).ToList();
                    // Breaks start at the minimum, rise strictly and end below the maximum, so the
                    // maximum falls in the top class.
                    Assert.True(breaks[0] == levels.Min() && breaks.Zip(breaks.Skip(1), (a, b) => a < b).All(t => t) && breaks.Last() < levels.Max());
                    Assert.Equal(1, targetChanged);

                    // a static reach layer and the second file's dynamic node layer, applied in one change
                    var reach = host.View.InitializeResult(new ResultMapLayer { File = host.File, SourceId = host.File.SourceId, Type = host.ItemSet(NetElementType.Reach, "WaterLevel") });
                    // Single requires the half-hour file to hold exactly one item set.
                    var layer2 = host.View.InitializeResult(new ResultMapLayer { File = file2, SourceId = file2.SourceId, Type = file2.DataTypesContained.Keys.Single(), Mode = LayerDataMode.Dynamic });
                    host.Layers.AddLayer(reach);
                    host.Layers.AddLayer(layer2);
                    // Both layers are applied in one change: the target changes once more, and
                    // only the static reach overlay is listed for redraw when animation activates.
                    host.View.ApplyLayersChange(host.Layers);
                    Assert.Equal(2, targetChanged);
                    Assert.Equal(new LayerOverlay[] { host.Overlay(NetElementType.Reach) }, host.Map.RefreshWhenAnimationActivate);

                    var second = JObject.Parse(HalfHours);
                    // The expected axis is the union of both files' times, deduplicated and
                    // sorted; steps are 1-based, hence Range(1, StepsCount).
                    var axis = sample["times"].Concat(second["times"]).Select(x => (DateTime)x).Distinct().OrderBy(t => t).ToList();
                    Assert.Equal(axis, Enumerable.Range(1, ani.Axes.StepsCount).Select(ani.Axes.GetBaseStepDatetime));

                    ani.AnimationState = AnimateState.ReplayPlay;
                    ani.SetCurrentStep(1);
                    // Identify is made the active tool first, so the switch to pan on ReplayPlay
                    // can be seen.
                    host.Button("toolStripButtonIdentify").PerformClick();
                    Assert.True(host.Button("toolStripButtonIdentify").Checked);
                    Assert.True(host.View.StartAsynAnimation() && host.View.HasDynamic);
                    host.View.UpdateAnimationState(AnimateState.ReplayPlay);
                    Assert.True(host.Button("toolStripButtonPan").Checked && !host.Button("toolStripButtonIdentify").Checked);

                    var label = host.View.Controls.Find("labelAnimationTitle", false).Single();
                    var header = ((LegendAdornmentLayer)host.Map.AdornmentOverlay.Layers[AdornmentsManager.AnimateTitleLayerName]).Title.TextStyle;
                    // Step k shows its time, then "(k/count)"; step 2 of n ends in "(2/n)".
                    Func<int, string> title = k => axis[k - 1] + "(" + k + "/" + axis.Count + ")";
                    // The second file's layer is drawn by the special animation overlay whose
                    // shared source holds file2's id.
                    var overlay2 = host.Map.Overlays.OfType<ResultFeatureOverlayAnimationSpecial>().Single(o => o.SharedFileSource.Contains(file2.SourceId));
                    // Each tuple pairs a file's JSON with the overlay showing it and the layer
                    // whose breaks classify it.
                    var shown = new[] { Tuple.Create(sample, host.Overlay(NetElementType.Node), layer), Tuple.Create(second, (ResultFeatureOverlay)overlay2, layer2) };
                    for (int k = 1; k <= axis.Count; k++)
                    {
                        // At a step outside a file's own times ValueAt is null, so that file's
                        // features must read "0".
                        var info = ani.SetCurrentStep(k);
                        host.View.UpdateAnimationResult(info);
                        Assert.True(info.Succeeded);
                        Assert.Equal(title(k), header.TextColumnName);
                        Assert.Equal(title(k), label.Text);
                        foreach (var s in shown)
                            foreach (var f in s.Item2.AnimationLayer.InternalFeatures)
                            {
                                // A feature's Id is the node id in its file's JSON.
                                var series = s.Item1["nodes"].Single(n => (string)n["id"] == f.Id)["values"]["WaterLevel"];
                                Assert.Equal(ClassOf(s.Item3, ValueAt(s.Item1, series, axis[k - 1])), f.ColumnValues["Legend"]);
                            }
                    }

                    // A step-3 info built here is passed with true; it reports no success, yet the
                    // title still moves to step 3.
                    var surrounding = new AnimateInfo(3, ani.Axes, false);
                    host.View.UpdateAnimationResult(surrounding, true);
                    Assert.False(surrounding.Succeeded);
                    Assert.Equal(title(3), header.TextColumnName);

                    // the host moves on to step 2; a pan (the active tool now) updates the result for it
                    ani.SetCurrentStep(2);
                    // The extent before the drag is kept for comparison.
                    var before = host.Map.CurrentExtent;
                    // Dragging 300 px to the left with the pan tool moves the view east, so the
                    // lower-left X grows.
                    host.Drag(new System.Drawing.Point(400, 300), new System.Drawing.Point(100, 300));
                    Assert.True(host.Map.CurrentExtent.LowerLeftPoint.X > before.LowerLeftPoint.X);
                    // The pan re-runs the result for the service's current step 2, not for step 3
                    // shown before.
                    Assert.Equal(title(2), header.TextColumnName);
                    // The node overlay records the extent it last updated for, which must equal
                    // the map's new extent.
                    Assert.Equal(host.Map.CurrentExtent.LowerLeftPoint.X, host.Overlay(NetElementType.Node).CurrentUpdatedMapExtent.LowerLeftPoint.X);
                }
                finally
                {
                    // Runs even when an assertion fails: stops the animation, removes file2 from
                    // the view and deletes its copy.
                    ani.AnimationState = AnimateState.Stopped;
                    host.View.UpdateFileRemoving(file2);
                    File.Delete(path2);
                }
            }
        }

        [Fact]
        public void DynamicReachLayer_EachGridSegmentTakesTheClassOfTheMeanOfItsEnds_AtEveryStep()
        {
            using (var host = new MapHost())
            {
                // beside a static layer and a dynamic node layer of the same file; both dynamic layers taken off
                // the list (the file leaves the time axes), then put back in one change
                var runoff = host.Show(NetElementType.Catchment, "Runoff");
                // This dynamic node layer is only added to the list; Show applies it together with
                // the reach layer.
                host.Layers.AddLayer(host.View.InitializeResult(new ResultMapLayer { File = host.File, SourceId = host.File.SourceId, Type = host.ItemSet(NetElementType.Node, "WaterLevel"), Mode = LayerDataMode.Dynamic }));
                var layer = host.Show(NetElementType.Reach, "WaterLevel", LayerDataMode.Dynamic);
                // A list holding only the runoff layer drops both dynamic layers; applying the
                // full list restores them in one change.
                host.View.ApplyLayersChange(new ResultLayerList { runoff });
                host.View.ApplyLayersChange(host.Layers);
                // StartAsynAnimation returns true here because dynamic layers are shown.
                Assert.True(host.View.StartAsynAnimation());
                // a plain overlay over the same network, stepped before any extent update, classes the segments alike
                var plain = new ResultFeatureOverlay(NetElementType.Reach, host.Overlay(NetElementType.Reach).FeatureBaseLayers) { CurrentResultSource = host.Overlay(NetElementType.Reach).CurrentResultSource };
                var sample = JObject.Parse(File.ReadAllText(MapHost.SamplePath));
                var segments = host.Overlay(NetElementType.Reach).AnimationLayer.InternalFeatures;
                // A reach with g grid points gives g - 1 segments.
                Assert.Equal(sample["reaches"].Sum(r => r["grid"].Count() - 1), segments.Count);
                for (int k = 1; k <= sample["times"].Count(); k++)
                {
                    // The plain overlay is stepped directly; Map.Refresh updates the host's
                    // overlays for the same step.
                    plain.StartResult(layer, AnimateService.Instance.SetCurrentStep(k));
                    host.Map.Refresh();
                    foreach (var f in segments)
                    {
                        // A segment's ends are the grid points of its reach that lie inside its
                        // bounding box; exactly two must match.
                        var box = f.GetShape().GetBoundingBox();
                        var ends = sample["reaches"].Single(r => (string)r["id"] == f.ColumnValues["ReachID"])["grid"]
                            .Where(g => (double)g["x"] >= box.LowerLeftPoint.X && (double)g["x"] <= box.LowerLeftPoint.X + box.Width
                                     && (double)g["y"] >= box.LowerLeftPoint.Y && (double)g["y"] <= box.LowerLeftPoint.Y + box.Height)
                            .Select(g => (double)g["values"]["WaterLevel"][k - 1]).ToList();
                        Assert.Equal(2, ends.Count);
                        Assert.Equal(ClassOf(layer, ends.Average()), f.ColumnValues["Legend"]);
                        // The plain overlay files class c in the layer named "ResultDatalayer" +
                        // (c - 1), so class 1 goes to ResultDatalayer0.
                        Assert.Contains(plain.Layers.OfType<InMemoryFeatureLayer>(), l => l.Name == "ResultDatalayer" + (int.Parse(f.ColumnValues["Legend"]) - 1)
                                                                                    && l.InternalFeatures.Any(p => p.Id == f.Id));
                    }
                }
            }
        }
    }
}
