/*
 * Checks a newly opened map host: seven toolbar tools start visible but disabled, the open button
 * stays hidden, and legend, scale bar and compass layers exist; after a node result is shown, all
 * seven tools must be enabled.
 */
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace ResultMapViewThinkgeo.Tests
{
    public class ResultsOnMapTests
    {
        [Fact]
        public void OpenControl_ShowsToolbarMapAndAdornments_ToolsEnabledOnceAResultIsLoaded()
        {
            using (var host = new MapHost())
            {
                var names = new[] { "toolStripButtonPan", "toolStripButtonTrackZoomin", "toolStripButtonPrevious", "toolStripButtonNext", "toolStripButtonFullExtent", "toolStripButtonIdentify", "toolStripButtonFlag" };
                // Before any result is loaded, a tool fails if it is hidden or already enabled.
                Assert.All(names, n => Assert.True(host.Button(n).Visible && !host.Button(n).Enabled));
                Assert.False(host.Button("toolStripButtonOpenTs").Visible);
                Assert.Contains(host.Map.InteractiveOverlays, o => o is LegendInteractiveOverlay);
                Assert.Contains(host.Map.AdornmentOverlay.Layers, l => l is ScaleBarAdornmentLayer);
                Assert.Contains(host.Map.AdornmentOverlay.Layers, l => l is CompassAdornmentLayer);

                host.Show(NetElementType.Node);

                // Reusing the same names array means the before and after checks cover the same
                // seven tools.
                Assert.All(names, n => Assert.True(host.Button(n).Enabled));
            }
        }
    }
}
