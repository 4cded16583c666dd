/*
 * Checks how result layers classify and draw the sample network. It covers which class layer each
 * feature lands in, the equal-interval breaks, the legend lines and the colours on screen.
 * Expected values are computed independently from the sample JSON, read once into Sample. They are
 * compared with the overlays' numbered ResultDatalayer layers, the legend items, and pixels of a
 * bitmap drawn from the map. Reach features are keyed as reach id plus the chainage of the
 * segment's first grid point, the same key Segments and Classes build, so the two can be compared
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using Newtonsoft.Json.Linq;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace ResultMapViewThinkgeo.Tests
{
    public class ResultLayersTests
    {
        private static readonly JObject Sample = JObject.Parse(File.ReadAllText(MapHost.SamplePath));

        // The sample's reach grid segments, "R1@0" -> (maximum over time of q at its two grid points, world midpoint).
        private static Dictionary<string, (double Max, double X, double Y)> Segments(string q)
        {
            var ret = new Dictionary<string, (double, double, double)>();
            foreach (var r in Sample["reaches"])
            {
                // Pairs each grid point with the next. A segment's maximum is taken over every
                // time step of whichever of its two points carry q, and Max throws if neither
                // does.
                var g = r["grid"].ToList();
                for (int i = 1; i < g.Count; i++)
                {
                    var max = new[] { g[i - 1], g[i] }.Where(p => p["values"][q] != null).Max(p => p["values"][q].Max(v => (double)v));
                    // The world midpoint is where the pixel checks sample each segment.
                    ret.Add($"{r["id"]}@{(double)g[i - 1]["chainage"]}", (max, ((double)g[i - 1]["x"] + (double)g[i]["x"]) / 2, ((double)g[i - 1]["y"] + (double)g[i]["y"]) / 2));
                }
            }
            return ret;
        }

        // Class of each feature of an overlay: the index of its layer "ResultDatalayer<i>".
        private static IEnumerable<KeyValuePair<string, int>> Classes(ResultFeatureOverlay o, int n)
        {
            // No layer numbered n may exist, and the loop below needs layers 0 to n − 1, so n must
            // be the exact class count.
            Assert.False(o.Layers.Contains("ResultDatalayer" + n));
            var ret = new Dictionary<string, int>();
            for (int i = 0; i < n; i++)
                foreach (var f in ((InMemoryFeatureLayer)o.Layers["ResultDatalayer" + i]).InternalFeatures)
                    ret.Add($"{f.ColumnValues["ReachID"]}@{((IList<ChainageEumsPair>)f.Tag)[0].Chainage}", i);
            // Ordering by key lets the result be compared with an expected dictionary ordered the
            // same way.
            return ret.OrderBy(kv => kv.Key);
        }

        private static LegendAdornmentLayer Legend(MapHost host) => host.Map.InteractiveOverlays.OfType<LegendInteractiveOverlay>().Single().LegendAdornmentLayer;

        /// <summary>
        /// The text of each legend item is kept in its TextStyle's TextColumnName.
        /// </summary>
        private static List<string> LegendTexts(MapHost host) => Legend(host).LegendItems.Select(i => i.TextStyle.TextColumnName).ToList();

        // What the legend shows for a layer: its title, then one line per class.
        private static IEnumerable<string> LegendOf(ResultLayer l) =>
            new[] { l.Title }.Concat(l.ClassifiedStyle.ClassBreaks.Select(b => $"TS Value > {b.Value:g6}({Sample["quantities"][l.QType.Id]["unit"]})"));

        // The map as drawn on screen: world point -> ARGB.
        private static Func<double, double, int> Snap(MapHost host)
        {
            // The map is drawn to a bitmap once and the returned function reads that snapshot, so
            // later changes to the map need a fresh Snap.
            var bmp = new Bitmap(host.Map.Width, host.Map.Height);
            host.Map.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
            return (x, y) => { var p = host.ToScreen(x, y); return bmp.GetPixel(p.X, p.Y).ToArgb(); };
        }

        [Fact]
        public void J2_StaticMaximumLayer_ShowsTheNetworkAndClassesEachGridSegmentByItsMaximum()
        {
            using (var host = new MapHost())
            {
                // Showing one reach layer loads the whole network: one result overlay each for
                // catchments, reaches and nodes, in that order, with base feature counts taken
                // from the sample.
                var layer = host.Show(NetElementType.Reach, "Discharge", LayerDataMode.Maximum);

                Assert.Equal(new[] { "catchments", "reaches", "nodes" }.Select(k => Sample[k].Count()), host.Map.Overlays.OfType<ResultFeatureOverlay>().Select(o => o.BaseFeatureCount));
                var reaches = host.Overlay(NetElementType.Reach);
                // The reach overlay's add-on layer holds one feature per grid point.
                Assert.Equal(Sample.SelectTokens("reaches[*].grid[*]").Count(), reaches.Addonlayer.InternalFeatures.Count);
                // $..x gathers every x at any depth, for nodes and grid points alike. Catchment
                // polygon vertices are [x, y] pairs, so they are added by index.
                var xs = Sample.SelectTokens("$..x").Concat(Sample.SelectTokens("catchments[*].polygon[*][0]")).Select(v => (double)v).ToList();
                var ys = Sample.SelectTokens("$..y").Concat(Sample.SelectTokens("catchments[*].polygon[*][1]")).Select(v => (double)v).ToList();
                var e = host.Map.CurrentExtent;
                // The extent holds every coordinate and fits one axis exactly; the other axis is
                // widened to the map's shape.
                Assert.True(e.LowerLeftPoint.X <= xs.Min() && e.LowerRightPoint.X >= xs.Max() && e.LowerLeftPoint.Y <= ys.Min() && e.UpperLeftPoint.Y >= ys.Max());
                Assert.True(Math.Abs(e.Width - (xs.Max() - xs.Min())) < 1e-6 || Math.Abs(e.Height - (ys.Max() - ys.Min())) < 1e-6);

                var all = Sample.SelectTokens("reaches[*].grid[*].values.Discharge[*]").Select(v => (double)v).ToList();
                Assert.Equal(all.Min(), layer.ValueMin);
                Assert.Equal(all.Max(), layer.ValueMax);
                var n = layer.ClassifiedStyle.ClassBreaks.Count;
                // Breaks are equal intervals starting at the minimum. With minimum 0, maximum 100
                // and 10 classes they are 0, 10, …, 90.
                Assert.Equal(Enumerable.Range(0, n).Select(i => all.Min() + i * (all.Max() - all.Min()) / n), layer.ClassifiedStyle.ClassBreaks.Select(b => b.Value));

                var segs = Segments("Discharge"); // each grid segment in the class of its maximum over time
                // Each segment's class comes from its maximum. The overall maximum would give n
                // and is clamped into the top class, n − 1: in the example above, 100 gives 10,
                // clamped to 9.
                var expected = segs.ToDictionary(s => s.Key, s => Math.Min(n - 1, (int)((s.Value.Max - all.Min()) / (all.Max() - all.Min()) * n)));
                Assert.Equal(expected.OrderBy(kv => kv.Key), Classes(reaches, n));
                Assert.Equal(LegendOf(layer), LegendTexts(host));
                // Two segment midpoints share a colour on screen exactly when their segments share
                // a class.
                var px = Snap(host);
                foreach (var a in segs)
                    foreach (var b in segs)
                        Assert.True(expected[a.Key] == expected[b.Key] == (px(a.Value.X, a.Value.Y) == px(b.Value.X, b.Value.Y)), a.Key + " / " + b.Key);
            }
        }

        [Theory]
        [InlineData(LayerDataMode.Minimum)]
        [InlineData(LayerDataMode.Average)]
        public void J2_StaticMinimumAndAverageLayers_ClassEachNodeByItsOwnStatisticOverTime(LayerDataMode mode)
        {
            using (var host = new MapHost())
            {
                // The breaks come from the layer the mode builds. A node's expected class is the
                // number of breaks at or below its minimum or average over time, minus one.
                var breaks = host.Show(NetElementType.Node, "WaterLevel", mode).ClassifiedStyle.ClassBreaks.Select(b => b.Value).ToList();

                var expected = Sample["nodes"].Select(nd => nd["values"]["WaterLevel"].Select(v => (double)v))
                    .Select(v => breaks.Count(b => b <= (mode == LayerDataMode.Minimum ? v.Min() : v.Average())) - 1);
                var o = host.Overlay(NetElementType.Node);
                // Single requires each node to be in exactly one class layer.
                var classes = Sample["nodes"].Select(nd => Enumerable.Range(0, breaks.Count)
                    .Single(i => ((InMemoryFeatureLayer)o.Layers["ResultDatalayer" + i]).InternalFeatures.Any(f => f.Id == (string)nd["id"])));
                Assert.Equal(expected, classes);
            }
        }

        [Fact]
        public void J3_LayersChange_OrderAndHiddenLayer_DriveOverlaysAndLegend()
        {
            using (var host = new MapHost())
            {
                var reach = host.Show(NetElementType.Reach, "WaterLevel");
                var node = host.Show(NetElementType.Node, "WaterLevel");
                ResultFeatureOverlay ro = host.Overlay(NetElementType.Reach), no = host.Overlay(NetElementType.Node);
                // Overlay Order follows the order the layers were shown: reach first, then node.
                Assert.Equal(new[] { 1, 2 }, new[] { ro.Order, no.Order });

                // This layer has the shown reach layer's file and item set and differs only in
                // mode, so it counts as the same layer and the list keeps two entries.
                var same = ResultLayer.Create(host.File.SourceId, host.ItemSet(NetElementType.Reach, "WaterLevel"));
                same.Mode = LayerDataMode.Maximum;
                host.Layers.AddLayer(same);
                Assert.Equal(new[] { node, reach }, host.Layers);  // the existing same layer moved to the end
                // Hiding a layer leaves its overlay and base network visible but drops its class
                // layers, its current layer and its legend lines. The visible layers' Order is
                // renumbered from 1.
                reach.Visible = false;
                host.View.ApplyLayersChange(host.Layers);

                Assert.Equal(1, no.Order);
                Assert.Same(node, no.CurrentLayer);
                Assert.Null(ro.CurrentLayer);
                Assert.True(ro.IsVisible && ro.Baselayer.IsVisible);
                Assert.All(ro.Layers.Where(l => l.Name.StartsWith("ResultDatalayer")), l => Assert.False(l.IsVisible));
                Assert.Equal(LegendOf(node), LegendTexts(host));

                reach.Visible = true;
                host.View.ApplyLayersChange(host.Layers);

                // Once visible again, Order follows the list, node then reach, and the reach
                // overlay puts every grid segment into one of 10 classes.
                Assert.Equal(new[] { 1, 2 }, new[] { no.Order, ro.Order });
                Assert.Same(reach, ro.CurrentLayer);
                Assert.Equal(Segments("WaterLevel").Count, Classes(ro, 10).Count());
                // points are drawn above lines above areas whatever the list says; the legend lists the top one first
                Assert.Equal(new List<NetElementType> { NetElementType.Catchment, NetElementType.Reach, NetElementType.Node }, host.Map.Overlays.OfType<ResultFeatureOverlay>().Select(o => o.ItemType).ToList());
                Assert.Equal(LegendOf(node).Concat(LegendOf(reach)), LegendTexts(host));

                // RemoveByFile drops only the layers of the given source id; a layer of another
                // source stays.
                var other = ResultLayer.Create(Guid.NewGuid(), host.ItemSet(NetElementType.Node));
                host.Layers.Add(other);
                host.Layers.RemoveByFile(host.File.SourceId);
                Assert.Equal(new[] { other }, host.Layers);
            }
        }

        [Fact]
        public void J4_Restyle_FewerBreaksOtherColours_ReclassesRedrawsAndRelabels()
        {
            using (var host = new MapHost())
            {
                var layer = host.Show(NetElementType.Reach, "WaterLevel");
                var segs = Segments("WaterLevel");
                // These are the distinct segment maxima in ascending order; the chosen breaks use
                // the third and the seventh.
                var values = segs.Values.Select(s => s.Max).Distinct().OrderBy(v => v).ToList();
                // three classes; two breaks sit exactly on segment values, which belong to the class the break opens
                var breaks = new[] { layer.ValueMin, values[2], values[6] };
                var colours = new[] { Color.Red, Color.Lime, Color.Blue };
                var style = new ClassBreakStyle();
                for (int i = 0; i < 3; i++)
                    style.ClassBreaks.Add(new ClassBreak { Value = breaks[i], DefaultLineStyle = new LineStyle(new GeoPen(new GeoColor(255, colours[i].R, colours[i].G, colours[i].B), 3)) });
                layer.ClassifiedStyle = style;

                // UpdateLayerStyle reclassifies the features, redraws them and rebuilds the legend
                // from the new style.
                host.View.UpdateLayerStyle(layer);

                // A segment whose maximum equals values[2] has two breaks at or below it, so it
                // falls in class 1, lime.
                var expected = segs.ToDictionary(s => s.Key, s => breaks.Count(b => b <= s.Value.Max) - 1);
                Assert.Equal(expected.OrderBy(kv => kv.Key), Classes(host.Overlay(NetElementType.Reach), 3));
                Assert.Equal(LegendOf(layer), LegendTexts(host));
                // The legend item images must equal the breaks' line styles; Skip(1) passes over
                // the title item.
                Assert.Equal(style.ClassBreaks.Select(b => b.DefaultLineStyle), Legend(host).LegendItems.Skip(1).Select(i => i.ImageStyle));
                var px = Snap(host);
                Assert.All(segs, s => Assert.Equal(colours[expected[s.Key]].ToArgb(), px(s.Value.X, s.Value.Y)));
            }
        }

        [Fact]
        public void J9_HasResultLayer_TrueForTheLoadedFilesTypesOnly()
        {
            using (var host = new MapHost())
            {
                // Before any layer is shown, the file has no result layer.
                Assert.False(host.View.HasResultLayer(host.FilePath, NetElementType.Node));
                host.Show(NetElementType.Node);

                Assert.True(host.View.HasResultLayer(host.FilePath, NetElementType.Node));
                Assert.True(host.View.HasResultLayer(host.FilePath, NetElementType.Catchment)); // the file's whole network is loaded
                // Weir is not a type in this network, and the sample path is a different file from
                // the one the host shows, so both queries are false.
                Assert.False(host.View.HasResultLayer(host.FilePath, NetElementType.Weir));
                Assert.False(host.View.HasResultLayer(MapHost.SamplePath, NetElementType.Node));
                // Removing the file makes the query false again.
                host.View.UpdateFileRemoving(host.File);
                Assert.False(host.View.HasResultLayer(host.FilePath, NetElementType.Node));
            }
        }

        [Theory]
        [InlineData("Min", LayerDataMode.Minimum)]
        [InlineData("Max", LayerDataMode.Maximum)]
        [InlineData("Average", LayerDataMode.Average)]
        [InlineData("Dyn", LayerDataMode.Dynamic)]
        public void SetMode_TakesTheModeNames(string name, LayerDataMode mode)
        {
            // SetMode is checked on a bare layer with no map or file behind it; the item set's
            // quantity is null.
            var layer = ResultLayer.Create(Guid.NewGuid(), new TsItemSet(NetElementType.Node, null));
            layer.SetMode(name);
            Assert.Equal(mode, layer.Mode);
        }
    }
}
