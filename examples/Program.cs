/*
 * Opens one result file in a ResultMapView that fills a form, and writes the map's time-series and
 * identify events to the console. The file is the first command-line argument, or else
 * data/sample.json under the program's base directory. After the form is shown, the program builds
 * one layer for each of Node, Reach and Catchment that the file contains and applies them to the
 * view together.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;

namespace ResultMapViewExample
{
    /// <summary>
    /// A short host program: a form with a ResultMapView showing one result file.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // A relative argument is resolved against the current directory by GetFullPath, not
            // against the program's folder.
            string file = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "sample.json"));
            // A new Guid is made on each run, so the same file gets a different id every time the
            // program starts.
            var fileProperties = new TsFileProperties(file, Guid.NewGuid());

            var view = new ResultMapView { Dock = DockStyle.Fill };
            view.DisplayTsData += (sender, e) => Console.WriteLine("Time series: " + e.Item.ToTsName());
            view.IdenfierHandle = ids =>
            {
                foreach (var id in ids)
                {
                    Console.WriteLine("Identified: " + id.ToTsName());
                }
                return true;
            };

            var form = new Form { Text = "Result map: " + Path.GetFileName(file), ClientSize = new Size(900, 650) };
            form.Controls.Add(view);
            // This runs each time the form's Shown event fires, which for a form happens when it
            // is first displayed.
            form.Shown += (sender, e) =>
            {
                var layers = new ResultLayerList();
                foreach (var type in new[] { NetElementType.Node, NetElementType.Reach, NetElementType.Catchment })
                {
                    // Only the first data type key whose NetType matches is used; an element type
                    // the file lacks is skipped without a layer.
                    var itemSet = fileProperties.DataTypesContained.Keys.FirstOrDefault(k => k.NetType == type);
                    if (itemSet == null)
                    {
                        continue;
                    }
                    var layer = view.InitializeResult(new ResultMapLayer
                    {
                        File = fileProperties, SourceId = fileProperties.SourceId, Type = itemSet, Mode = LayerDataMode.Maximum
                    });
                    // InitializeResult can give null, and such a layer is left out of the list.
                    if (layer != null)
                    {
                        layers.AddLayer(layer);
                    }
                }
                // The collected layers are applied in one call, even when the list is empty.
                view.ApplyLayersChange(layers);
            };
            Application.Run(form);
        }
    }
}
