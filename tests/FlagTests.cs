/*
 * Drives the flag tool through its right-click menu: creating, removing, reordering and clearing
 * numbered flags, finding the reach path between flags, tracing flow forward and backward above a
 * discharge threshold, and saving and loading a flag set file. Flags are placed by left clicks at
 * nodes' screen positions. Menu items are reached through reflection on the tool's private menu.
 * Modal dialogs are answered by a timer that polls Application.OpenForms, so it must be armed
 * before the menu item that opens them. Results are read from the flag overlay's flag and path
 * layers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Xunit;

namespace ResultMapViewThinkgeo.Tests
{
    public class FlagTests
    {
        [Fact]
        public void Flags_CreateNumbers_RemoveRenumbers_ReorderRenumbersInNewOrder_ClearEmpties()
        {
            using (var host = FlagHost())
            {
                // Flags are numbered in click order.
                Click(host, "N1", "N3", "N6", "N4");
                Assert.Equal(new[] { "N1=1", "N3=2", "N6=3", "N4=4" }, Numbers(host));

                Choose(host, "Remove");
                // Removing N3 shifts every later flag down by one.
                Click(host, "N3");
                Assert.Equal(new[] { "N1=1", "N6=2", "N4=3" }, Numbers(host));

                Choose(host, "Reorder");
                // Armed before Choose, because the modal order dialog blocks until it is closed;
                // after it and the click on N1 the flags carry the new order.
                Answer(f => f is FlagOrderForm, f => { Press(f, "buttonDown"); Press(f, "buttonOk"); });
                Click(host, "N1");
                Assert.Equal(new[] { "N6=1", "N1=2", "N4=3" }, Numbers(host));

                Choose(host, "Clear");
                Assert.Empty(Numbers(host));
            }
        }

        [Fact]
        public void FindPath_PathLayerHoldsTheReachesFromFlagToFlag()
        {
            using (var host = FlagHost())
            {
                Click(host, "N1", "N3", "N6");
                // Find fills the path layer with the reaches between consecutive flags.
                Choose(host, "Find");
                // N1-N3 runs over R1, R2; N3-N6 over R2, R4, R5 (the sample network is a tree); R3 is off the path.
                Assert.Equal(new[] { "R1", "R2", "R4", "R5" }, Path(host));

                Choose(host, "Clear");
                Assert.Empty(Numbers(host));
                Assert.Empty(Path(host));
            }
        }

        [Fact]
        public void Trace_ForwardAndBackward_FollowReachesAboveThresholdAtTheStep_CancelTracesNothing()
        {
            using (var host = FlagHost())
            {
                // Step 2 indexes each Discharge array from zero through ElementAt.
                const int step = 2;
                var reaches = Json().Element("reaches").Elements().ToList();
                Func<XElement, string> id = r => r.Element("id").Value;
                // A reach's discharge at the step is the mean over those of its grid points that
                // carry Discharge values.
                Func<XElement, double> q = r => r.Element("grid").Elements().Select(g => g.Element("values").Element("Discharge"))
                    .Where(d => d != null).Average(d => (double)d.Elements().ElementAt(step));
                // R4 not above it blocks the way from N2 to R5, which is above it.
                var threshold = q(reaches.Single(r => id(r) == "R4"));
                // Breadth-first from the start node: follow each reach whose entry end is the node
                // and whose discharge exceeds the threshold, then queue its exit node; seen.Add
                // stops a reach from being taken twice. The result is the reach ids, sorted.
                Func<string, string, string, string[]> expected = (start, entry, exit) =>
                {
                    var seen = new HashSet<string>();
                    var nodes = new Queue<string>(new[] { start });
                    while (nodes.Count > 0)
                    {
                        var n = nodes.Dequeue();
                        foreach (var r in reaches.Where(r => r.Element(entry).Value == n && q(r) > threshold && seen.Add(id(r))))
                            nodes.Enqueue(r.Element(exit).Value);
                    }
                    return seen.OrderBy(s => s).ToArray();
                };
                // Fills the tracing form with the step, the Discharge item set and the threshold,
                // then presses OK.
                Action<Form> answer = f =>
                {
                    Find<ComboBox>(f, "comboBoxTimeStep").SelectedIndex = step;
                    var quantity = Find<ComboBox>(f, "comboBoxQuantity");
                    quantity.SelectedItem = quantity.Items.Cast<TsItemSet>().First(s => s.Q.Id == "Discharge");
                    // Only reaches strictly above the threshold are followed, so R4, which sets
                    // it, is itself excluded.
                    Find<NumericUpDown>(f, "numericThreshold").Value = (decimal)threshold;
                    Press(f, "buttonOk");
                };
                // One flag at N2 serves as the start of each trace.
                Click(host, "N2");

                Answer(f => f is FlowTracingForm, answer);
                Choose(host, "Forward");
                Assert.Equal(expected("N2", "from", "to"), Path(host));
                // Pins the computed expectation to concrete reaches, so an empty trace on both
                // sides cannot pass.
                Assert.Equal(new[] { "R2", "R3" }, Path(host));

                Answer(f => f is FlowTracingForm, answer);
                Choose(host, "Backward");
                Assert.Equal(expected("N2", "to", "from"), Path(host));
                Assert.Equal(new[] { "R1" }, Path(host));

                // Cancelling the dialog must leave the path layer empty.
                Answer(f => f is FlowTracingForm, f => Press(f, "buttonCancel"));
                Choose(host, "Forward");
                Assert.Empty(Path(host));
            }
        }

        [Fact]
        public void SaveAndLoadFlags_WritesFlagSetAndReadsItBack_MenuEnabledByFlagCount()
        {
            // A unique temp name keeps runs apart; the finally block deletes it.
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flags-" + Guid.NewGuid().ToString("N") + ".pfs");
            // Mono's file dialog opens in the desktop folder, which a new machine may lack.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", System.IO.Path.GetTempPath());
            try
            {
                using (var host = FlagHost())
                {
                    var menu = Choose(host, null);
                    // With no flags only creating and loading are enabled.
                    Assert.Equal("Create,OpenFromFile", Enabled(menu));
                    Click(host, "N6");
                    Choose(host, null);
                    // One flag is enough to enable every other item, except SaveToFile's
                    // neighbours listed here in menu order.
                    Assert.Equal("Create,Remove,Clear,Forward,Backward,SaveToFile,OpenFromFile", Enabled(menu));
                    Click(host, "N1");

                    // The save dialog is recognised by its title.
                    Answer(f => f.Text == "Save flags to file", f => AnswerFileDialog(f, file, "Save"));
                    Choose(host, "SaveToFile");
                    // The file holds a section header, the flag count, one line per flag naming
                    // its layer and node id in flag order, and an end marker; lines are trimmed so
                    // indentation does not matter.
                    Assert.Equal(new[] { "[FlagSet]", "Count = 2", "Flag1 = 'msm_Node', 'N6'", "Flag2 = 'msm_Node', 'N1'", "EndSect  // FlagSet" },
                        File.ReadAllLines(file).Select(l => l.Trim()));

                    Choose(host, "Clear");
                    Assert.Equal("Create,OpenFromFile", Enabled(Choose(host, null)));
                    Answer(f => f.Text == "Load flags from file", f => AnswerFileDialog(f, file, "Open"));
                    Choose(host, "OpenFromFile");
                    // Loading restores the flags numbered in file order.
                    Assert.Equal(new[] { "N6=1", "N1=2" }, Numbers(host));
                    Assert.All(Choose(host, null).Items.OfType<ToolStripMenuItem>(), i => Assert.True(i.Enabled));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>A host with the node and reach layers shown and the flag tool active in Create mode.</summary>
        private static MapHost FlagHost()
        {
            var host = new MapHost();
            host.Show(NetElementType.Node);
            host.Show(NetElementType.Reach, "WaterLevel");
            host.Button("toolStripButtonFlag").PerformClick();
            Choose(host, "Create"); // the flag option is static
            return host;
        }

        private static XElement Json()
        {
            // JsonReaderWriterFactory maps the JSON onto XML, with object keys as element names
            // and array items as child elements, so LINQ to XML can query the sample; Max quotas
            // lift the reader's size limits.
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(MapHost.SamplePath), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader);
        }

        /// <summary>Left clicks on the nodes, at their places on the map.</summary>
        private static void Click(MapHost host, params string[] nodes)
        {
            foreach (var node in nodes)
            {
                // The node's feature is found by id in the overlay's base layer; its world point
                // is converted to a pixel.
                var p = (PointShape)host.Overlay(NetElementType.Node).Baselayer.InternalFeatures[node].GetShape();
                host.Click(MouseButtons.Left, host.ToScreen(p.X, p.Y));
            }
        }

        /// <summary>Right click on the map (opens the flag menu) and clicks the item, if given.</summary>
        private static ContextMenuStrip Choose(MapHost host, string item)
        {
            // A right click in the map's centre opens the flag menu.
            host.Click(MouseButtons.Right, new Point(host.Map.Width / 2, host.Map.Height / 2));
            const BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
            // Reflection walks the view's private _mapTools manager, its _mapTools dictionary and
            // the flag tool's _flagContextMenu; a renamed field makes this throw.
            var manager = host.View.GetType().GetField("_mapTools", f).GetValue(host.View);
            var tool = ((System.Collections.IDictionary)manager.GetType().GetField("_mapTools", f).GetValue(manager))[MapToolType.FlagCreate];
            var menu = (ContextMenuStrip)tool.GetType().GetField("_flagContextMenu", f).GetValue(tool);
            if (item != null)
                menu.Items[item].PerformClick();
            // The menu is closed after each use and returned so its enabled items can be checked.
            menu.Close();
            return menu;
        }

        private static string Enabled(ContextMenuStrip menu)
        {
            // Names of the enabled items, comma-joined in menu order.
            return string.Join(",", menu.Items.OfType<ToolStripMenuItem>().Where(i => i.Enabled).Select(i => i.Name));
        }

        private static InMemoryFeatureLayer Layer(MapHost host, string name)
        {
            return (InMemoryFeatureLayer)((LayerOverlay)host.Map.Overlays[MapToolFlagBase.ResultFlagOverlayName]).Layers[name];
        }

        /// <summary>"node=number" of the flags shown, by number.</summary>
        private static string[] Numbers(MapHost host)
        {
            var features = Layer(host, MapToolFlagBase.ResultFlagLayerName).InternalFeatures;
            // Keys are node ids; sorting by the number's text gives N6=1 before N1=2.
            return features.GetKeys().Select(k => k + "=" + features[k].ColumnValues["FlagNumber"]).OrderBy(s => s.Split('=')[1]).ToArray();
        }

        private static string[] Path(MapHost host)
        {
            return Layer(host, MapToolFlagBase.ResultPathLayerName).InternalFeatures.GetKeys().OrderBy(k => k).ToArray();
        }

        /// <summary>Answers the next modal dialog that matches, from a timer running in its message loop.</summary>
        private static void Answer(Func<Form, bool> match, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps running inside the modal
            // dialog's message loop.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // No matching form yet means polling goes on at the next tick.
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                if (form == null)
                    return;
                // Disposed before acting, so each Answer handles one dialog only.
                timer.Dispose();
                try { act(form); }
                finally { form.Close(); } // never leave a test hanging in the dialog
            };
            timer.Start();
        }

        /// <summary>The Mono file dialog: the editable combo box takes the file name, then the Save/Open button.</summary>
        private static void AnswerFileDialog(Form dialog, string file, string button)
        {
            // The file name goes into the editable combo box, then the button labelled Save or
            // Open is pressed.
            dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // Searches child controls recursively; Single requires exactly one match.
            return (T)root.Controls.Find(name, true).Single();
        }

        private static void Press(Form form, string name)
        {
            Find<Button>(form, name).PerformClick();
        }
    }
}
