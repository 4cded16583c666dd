// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.DesktopEdition): overlays, the interactive-overlay protocol,
// and the map's extent and track settings.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.DesktopEdition
{
    public abstract class Overlay
    {
        protected Overlay()
        {
            Name = string.Empty;
            IsVisible = true;
        }

        public string Name { get; set; }

        public bool IsVisible { get; set; }

        public virtual bool IsEmpty => false;

        // Draws whether visible or not: the map skips invisible overlays.
        public void Draw(GeoCanvas canvas)
        {
            DrawCore(canvas);
        }

        protected abstract void DrawCore(GeoCanvas canvas);
    }

    public class LayerOverlay : Overlay
    {
        public GeoCollection<Layer> Layers { get; } = new GeoCollection<Layer>();

        // The visible layers, in order.
        protected override void DrawCore(GeoCanvas canvas)
        {
            var labels = new Collection<SimpleCandidate>();
            foreach (var layer in Layers)
            {
                if (layer.IsVisible)
                {
                    layer.Draw(canvas, labels);
                }
            }
        }
    }

    public class AdornmentOverlay : Overlay
    {
        public GeoCollection<AdornmentLayer> Layers { get; } = new GeoCollection<AdornmentLayer>();

        // The visible adornment layers, in order, through their DrawCore.
        protected override void DrawCore(GeoCanvas canvas)
        {
            var labels = new Collection<SimpleCandidate>();
            foreach (var layer in Layers)
            {
                if (layer.IsVisible)
                {
                    layer.Draw(canvas, labels);
                }
            }
        }
    }

    // The map calls MouseDown/MouseMove/MouseUp on each visible interactive overlay, in order, before its own handling;
    // a result whose ProcessOtherOverlaysMode is DoNotProcessOtherOverlays ends the handling of that mouse event.
    public abstract class InteractiveOverlay : Overlay
    {
        public InteractiveResult MouseDown(InteractionArguments interactionArguments)
        {
            return MouseDownCore(interactionArguments);
        }

        public InteractiveResult MouseMove(InteractionArguments interactionArguments)
        {
            return MouseMoveCore(interactionArguments);
        }

        public InteractiveResult MouseUp(InteractionArguments interactionArguments)
        {
            return MouseUpCore(interactionArguments);
        }

        protected virtual InteractiveResult MouseDownCore(InteractionArguments interactionArguments)
        {
            return new InteractiveResult();
        }

        protected virtual InteractiveResult MouseMoveCore(InteractionArguments interactionArguments)
        {
            return new InteractiveResult();
        }

        protected virtual InteractiveResult MouseUpCore(InteractionArguments interactionArguments)
        {
            return new InteractiveResult();
        }

        protected override void DrawCore(GeoCanvas canvas)
        {
        }
    }

    public class InteractionArguments
    {
        // Pixel position relative to the map control.
        public float ScreenX { get; set; }

        public float ScreenY { get; set; }
    }

    public class InteractiveResult
    {
        public InteractiveOverlayDrawType DrawThisOverlay { get; set; }

        public ProcessOtherOverlaysMode ProcessOtherOverlaysMode { get; set; }
    }

    public class DrawingOverlayEventArgs : EventArgs
    {
    }

    // WinformsMap.ExtentOverlay: how left drags act on the map.
    public class ExtentInteractiveOverlay
    {
        /// <summary>
        /// Unlike ThinkGeo's ExtentInteractiveOverlay, this stub does not derive from
        /// InteractiveOverlay, so the mouse protocol above never reaches it.
        /// </summary>
        internal ExtentInteractiveOverlay()
        {
        }

        // StandardPanning: a left drag pans. The other modes do not pan.
        public MapPanMode PanMode { get; set; } = MapPanMode.StandardPanning;

        // ZoomInWithKey: a left drag with LeftClickDragKey held (or any left drag when the key is Keys.None) zooms to the dragged box.
        public MapLeftClickDragMode LeftClickDragMode { get; set; } = MapLeftClickDragMode.ZoomInWithKey;

        public Keys LeftClickDragKey { get; set; } = Keys.ShiftKey;
    }

    // WinformsMap.TrackOverlay: holds the track mode; no tracking is drawn.
    public class TrackInteractiveOverlay
    {
        /// <summary>
        /// ThinkGeo's TrackInteractiveOverlay is an InteractiveOverlay. This stub is not one, so it
        /// takes no mouse events.
        /// </summary>
        internal TrackInteractiveOverlay()
        {
        }

        public TrackMode TrackMode { get; set; }
    }
}
