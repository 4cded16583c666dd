/*
 * Builds a test host: copies the sample result file to a unique temp path, opens it as a result
 * file and shows an 800 by 600 form filled by a ResultMapView. Layers are added as the host would,
 * through InitializeResult, the shared layer list and ApplyLayersChange. Mouse input is simulated
 * by calling the map control's protected On... handlers through reflection, with world points
 * turned into pixels from the current extent. Dispose undoes the setup in reverse.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.MapSuite.DesktopEdition;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;

namespace ResultMapViewThinkgeo.Tests
{
    /// <summary>
    /// Plays the host: a shown form holding a ResultMapView, and one result file (a private copy of the sample).
    /// </summary>
    internal sealed class MapHost : IDisposable
    {
        /// <summary>
        /// The sample must sit in a data folder beside the test assembly.
        /// </summary>
        public static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "sample.json");

        public readonly string FilePath;
        public readonly TsFileProperties File;
        public readonly ResultMapView View;
        public readonly Form Form;
        public readonly ResultLayerList Layers = new ResultLayerList();

        public MapHost()
        {
            // Each host works on its own copy, so tests cannot see each other's changes to the
            // file.
            FilePath = Path.Combine(Path.GetTempPath(), "rmv-" + Guid.NewGuid().ToString("N") + ".json");
            System.IO.File.Copy(SamplePath, FilePath);
            File = new TsFileProperties(FilePath, Guid.NewGuid());
            View = new ResultMapView { Dock = DockStyle.Fill };
            Form = new Form { ClientSize = new Size(800, 600) };
            Form.Controls.Add(View);
            // Showing the form and pumping messages creates and sizes the controls before tests
            // read Map.Width and Map.Height.
            Form.Show();
            Application.DoEvents();
        }

        public AsyncDrawingMap Map => View.MapControl;

        public TsItemSet ItemSet(NetElementType type, string quantityId = null)
        {
            // The first item set of the type, narrowed to the quantity when one is given; First
            // throws when none matches.
            return File.DataTypesContained.Keys.First(k => k.NetType == type && (quantityId == null || k.Q.Id == quantityId));
        }

        /// <summary>Initializes a layer as the host does and adds it to the host's layer list.</summary>
        public ResultLayer Show(NetElementType type, string quantityId = null, LayerDataMode mode = LayerDataMode.Maximum)
        {
            var layer = View.InitializeResult(new ResultMapLayer { File = File, SourceId = File.SourceId, Type = ItemSet(type, quantityId), Mode = mode });
            Layers.AddLayer(layer);
            View.ApplyLayersChange(Layers);
            return layer;
        }

        public ResultFeatureOverlay Overlay(NetElementType type)
        {
            // The first overlay of the type whose shared source holds this host's file.
            return Map.Overlays.OfType<ResultFeatureOverlay>().First(o => o.ItemType == type && o.SharedFileSource.Contains(File.SourceId));
        }

        /// <summary>Screen position of a world point on the map.</summary>
        public Point ToScreen(double x, double y)
        {
            // X runs from the left edge; Y is flipped because screen rows grow downward. With an
            // extent 1000 wide starting at 0 on an 800 px map, x = 500 gives 400.
            var e = Map.CurrentExtent;
            return new Point((int)Math.Round((x - e.LowerLeftPoint.X) / e.Width * Map.Width),
                             (int)Math.Round((e.LowerLeftPoint.Y + e.Height - y) / e.Height * Map.Height));
        }

        /// <summary>Raises a mouse event through the control's own On... method.</summary>
        public static void Mouse(Control control, string onMethod, MouseButtons button, Point p)
        {
            // Calling Control's protected handler runs the map's overrides without real input.
            typeof(Control).GetMethod(onMethod, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, 0) });
        }

        public void Click(MouseButtons button, Point p)
        {
            // The move comes first, so the map knows the pointer's position before the press.
            Mouse(Map, "OnMouseMove", MouseButtons.None, p);
            Mouse(Map, "OnMouseDown", button, p);
            Mouse(Map, "OnMouseUp", button, p);
        }

        public void Drag(Point from, Point to)
        {
            // One move between press and release carries the whole drag.
            Mouse(Map, "OnMouseDown", MouseButtons.Left, from);
            Mouse(Map, "OnMouseMove", MouseButtons.Left, to);
            Mouse(Map, "OnMouseUp", MouseButtons.Left, to);
        }

        public ToolStripButton Button(string name)
        {
            // The first matching button among the tool strips placed directly on the view.
            return View.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripButton>()).First(b => b.Name == name);
        }

        public void Dispose()
        {
            // The file is removed and the view cleared before the form is disposed; the shared
            // animation info is reset so the next test starts without a current step.
            View.UpdateFileRemoving(File);
            View.ClearAll();
            AnimateService.Instance.CurrentAnimateInfo = null;
            Form.Dispose();
            System.IO.File.Delete(FilePath);
        }
    }
}
