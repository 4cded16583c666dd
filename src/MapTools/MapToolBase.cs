/*
 * Base class for map tools that are driven by toolbar buttons and keyboard state. Initialize
 * stores the map, presenter, background manager and tool manager, and every other member depends
 * on these fields. BindingControl links a button so that its Click goes to OnClicked. OnClicked
 * toggles the tool: it disables the tool if it is the manager's current tool and activates it
 * otherwise. Activation first disables the previous current tool, then checks the bound buttons
 * and attaches key handlers. While Shift is held, those handlers switch the map to click-to-center
 * panning with tracking off, and restore the saved state on key up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;
using ToolStripButton = System.Windows.Forms.ToolStripButton;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools {
    #region MapToolBase

    /// <summary>
    /// Map tool abstract class, responsible for all mouse click actions.
    /// </summary>
    internal abstract class MapToolBase {
        /// <summary>
        /// These fields stay null until Initialize runs, so calling any tool method before then
        /// fails on a null reference.
        /// </summary>
        protected WinformsMap MapHook;
        protected BackLayersManager BackLayerManager;
        protected ResultMapPresenter MapPresent;
        protected MapToolManager ToolsManager;
        protected ISet<Component> BindingControls;
        protected bool SelectionLayerAttached;

        /// <summary>
        /// Tolerance used when keeping the map scale inside the allowed scale range.
        /// </summary>
        public static readonly double ToleranceValue = 0.01;

        /// <summary>
        /// Get the tool type.
        /// </summary>
        public abstract MapToolType ToolType { get; }

        #region Very important method

        /// <summary>
        /// Initialization operation.
        /// </summary>
        /// <param name="map">The MapSuite map object that tool will operate.</param>
        /// <param name="mapPresenter">The Class that help to draw layers on MapSuite.</param>
        /// <param name="blManager">Background layers manager.</param>
        /// <param name="manager">Map tools manager</param>
        public void Initialize(WinformsMap map,
                               ResultMapPresenter mapPresenter,
                               BackLayersManager blManager,
                               MapToolManager manager) {
            MapHook = map;
            BackLayerManager = blManager;
            MapPresent = mapPresenter;
            ToolsManager = manager;

            // A new set is created on each Initialize call, so controls bound before a second call
            // are dropped from the set.
            BindingControls = new HashSet<Component>();
        }

        #endregion Initialization operation

        /// <summary>
        /// Moves the passed rectangle in place until its scale lies inside the map's scale range,
        /// then applies it and refreshes. The first loop widens it with ScaleUp(5) until its scale
        /// is above MinimumScale by at least ToleranceValue. The second loop narrows it with
        /// ScaleDown(5) until its scale is below MaximumScale by the same margin. Scale is always
        /// computed in meters and for the map's width.
        /// </summary>
        internal void SetMapCurrentExtent(RectangleShape extent) {
            while (ExtentHelper.GetScale(extent, MapHook.Width, GeographyUnit.Meter) - MapHook.MinimumScale < ToleranceValue) {
                extent.ScaleUp(5);
            }

            while (MapHook.MaximumScale - ExtentHelper.GetScale(extent, MapHook.Width, GeographyUnit.Meter) < ToleranceValue) {
                extent.ScaleDown(5);
            }

            MapHook.CurrentExtent = extent;
            MapHook.Refresh();
        }

        /// <summary>
        /// Shrinks the pick distance when the whole data set covers under 9% of the visible area.
        /// For example, a ratio of 0.04 gives sqrt 0.2, so only 20% of the pixel-based distance is
        /// used. At a ratio of 0.09 or more the full distance is returned.
        /// </summary>
        public static double SelectionDistanceEx(WinformsMap mapHook, RectangleShape fullExtent, float pixals = 6f) {
            double tmp = SelectionDistance(mapHook, pixals);
            double ratio = fullExtent.GetArea(GeographyUnit.Meter, AreaUnit.Acres) /
                           mapHook.CurrentExtent.GetArea(GeographyUnit.Meter, AreaUnit.Acres);
            if (ratio < 0.09) {
                return (Math.Sqrt(ratio) * tmp);
            }
            return tmp;
        }
        /// <summary>
        /// Converts the given number of pixels into a world distance in meters, measured
        /// horizontally to the left of the screen center. The default is 6 pixels.
        /// </summary>
        public static double SelectionDistance(WinformsMap mapHook, float pixals = 6f) {
            float xpixal = mapHook.Width / 2f;
            float ypixal = mapHook.Height / 2f;
            return ExtentHelper.GetWorldDistanceBetweenTwoScreenPoints(mapHook.CurrentExtent,
                                                                       xpixal - pixals, ypixal,
                                                                       xpixal,         ypixal,
                                                                       mapHook.Width,  mapHook.Height,
                                                                       mapHook.MapUnit,
                                                                       DistanceUnit.Meter);
        }

        protected virtual void SetToolCursor(bool bSet) {
            MapHook.Cursor = Cursors.Default;
        }

        /// <summary>
        /// MapPresent is dereferenced without a null check, so this requires that Initialize was
        /// given a presenter.
        /// </summary>
        protected virtual bool IsEnable() {
            return (MapHook != null && MapPresent.FullExtent != null);
        }

        protected virtual void OnClicked() {
            if (ToolsManager.CurrentTool == this) {
                OnDisabled();
            }
            else {
                OnActivated();
            }
        }

        public bool IsActived {
            get { return (this == ToolsManager.CurrentTool); }
        }

        public void Activate() {
            OnActivated();
        }

        /// <summary>
        /// The handlers are removed before they are added, so repeated activation leaves exactly
        /// one subscription of each.
        /// </summary>
        protected virtual bool OnActivated() {
            if (ToolsManager.CurrentTool != null) {
                ToolsManager.CurrentTool.OnDisabled();
            }

            ToolsManager.CurrentTool = this;
            UpdateButtonsCheck(true);

            MapHook.KeyDown -= new KeyEventHandler(MapHook_KeyDown);
            MapHook.KeyDown += new KeyEventHandler(MapHook_KeyDown);
            MapHook.KeyUp -= new KeyEventHandler(MapHook_KeyUp);
            MapHook.KeyUp += new KeyEventHandler(MapHook_KeyUp);
            return true;
        }

        /// <summary>
        /// The manager's current tool is cleared only when it is this tool, so disabling an
        /// inactive tool does not drop another tool.
        /// </summary>
        protected virtual void OnDisabled() {
            MapHook.KeyDown -= new KeyEventHandler(MapHook_KeyDown);
            MapHook.KeyUp -= new KeyEventHandler(MapHook_KeyUp);
            UpdateButtonsCheck(false);
            if (this == ToolsManager.CurrentTool) {
                ToolsManager.CurrentTool = null;
            }
        }

        /// <summary>
        /// On Shift, the current track mode and cursor are saved in the shared manager. Tracking is
        /// then switched off and clicks recenter the map.
        /// </summary>
        protected virtual void MapHook_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.ShiftKey) {
                ToolsManager.OldTrackMode = MapHook.TrackOverlay.TrackMode;
                MapHook.TrackOverlay.TrackMode = TrackMode.None;
                ToolsManager.OldCursor = MapHook.Cursor;
                MapHook.ExtentOverlay.PanMode = MapPanMode.MouseClickCenter;

                // The handler unsubscribes itself, so key auto-repeat cannot overwrite the saved
                // track mode with None. KeyUp subscribes it again.
                MapHook.KeyDown -= new KeyEventHandler(MapHook_KeyDown);
            }
            if (e.KeyCode == Keys.ControlKey) {
                MapHook.KeyDown -= new KeyEventHandler(MapHook_KeyDown);
            }
            // Holds the last key pressed. MapHook_KeyUp resets it to None when any key is
            // released.
            CurrentPressedKey = e.KeyCode;
        }

        /// <summary>
        /// On Shift release, the pan mode, track mode and cursor saved on key down are restored,
        /// after SetToolCursor(false) has run.
        /// </summary>
        protected virtual void MapHook_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.ShiftKey) {
                SetToolCursor(false);
                MapHook.ExtentOverlay.PanMode = MapPanMode.DragCenter;
                MapHook.TrackOverlay.TrackMode = ToolsManager.OldTrackMode;
                MapHook.Cursor = ToolsManager.OldCursor;

                MapHook.KeyDown += new KeyEventHandler(MapHook_KeyDown);
            }
            if (e.KeyCode == Keys.ControlKey) {
                MapHook.KeyDown += new KeyEventHandler(MapHook_KeyDown);
            }
            CurrentPressedKey = Keys.None;
        }

        protected Keys CurrentPressedKey;

        /// <summary>
        /// Sets each bound button's Enabled from IsEnable. BindingControl accepts any Component,
        /// but any bound control that is not a ToolStripButton makes this throw ArgumentException.
        /// </summary>
        internal void UpdateButtonsStatus() {
            foreach (Component control in BindingControls) {
                if (control is ToolStripButton) {
                    (control as ToolStripButton).Enabled = IsEnable();
                }
                else {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Unlike UpdateButtonsStatus, this skips controls that are not ToolStripButtons without
        /// throwing.
        /// </summary>
        protected void UpdateButtonsCheck(bool check) {
            foreach (Component control in BindingControls) {
                if (control is ToolStripButton) {
                    (control as ToolStripButton).Checked = check;
                }
            }
        }

        /// <summary>
        /// The button's Click is routed to OnClicked, so pressing it toggles the tool.
        /// </summary>
        internal void BindingControl(Component button) {
            BindingControls.Add(button);
            if (button is ToolStripButton) {
                (button as ToolStripButton).Click += MapToolBase_Click;
            }
        }

        void MapToolBase_Click(object sender, EventArgs e) {
            OnClicked();
        }

        /// <summary>
        /// Event-handler form that re-evaluates whether the bound buttons are enabled.
        /// </summary>
        internal virtual void SelectionLayerChanged(object sender, EventArgs e) {
            UpdateButtonsStatus();
        }
    }

    #endregion MapToolBase
}
