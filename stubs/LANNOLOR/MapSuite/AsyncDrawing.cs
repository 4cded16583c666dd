// Stand-in for the maker's async map renderer (LANNOLOR.MapSuite.DesktopEdition.AsyncDrawingMap and
// LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo.AsyncDrawingOverlay): a plain, synchronous version. On each draw the
// map asks GetTimeStepInfo for the current animation step, writes each feature's class into its "Legend" column and
// the overlays draw their animation layer with AnimLengendStyle.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo
{
    public class AsyncDrawingOverlay : LayerOverlay
    {
        public bool AsyncDrawing { get; set; }

        public bool EnableAnimation { get; set; }

        /// <summary>The layer whose features the animation classifies (their "Legend" column).</summary>
        public InMemoryFeatureLayer AnimationLayer { get; set; }

        /// <summary>Style keyed by the "Legend" column: "0" = no value, "i" = class i.</summary>
        public ValueStyle AnimLengendStyle { get; set; }

        protected override void DrawCore(GeoCanvas canvas)
        {
            base.DrawCore(canvas);
            if (EnableAnimation && AnimationLayer != null && AnimLengendStyle != null)
            {
                AnimLengendStyle.Draw(AnimationLayer.InternalFeatures, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
            }
        }
    }
}

namespace LANNOLOR.MapSuite.DesktopEdition
{
    public class AsyncDrawingMap : WinformsMap
    {
        private List<AsyncDrawingOverlay> _registered = new List<AsyncDrawingOverlay>();

        /// <summary>True while an animation step is being drawn.</summary>
        public bool AsyncDrawingOngoing { get; private set; }

        /// <summary>Raised after an animation step is drawn: (0-based step, drawing time in milliseconds).</summary>
        public event Action<int, float> UpdateAnimationTimeStepTitle;

        /// <summary>Per animated overlay, feature id → class ("1".."n") for a 0-based step.</summary>
        public Func<int, Dictionary<LayerOverlay, Dictionary<string, string>>> GetTimeStepInfo { get; set; }

        public List<LayerOverlay> RefreshWhenAnimationActivate { get; } = new List<LayerOverlay>();

        public bool AnimationWholeRefresh { get; set; }

        /// <summary>true: take the AsyncDrawingOverlays now in Overlays; false: forget them.</summary>
        public void RegisterAsyncOverlays(bool register)
        {
            _registered = register ? Overlays.OfType<AsyncDrawingOverlay>().ToList() : new List<AsyncDrawingOverlay>();
        }

        protected override void DrawOverlays(GeoCanvas canvas)
        {
            var info = AnimateService.Instance.CurrentAnimateInfo;
            var animated = _registered.Where(o => o.EnableAnimation).ToList();
            if (animated.Count == 0 || info == null || GetTimeStepInfo == null)
            {
                base.DrawOverlays(canvas);
                return;
            }

            var step0 = info.StepNo1 - 1;
            var watch = Stopwatch.StartNew();
            AsyncDrawingOngoing = true;
            try
            {
                var classes = GetTimeStepInfo(step0) ?? new Dictionary<LayerOverlay, Dictionary<string, string>>();
                foreach (var overlay in animated.Where(o => o.AnimationLayer != null))
                {
                    classes.TryGetValue(overlay, out var byId);
                    foreach (var feature in overlay.AnimationLayer.InternalFeatures)
                    {
                        feature.ColumnValues["Legend"] = byId != null && feature.Id != null && byId.TryGetValue(feature.Id, out var c) ? c : "0";
                    }
                }
                base.DrawOverlays(canvas);
            }
            finally
            {
                AsyncDrawingOngoing = false;
            }
            UpdateAnimationTimeStepTitle?.Invoke(step0, (float)watch.Elapsed.TotalMilliseconds);
        }
    }
}
