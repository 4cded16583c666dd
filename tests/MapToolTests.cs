/*
 * Drives the result map view's toolbar and mouse tools on a MapHost. The host shows the sample
 * result file and turns world coordinates into screen points, so a test can click or drag at known
 * places in the network. Each test opens its own host in a using block, shows layers with
 * host.Show and activates a tool by clicking its toolbar button. It then simulates mouse events
 * and checks the view's events, callbacks, cursor, context menu or extent.
 * MapToolSelectionRelatedBase.SelectionOption is static and shared by every test, so a test that
 * changes it puts it back in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Xunit;
using Opt = LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools.MapToolSelectionRelatedBase.SelectionOptionEnum;

namespace ResultMapViewThinkgeo.Tests
{
    public class MapToolTests
    {
        [Fact]
        public void RightClick_NearReachGridPoint_MenuListsItsSeriesLayerQuantityFirst_ChoiceRaisesDisplayTsData()
        {
            using (var host = new MapHost())
            {
                host.Show(NetElementType.Reach, "Discharge");
                // The context menu is a private field of ResultMapView, read by reflection so its
                // items can be inspected and clicked.
                var menu = (ContextMenuStrip)typeof(ResultMapView).GetField("mapContextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.View);
                TsDataId shown = null;
                host.View.DisplayTsData += (s, e) => shown = e.Item;

                host.Click(MouseButtons.Right, host.ToScreen(150, 1)); // R1's middle grid point: WaterLevel and Discharge
                // Each menu item carries its TsDataId in Tag. The quantity the layer shows comes
                // first, then the other quantities the grid point holds.
                var ids = menu.Items.Cast<ToolStripItem>().Select(i => (TsDataId)i.Tag).ToList();
                Assert.Equal(new[] { "Discharge", "WaterLevel" }, ids.Select(i => i.TsItemType.Q.Id));
                Assert.All(ids, i => Assert.True(i.Id.Id == "R1" && i.Id.Chainage == 150 && i.File == host.FilePath && i.TsItemType.NetType == NetElementType.Reach));
                Assert.True(menu.Visible);
                // Clicking the second item must raise DisplayTsData with the very TsDataId in that
                // item's Tag, which is checked by reference below.
                menu.Items[1].PerformClick();
                menu.Close();
                Assert.Same(ids[1], shown);

                // A right-click on empty map, away from every feature, rebuilds the menu with no
                // items and does not show it.
                host.Click(MouseButtons.Right, host.ToScreen(800, 300));
                Assert.Empty(menu.Items);
                Assert.False(menu.Visible);
            }
        }

        [Fact]
        public void Navigation_PanZoomBoxPreviousNextFullExtent_AndBackLayersAfterClearAll()
        {
            using (var host = new MapHost())
            {
                host.Show(NetElementType.Node);
                var map = host.Map;
                var start = map.CurrentExtent;
                // The pan tool keeps the world point that was under the cursor at the start of the
                // drag under the cursor at its end. Dragging 100 px right and 50 px down shifts
                // the extent by exactly that many pixels' worth of world units.
                host.Button("toolStripButtonPan").PerformClick();
                var from = host.ToScreen(300, 0);
                var under = World(map, from.X, from.Y);
                host.Drag(from, new System.Drawing.Point(from.X + 100, from.Y + 50));
                AssertPoint(under, World(map, from.X + 100, from.Y + 50));
                var panned = map.CurrentExtent;

                host.Button("toolStripButtonTrackZoomin").PerformClick();
                // The zoom box is turned into world coordinates before the drag, while the panned
                // extent still holds. The map then shows that box widened to the control's shape,
                // which Fit computes.
                var box = new RectangleShape(World(map, 100, 100), World(map, 300, 250));
                host.Drag(new System.Drawing.Point(100, 100), new System.Drawing.Point(300, 250));
                var zoomed = Fit(map, box);
                AssertExtent(zoomed, map.CurrentExtent);

                // Two Previous steps walk back from the zoom to the panned extent and then to the
                // start, and two Next steps replay them forward.
                foreach (var (button, expected) in new[] { ("Previous", panned), ("Previous", start), ("Next", panned), ("Next", zoomed) })
                {
                    host.Button("toolStripButton" + button).PerformClick();
                    AssertExtent(expected, map.CurrentExtent);
                }

                host.Button("toolStripButtonFullExtent").PerformClick();
                // Full extent fits the bounding box of every result overlay, given as left, top,
                // right, bottom, and then widens it to the map's shape.
                AssertExtent(Fit(map, new RectangleShape(-150, 350, 950, -650)), map.CurrentExtent); // nodes, reaches, catchments
                // After ClearAll no result overlay remains, so full extent must take its box from
                // a plain overlay added by hand: the line's bounds, 2000 to 2600 in x and 1000 to
                // 1400 in y.
                host.View.ClearAll();
                var back = new InMemoryFeatureLayer();
                back.InternalFeatures.Add(new Feature(new LineShape(new[] { new Vertex(2000, 1000), new Vertex(2600, 1400) })));
                var overlay = new LayerOverlay();
                overlay.Layers.Add(back);
                map.Overlays.Add(overlay);
                host.Button("toolStripButtonFullExtent").PerformClick();
                AssertExtent(Fit(map, new RectangleShape(2000, 1400, 2600, 1000)), map.CurrentExtent);
            }
        }

        [Fact]
        public void Identify_NearNodeCrossCursor_ClickHandsItsSeries_DisabledWhilePlaying()
        {
            using (var host = new MapHost())
            {
                host.Show(NetElementType.Node);
                IList<TsDataId> got = null;
                // The view hands identified series to this delegate, which keeps the list and
                // returns true.
                host.View.IdenfierHandle = ids => { got = ids; return true; };
                var identify = host.Button("toolStripButtonIdentify");
                identify.PerformClick();

                // MapHost.Mouse invokes the map control's mouse handler by name. Moving near node
                // N3 turns the cursor into a cross, marking a point the tool can identify.
                MapHost.Mouse(host.Map, "OnMouseMove", MouseButtons.None, host.ToScreen(601, 51));
                Assert.Equal(Cursors.Cross, host.Map.Cursor);
                host.Click(MouseButtons.Left, host.ToScreen(601, 51));
                var id = Assert.Single(got);
                Assert.Equal("N3", id.Id.Id);
                Assert.Equal(host.ItemSet(NetElementType.Node, "WaterLevel"), id.TsItemType);
                Assert.Equal(host.FilePath, id.File);

                // Resetting got shows that a click on empty map does not call the delegate at all,
                // not even with an empty list.
                got = null;
                MapHost.Mouse(host.Map, "OnMouseMove", MouseButtons.None, host.ToScreen(800, 300));
                Assert.Equal(Cursors.Default, host.Map.Cursor);
                host.Click(MouseButtons.Left, host.ToScreen(800, 300));
                Assert.Null(got);

                // Identify is disabled while the animation plays and enabled again once it stops.
                host.View.UpdateAnimationState(AnimateState.Playing);
                Assert.False(identify.Enabled);
                host.View.UpdateAnimationState(AnimateState.Stopped);
                Assert.True(identify.Enabled);
            }
        }

        [Fact]
        public void IdSelector_SnapsAndPicksNewAppendRemove_EndsOnTrueAndRestoresPreviousTool()
        {
            using (var host = new MapHost())
            {
                // The finally block restores the static selection option even when an assertion
                // fails, because every later test sees that value.
                try
                {
                    host.Show(NetElementType.Node);
                    host.Show(NetElementType.Reach, "Discharge");
                    host.Button("toolStripButtonPan").PerformClick();
                    var calls = new List<string[]>();
                    bool done = false;
                    var set = host.ItemSet(NetElementType.Node, "WaterLevel");
                    // After each click the selector callback receives the whole current selection.
                    // A true result ends the selector and a false one keeps it active. Here the
                    // callback records the picked node ids and returns done, which stays false
                    // until the last pick.
                    host.View.ActivateIdSelector(host.FilePath, set, ids =>
                    {
                        Assert.All(ids, i => Assert.True(i.File == host.FilePath && i.TsItemType.Equals(set)));
                        calls.Add(ids.Select(i => i.Id.Id).ToArray());
                        return done;
                    });
                    // Activating the selector unchecks the pan tool that was active, and pan comes
                    // back once the callback returns true.
                    Assert.False(host.Button("toolStripButtonPan").Checked);

                    // Clicking near N1 under NewSelection gives the selection N1. The cross cursor
                    // shows the pointer is over a node of the selector's item type.
                    host.Click(MouseButtons.Left, host.ToScreen(1, 1));
                    Assert.Equal(Cursors.Cross, host.Map.Cursor);
                    MapHost.Mouse(host.Map, "OnMouseMove", MouseButtons.None, host.ToScreen(150, 1)); // on R1, no node
                    // A reach point carrying no node can't be picked for a node set, so the cursor
                    // returns to default.
                    Assert.Equal(Cursors.Default, host.Map.Cursor);
                    // Append adds N2 to give N1 N2. Remove then takes N1 away, leaving N2.
                    // NewSelection finally replaces the selection with N3.
                    MapToolSelectionRelatedBase.SelectionOption = Opt.AppendSelection;
                    host.Click(MouseButtons.Left, host.ToScreen(301, 1));
                    MapToolSelectionRelatedBase.SelectionOption = Opt.RemoveSelection;
                    host.Click(MouseButtons.Left, host.ToScreen(1, 1));
                    MapToolSelectionRelatedBase.SelectionOption = Opt.NewSelection;
                    done = true;
                    host.Click(MouseButtons.Left, host.ToScreen(601, 51));
                    Assert.True(host.Button("toolStripButtonPan").Checked);
                    // The selector ended on the true result, so this click goes to the restored
                    // pan tool and calls nothing, leaving exactly four entries in calls.
                    host.Click(MouseButtons.Left, host.ToScreen(1, 1));
                    Assert.Equal(new[] { "N1", "N1 N2", "N2", "N3" }, calls.Select(c => string.Join(" ", c)));

                    var reachSet = host.ItemSet(NetElementType.Reach, "Discharge");
                    IList<TsDataId> picked = null;
                    // For a reach set the selector picks reach grid points, and this callback ends
                    // it only on a non-empty pick.
                    host.View.ActivateIdSelector(host.FilePath, reachSet, ids => (picked = ids).Count > 0);
                    host.Click(MouseButtons.Left, host.ToScreen(300, 1)); // grid end points carry no Discharge
                    // A click on a point without the set's quantity still calls back, with an
                    // empty list, and the selector stays active.
                    Assert.Empty(picked);
                    // The next click picks R2's grid point at chainage 152.1 for the Discharge
                    // set.
                    host.Click(MouseButtons.Left, host.ToScreen(451, 26));
                    var p = Assert.Single(picked);
                    Assert.True(p.Id.Id == "R2" && p.Id.Chainage == 152.1 && p.TsItemType.Equals(reachSet));
                }
                finally
                {
                    MapToolSelectionRelatedBase.SelectionOption = Opt.NewSelection;
                }
            }
        }

        /// <summary>
        /// Gives the extent the map actually draws for a requested rectangle, widened along one
        /// axis to match the control's width and height.
        /// </summary>
        private static RectangleShape Fit(WinformsMap map, RectangleShape r) => ExtentHelper.GetDrawingExtent(r, map.Width, map.Height);

        /// <summary>
        /// Converts a screen pixel to world coordinates under the current extent.
        /// </summary>
        private static PointShape World(WinformsMap map, int x, int y) => ExtentHelper.ToWorldCoordinate(map.CurrentExtent, x, y, map.Width, map.Height);

        private static void AssertExtent(RectangleShape expected, RectangleShape actual)
        {
            // Compares the upper-left and lower-right corners coordinate by coordinate within
            // Tol's tolerance.
            Assert.Equal(Box(expected), Box(actual), new Tol());
        }

        private static void AssertPoint(PointShape expected, PointShape actual) => Assert.Equal(new[] { expected.X, expected.Y }, new[] { actual.X, actual.Y }, new Tol());

        private static double[] Box(RectangleShape r) => new[] { r.UpperLeftPoint.X, r.UpperLeftPoint.Y, r.LowerRightPoint.X, r.LowerRightPoint.Y };

        /// <summary>
        /// Treats two values as equal when they differ by less than 1e-6. GetHashCode returns 0 for
        /// every value, so values that Equals accepts never get different hashes.
        /// </summary>
        private class Tol : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-6;
            public int GetHashCode(double d) => 0;
        }
    }
}
