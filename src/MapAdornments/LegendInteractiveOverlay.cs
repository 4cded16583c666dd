namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments
{
    using System;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>
    /// The legend for display the map elements.
    /// </summary>
    public class LegendInteractiveOverlay : InteractiveOverlay
    {
        #region Fields

        /// <summary>
        /// Flag move started.
        /// </summary>
        private bool _isMoveStarted;

        /// <summary>
        /// Legend Layer.
        /// </summary>
        private readonly LegendAdornmentLayer _legendAdornmentLayer;

        /// <summary>
        /// The _mouse x position.
        /// </summary>
        private float _mouseXOffset;

        /// <summary>
        /// The _mouse y position.
        /// </summary>
        private float _mouseYOffset;

        #endregion

        #region Events

        /// <summary>
        /// legend moved event
        /// </summary>
        public event EventHandler<DrawingOverlayEventArgs> LegendMoved;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LegendInteractiveOverlay"/> class.
        /// </summary>
        public LegendInteractiveOverlay() {
            _legendAdornmentLayer = new LegendAdornmentLayer();
            _legendAdornmentLayer.BackgroundMask = AreaStyles.CreateLinearGradientStyle(new GeoColor(128, 230, 230, 230), new GeoColor(128, 255, 255, 255), 0,
                GeoColor.SimpleColors.White);
            // UseOffsets makes XOffsetInPixel and YOffsetInPixel place the legend, and these are
            // what the drag code changes.
            _legendAdornmentLayer.Location = AdornmentLocation.UseOffsets;
            _legendAdornmentLayer.Transparency = 180;
            // The legend starts hidden.
            _legendAdornmentLayer.IsVisible = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether is empty of legend layer items.
        /// </summary>
        public override bool IsEmpty {
            get {
                // Empty means no legend items, whatever the visibility.
                return _legendAdornmentLayer.LegendItems.Count == 0;
            }
        }

        /// <summary>
        /// Gets the legend adornment layer.
        /// </summary>
        public LegendAdornmentLayer LegendAdornmentLayer {
            get {
                return _legendAdornmentLayer;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// check the point contains by legend.
        /// </summary>
        /// <param name="point">
        /// The point.
        /// </param>
        /// <returns>
        /// is contains point.
        /// </returns>
        public bool CheckPointContainsByLegend(ScreenPointF point) {
            var flag = false;
            var pointLowLeft = new ScreenPointF(_legendAdornmentLayer.XOffsetInPixel, _legendAdornmentLayer.YOffsetInPixel);
            var pointUpRight = new ScreenPointF(_legendAdornmentLayer.XOffsetInPixel + _legendAdornmentLayer.Width, _legendAdornmentLayer.YOffsetInPixel + _legendAdornmentLayer.Height);

            // The box runs from the offsets to offsets plus Width and Height, and points on its
            // border count as outside; e.g. offset (10,20), size 100x50 accepts x in (10,110) and
            // y in (20,70).
            if (point.X > pointLowLeft.X && point.X < pointUpRight.X && point.Y > pointLowLeft.Y && point.Y < pointUpRight.Y) {
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// OnLegendMoved
        /// </summary>
        public void OnLegendMoved() {
            if (LegendMoved != null) {
                // The sender is the adornment layer, not this overlay.
                LegendMoved(_legendAdornmentLayer, new DrawingOverlayEventArgs());
            }
        }

        /// <summary>
        /// Draw Legend
        /// </summary>
        /// <param name="canvas">
        /// The canvas.
        /// </param>
        protected override void DrawCore(GeoCanvas canvas) {
        }

        /// <summary>
        /// Mouse Down 
        /// </summary>
        /// <param name="interactionArguments">
        /// The interaction arguments.
        /// </param>
        /// <returns>
        /// The <see cref="InteractiveResult"/>.
        /// </returns>
        protected override InteractiveResult MouseDownCore(InteractionArguments interactionArguments) {
            // A press outside the legend starts no drag.
            if (CheckPointContainsByLegend(new ScreenPointF(interactionArguments.ScreenX, interactionArguments.ScreenY))) {
                _isMoveStarted = true;
                // Keep the grab point relative to the legend corner so the legend doesn't jump to
                // the cursor; e.g. pressing at (60,40) on a legend at (50,30) stores (10,10).
                _mouseXOffset = interactionArguments.ScreenX - _legendAdornmentLayer.XOffsetInPixel;
                _mouseYOffset = interactionArguments.ScreenY - _legendAdornmentLayer.YOffsetInPixel;
            }

            return base.MouseDownCore(interactionArguments);
        }

        /// <summary>
        /// Mouse Move
        /// </summary>
        /// <param name="interactionArguments">
        /// The interaction arguments.
        /// </param>
        /// <returns>
        /// InteractiveResult.
        /// </returns>
        protected override InteractiveResult MouseMoveCore(InteractionArguments interactionArguments) {
            // This overlay is never redrawn here; its DrawCore draws nothing.
            var interactiveResult = new InteractiveResult {
                DrawThisOverlay = InteractiveOverlayDrawType.DoNotDraw
            };

            if (_isMoveStarted) {
                // The legend corner follows the cursor minus the stored grab offset.
                _legendAdornmentLayer.XOffsetInPixel = interactionArguments.ScreenX - _mouseXOffset;
                _legendAdornmentLayer.YOffsetInPixel = interactionArguments.ScreenY - _mouseYOffset;
                // While dragging, other overlays still process the event.
                interactiveResult.ProcessOtherOverlaysMode = ProcessOtherOverlaysMode.ProcessOtherOverlays;
                OnLegendMoved();
            }

            return interactiveResult;
        }

        /// <summary>
        /// Mouse Up
        /// </summary>
        /// <param name="interactionArguments">
        /// The interaction arguments.
        /// </param>
        /// <returns>
        /// The <see cref="InteractiveResult"/>.
        /// </returns>
        protected override InteractiveResult MouseUpCore(InteractionArguments interactionArguments) {
            // Ends any drag on every mouse up, even where no drag started.
            _isMoveStarted = false;
            _mouseXOffset = 0;
            _mouseYOffset = 0;

            return base.MouseUpCore(interactionArguments);
        }

        #endregion
    }
}
