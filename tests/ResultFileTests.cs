/*
 * Checks how the result map view follows changes to its result files. The cases are reloading a
 * file, removing it, clearing the view, moving the legend, reordering overlays by file, and two
 * sources sharing one network's overlays. Tests rewrite the JSON result file that MapHost shows
 * through Newtonsoft's JObject. They inspect the map through its overlays, the ResultContainer
 * singleton, and pixels drawn to a bitmap. ResultContainer.Instance and AnimateService.Instance
 * live for the whole process, so tests that add a second file remove it again in a finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
    public class ResultFileTests
    {
        /// <summary>
        /// The singleton holding every loaded result file and its base layers; its state outlives
        /// each host.
        /// </summary>
        private static ResultContainer Results => ResultContainer.Instance;

        /// <summary>
        /// Rewrites a JSON file in place: parse it, apply the edit, write it back.
        /// </summary>
        private static void Edit(string path, Action<JObject> edit)
        {
            var o = JObject.Parse(File.ReadAllText(path));
            edit(o);
            File.WriteAllText(path, o.ToString());
        }

        /// <summary>
        /// Shows a second source's layer without the host's helper. It takes the file's first
        /// data-type set for the net type and initializes a Maximum layer for it.
        /// </summary>
        private static ResultLayer Init(MapHost host, TsFileProperties f, NetElementType type)
        {
            var set = f.DataTypesContained.Keys.First(k => k.NetType == type);
            return host.View.InitializeResult(new ResultMapLayer { File = f, SourceId = f.SourceId, Type = set, Mode = LayerDataMode.Maximum });
        }

        // The class a value falls in (GetClassifiedNum) and the class layer that holds the feature.
        private static int ExpectedClass(ResultLayer l, double v) => Math.Max(0, l.ClassifiedStyle.ClassBreaks.Count(b => b.Value <= v) - 1);

        /// <summary>
        /// Returns the index of the first numbered class layer whose features include the id; First
        /// throws if no class layer holds it.
        /// </summary>
        private static int ClassOf(ResultFeatureOverlay o, string id) =>
            Enumerable.Range(0, o.CurrentLayer.ClassifiedStyle.ClassBreaks.Count).First(i => ((InMemoryFeatureLayer)o.Layers["ResultDatalayer" + i]).InternalFeatures.Any(f => f.Id == id));

        private static LegendAdornmentLayer Legend(MapHost host) => host.Map.InteractiveOverlays.OfType<LegendInteractiveOverlay>().Single().LegendAdornmentLayer;

        /// <summary>
        /// Counts pure red pixels (255, 0, 0) inside a rectangle. The map is refreshed first so the
        /// bitmap shows its latest state.
        /// </summary>
        private static int RedPixels(MapHost host, Rectangle r)
        {
            host.Map.Refresh();
            using (var bmp = new Bitmap(host.Map.Width, host.Map.Height))
            {
                host.Map.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                return (from x in Enumerable.Range(r.Left, r.Width) from y in Enumerable.Range(r.Top, r.Height)
                        let c = bmp.GetPixel(x, y) where c.R == 255 && c.G == 0 && c.B == 0 select 1).Count();
            }
        }

        [Fact]
        public void ReloadTsFiles_RereadsTheFile_ClassesFollowTheNewValues()
        {
            using (var host = new MapHost())
            {
                // Reads N4's maximum WaterLevel straight from the file on each call, so after the
                // edit it returns the new maximum, 11.0.
                Func<double> n4Max = () => JObject.Parse(File.ReadAllText(host.FilePath))["nodes"][3]["values"]["WaterLevel"].Max(t => (double)t);
                var layer = host.Show(NetElementType.Node, "WaterLevel");
                double before = n4Max();
                Assert.Equal(ExpectedClass(layer, before), ClassOf(host.Overlay(NetElementType.Node), "N4"));

                // The new series must put N4 in a different class than before, as asserted below;
                // otherwise the reload would not be shown to reclassify anything.
                Edit(host.FilePath, o => o["nodes"][3]["values"]["WaterLevel"] = new JArray(9.0, 9.5, 11.0, 10.0, 9.2));
                // Reloading rereads the file's values and reclassifies N4 against the layer's
                // breaks.
                host.View.ReloadTsFiles(new[] { host.File });

                Assert.NotEqual(ExpectedClass(layer, before), ExpectedClass(layer, n4Max()));
                Assert.Equal(ExpectedClass(layer, n4Max()), ClassOf(host.Overlay(NetElementType.Node), "N4"));
            }
        }

        [Fact]
        public void UpdateFileRemoving_AfterTwoLayersOfTheFile_TakesItsOverlaysOff_ContainerForgetsIt_LegendEmpties()
        {
            using (var host = new MapHost())
            {
                host.Show(NetElementType.Node);
                host.Show(NetElementType.Reach);
                // Two layers of one file still make a single entry in the container.
                Assert.Single(Results.ResultFiles, f => f.SourceNodeID == host.File.SourceId);
                Assert.NotEmpty(Legend(host).LegendItems);

                // Removing the file takes off all its overlays, forgets the file and its base
                // layers, and empties and hides the legend.
                host.View.UpdateFileRemoving(host.File);

                Assert.Empty(host.Map.Overlays.OfType<ResultFeatureOverlay>());
                Assert.False(Results.ResultFiles.ContainsResultFile(host.File.SourceId));
                Assert.Empty(Results.ResultFeatureLayers.GetResultFeatureClassBaseLayersList(host.File.SourceId));
                Assert.Empty(Legend(host).LegendItems);
                Assert.False(Legend(host).IsVisible);
            }
        }

        [Fact]
        public void ClearAll_EmptiesOverlaysTimeAxesAndLegend_ActivatesPan()
        {
            using (var host = new MapHost())
            {
                host.Show(NetElementType.Node, "WaterLevel", LayerDataMode.Dynamic);
                // The zoom-box tool is made active so ClearAll can be seen switching back to pan.
                host.Button("toolStripButtonTrackZoomin").PerformClick();
                // A Dynamic layer builds the time axis with one step per entry of the file's times
                // array.
                Assert.Equal(JObject.Parse(File.ReadAllText(host.FilePath))["times"].Count(), AnimateService.Instance.Axes.StepsCount);

                // ClearAll removes the result overlays, resets the time axis to zero steps,
                // empties the legend and activates pan with standard panning.
                host.View.ClearAll();

                Assert.Empty(host.Map.Overlays.OfType<ResultFeatureOverlay>());
                Assert.Equal(0, AnimateService.Instance.Axes.StepsCount);
                Assert.Empty(Legend(host).LegendItems);
                Assert.True(host.Button("toolStripButtonPan").Checked);
                Assert.False(host.Button("toolStripButtonTrackZoomin").Checked);
                Assert.Equal(MapPanMode.StandardPanning, host.Map.ExtentOverlay.PanMode);
            }
        }

        [Fact]
        public void Legend_DragMovesIt_ResizeKeepsItInside_TitleIsDrawnInTheHeader()
        {
            using (var host = new MapHost())
            {
                host.Show(NetElementType.Node, "WaterLevel", LayerDataMode.Dynamic);
                var legend = Legend(host);
                float x = legend.XOffsetInPixel, y = legend.YOffsetInPixel;
                // The drag starts 20 px inside the legend's corner so it grabs the legend, which
                // then moves by exactly the mouse offset.
                var from = new Point((int)x + 20, (int)y + 20);
                host.Drag(from, new Point(from.X + 500, from.Y - 40));
                Assert.Equal(new PointF(x + 500, y - 40), new PointF(legend.XOffsetInPixel, legend.YOffsetInPixel));

                // These are the legend's distances from the map's right and bottom edges. When the
                // form shrinks to 600 by 450, the legend's offsets shift with the map size so both
                // distances stay the same.
                float right = host.Map.Width - legend.XOffsetInPixel, bottom = host.Map.Height - legend.YOffsetInPixel;
                host.Form.ClientSize = new Size(600, 450);
                // DoEvents lets the resize reach the map before the offsets are read.
                Application.DoEvents();
                Assert.Equal(right, host.Map.Width - legend.XOffsetInPixel);
                Assert.Equal(bottom, host.Map.Height - legend.YOffsetInPixel);

                // Before an animation step the top 36 px strip holds no pure red. After step 3 is
                // shown it holds more than 20 red pixels, which is taken as the title drawn there.
                var header = new Rectangle(0, 0, host.Map.Width, 36);
                Assert.Equal(0, RedPixels(host, header));
                var step = AnimateService.Instance.SetCurrentStep(3);
                host.View.UpdateAnimationResult(step);
                Assert.True(RedPixels(host, header) > 20);
            }
        }

        [Fact]
        public void MoveOverlays_MovesTheFilesOverlaysPastTheOtherFiles_AndBack()
        {
            using (var host = new MapHost())
            {
                var path2 = host.FilePath + ".b.json";
                File.Copy(host.FilePath, path2);
                // The copy drops one node, one reach and one catchment, so it is a different
                // network and its overlays are not shared with the host file's.
                Edit(path2, o => { ((JArray)o["nodes"]).RemoveAt(5); ((JArray)o["reaches"]).RemoveAt(4); ((JArray)o["catchments"]).RemoveAt(1); });
                var f2 = new TsFileProperties(path2, Guid.NewGuid());
                try
                {
                    Init(host, host.File, NetElementType.Node);
                    Init(host, f2, NetElementType.Node);
                    var a = host.Map.Overlays.OfType<ResultFeatureOverlay>().Where(o => o.SharedFileSource.Contains(host.File.SourceId)).ToList();
                    var b = host.Map.Overlays.OfType<ResultFeatureOverlay>().Where(o => o.SharedFileSource.Contains(f2.SourceId)).ToList();
                    // With one node layer per file, each file gets its own overlays: the host
                    // file's come first, then f2's, and every map overlay is a result overlay.
                    Assert.Equal(a.Concat(b), host.Map.Overlays.Cast<ResultFeatureOverlay>());

                    var file = Results.ResultFiles.GetResultFile(host.File.SourceId);
                    // MoveOverlays with true moves the file's overlays one place later in the
                    // collection, past f2's first overlay, and returns true; false moves them
                    // back.
                    Assert.True(file.MoveOverlays(host.Map.Overlays, true, true));
                    Assert.Equal(new[] { b[0] }.Concat(a).Concat(b.Skip(1)), host.Map.Overlays.Cast<ResultFeatureOverlay>());
                    Assert.True(file.MoveOverlays(host.Map.Overlays, false, true));
                    Assert.Equal(a.Concat(b), host.Map.Overlays.Cast<ResultFeatureOverlay>());
                }
                finally
                {
                    // Cleanup removes f2 from the container and deletes the copied file, even if
                    // an assertion failed.
                    host.View.UpdateFileRemoving(f2);
                    File.Delete(path2);
                }
            }
        }

        [Fact]
        public void TwoSourcesOfOneNetwork_ShareTheNodeOverlay_RemovingOneKeepsItAndTheOthersBaseLayers()
        {
            using (var host = new MapHost())
            {
                // The same path under a new source id is the same network, so both sources share
                // its overlays.
                var f2 = new TsFileProperties(host.FilePath, Guid.NewGuid());
                try
                {
                    host.Show(NetElementType.Node);
                    Init(host, f2, NetElementType.Node);
                    var nodes = host.Overlay(NetElementType.Node);
                    // The shared overlay lists both source ids in the order they were shown.
                    Assert.Equal(new[] { host.File.SourceId, f2.SourceId }, nodes.SharedFileSource);

                    // Removing one source leaves the shared overlay on the map and drops that id
                    // from it. The other source keeps its base layers, one per net type in the
                    // file.
                    host.View.UpdateFileRemoving(host.File);
                    Assert.Contains(nodes, host.Map.Overlays);
                    Assert.Equal(new[] { f2.SourceId }, nodes.SharedFileSource);
                    int types = host.File.DataTypesContained.Keys.Select(k => k.NetType).Distinct().Count();
                    Assert.Equal(types, Results.ResultFeatureLayers.GetResultFeatureClassBaseLayersList(f2.SourceId).Count);
                    Assert.Empty(Results.ResultFeatureLayers.GetResultFeatureClassBaseLayersList(host.File.SourceId));

                    // Once the last source is removed, no result overlay remains.
                    host.View.UpdateFileRemoving(f2);
                    Assert.Empty(host.Map.Overlays.OfType<ResultFeatureOverlay>());
                }
                finally
                {
                    // Removing f2 again in finally must be harmless when it is already gone.
                    host.View.UpdateFileRemoving(f2);
                }
            }
        }
    }
}
