/*
 * Hosts a map result view: a toolbar, an asynchronously drawn map and an animation title label,
 * with the result, layer and time-axis work handed to a ResultMapPresenter that wraps the same map
 * control. A MapToolManager binds the toolbar buttons to tool types and shares the presenter and
 * the back-layer manager, so the constructor must create those before the tools. Callers load
 * results through InitializeResult, reorder them through ApplyLayersChange and drive playback
 * through StartAsynAnimation and UpdateAnimationState. A right-click lists nearby time series in a
 * context menu, and picking one raises DisplayTsData.
 */
namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Windows.Forms;
    using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
    using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools;
    using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
    using LANNOLOR.MapSuite.DesktopEdition;
    using LANNOLOR.ResultPresenter.ResultDataService.Interface;
    using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
    using LANNOLOR.Services;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;
    using System.Collections.Generic;
    using LANNOLOR.Mike1D.ResultDataAccess;
    using LANNOLOR.Generic.MikeZero;

    public class ResultMapView : UserControl
    {
        /// <summary>
        /// Built once in the constructor around resultMapControl; every result, layer and animation
        /// call is forwarded to it.
        /// </summary>
        private readonly ResultMapPresenter _presenter;
        private IContainer components;
        private BackgroundWorker backgroundWorker1;
        private AsyncDrawingMap resultMapControl;
        private ContextMenuStrip mapContextMenu;
        private ToolStripMenuItem menuItemTimeSeries;
        private ToolStrip toolStripMap;
        private ToolStripButton tsbPan;
        private ToolStripButton tsbTrackZoomin;
        private ToolStripButton tsbPreviousView;
        private ToolStripButton tsbNextView;
        private ToolStripButton tsbFullExtent;
        private ToolStripButton mapToolbarPan;
        private ToolStripButton mapToolbarTrackZoom;
        private ToolStripButton mapToolbarPreviousView;
        private ToolStripButton mapToolbarNextView;
        private ToolStripButton mapToolbarFullExtent;
        private AnimateService _aniService;
        private ToolStripButton toolStripButtonPan;
        private ToolStripButton toolStripButtonTrackZoomin;
        private ToolStripButton toolStripButtonPrevious;
        private ToolStripButton toolStripButtonNext;
        private ToolStripButton toolStripButtonFullExtent;
        private ToolStripButton toolStripButtonOpenTs;
        private ToolStripButton toolStripButtonIdentify;
        private ToolStripButton toolStripButtonFlag;
        private Label labelAnimationTitle;
        private int _code;

        /// <summary>
        /// Created in SetupMapTools; IdenfierHandle and the animation and selection methods write
        /// into it, so it must exist before any of them run.
        /// </summary>
        private MapToolManager _mapTools;

        public AsyncDrawingMap MapControl
        {
            get { return this.resultMapControl; }
        }

        public event EventHandler AnimationTargetChanged;

        /// <summary>
        /// Holds the presenter's answer from the last StartAsynAnimation call and stays false until
        /// then.
        /// </summary>
        public bool HasDynamic { get; private set; }

        /// <summary>
        /// Needs resultMapControl and labelAnimationTitle, so it has to run after
        /// InitializeComponent. The label starts empty and is then filled only by
        /// UpdateAnimationTitle.
        /// </summary>
        protected void InitializeAsyncMap()
        {
            this.resultMapControl.UpdateAnimationTimeStepTitle += UpdateAnimationTitle;
            this.labelAnimationTitle.Text = string.Empty;
            this._aniService = AnimateService.Instance;
            this._code = GetHashCode();
        }

        /// <summary>
        /// The map reports a zero-based step index that is shown one-based. For example, with 4 and
        /// StepsCount 10 the label reads the step's base date-time followed by "(5/10)".
        /// </summary>
        private void UpdateAnimationTitle(int timestepSqn, float asynDrawingTime)
        {
            // After replay stops, only step 0 is handled; any other step returns and leaves the
            // previous title on screen.
            if (_aniService.AnimationState == AnimateState.ReplayStop && timestepSqn != 0)
            {
                return;
            }

            var isBackLayerSet = _presenter.AnimateLayerContained;
            AnimateInfo aInfo = _aniService.CurrentAnimateInfo;
            // Step 0 gets a title only while the presenter reports an animate layer. The range
            // test is the same as 0 <= timestepSqn < StepsCount, so with 10 steps an index of 10
            // gives 11 > 10 and clears the label.
            this.labelAnimationTitle.Text = (timestepSqn != 0 || isBackLayerSet) && (timestepSqn + 1 >= 1 && timestepSqn + 1 <= aInfo.Axes.StepsCount)
                ? aInfo.Axes.GetBaseStepDatetime(timestepSqn + 1) + "(" + (timestepSqn + 1) + "/" + aInfo.Axes.StepsCount + ")"
                : string.Empty;
        }

        /// <summary>
        /// The step-data callback is handed to the map whether or not the presenter found dynamic
        /// data. The returned flag is also stored in HasDynamic.
        /// </summary>
        public bool StartAsynAnimation()
        {
            this.HasDynamic = this._presenter.StartAsynAnimation();
            this.resultMapControl.GetTimeStepInfo = this._presenter.GetStepData;
            return this.HasDynamic;
        }

        public event EventHandler<EventArgs<TsDataId>> DisplayTsData;

        public BackLayersManager BackLayersMng { get; private set; }

        /// <summary>
        /// Write-only pass-through to the tool manager's identifier callback.
        /// </summary>
        public Func<IList<TsDataId>, bool> IdenfierHandle { set { _mapTools.IdentifierHandle = value; } }

        public ResultMapView()
        {
            InitializeComponent();

            // The back-layer manager and the presenter both wrap the designer-built map and must
            // exist before SetupMapTools, which passes them to the MapToolManager.
            this.BackLayersMng = new BackLayersManager(resultMapControl);
            _presenter = new ResultMapPresenter(new ResultMap(resultMapControl));
            this.InitializeAsyncMap();

            SetupMapTools();
            this.toolStripButtonOpenTs.Visible = false;
            resultMapControl.MapClick += resultMap_MapClick;
            // Extent changes go straight to the presenter without passing through this control.
            resultMapControl.CurrentExtentChanged += _presenter.resultMapControl_CurrentExtentChanged;
            // Overrides the SystemDefault hint set in InitializeComponent, because the constructor
            // runs after it.
            this.resultMapControl.TextRenderingHint = TextRenderingHint.AntiAlias;

        }

        /// <summary>
        /// The presenter and the tool manager both get the new state. When playback starts, an
        /// active Identify, FlagCreate or SelectorPoint tool is swapped for Pan.
        /// </summary>
        public void UpdateAnimationState(AnimateState newState)
        {
            _presenter.UpdateAnimationState(newState);
            this._mapTools.CurrentAnimationState = newState;
            MapToolBase currentTool = this._mapTools.CurrentTool;
            if (newState == AnimateState.ReplayPlay && currentTool!=null)
            {
                if (currentTool.ToolType == MapToolType.Identify || currentTool.ToolType == MapToolType.FlagCreate || currentTool.ToolType == MapToolType.SelectorPoint)
                {
                    this._mapTools.Activate(MapToolType.Pan);
                }
            }
            // Same refresh call as after loading, removing and tool setup, so the toolbar follows
            // the new state.
            _mapTools.ToolsUiStatusUpdate(MapToolType.None);
        }

        public void UpdateAnimationResult(AnimateInfo aInfo, bool surroundingOnly = false)
        {
            _presenter.UpdateAnimationResult(aInfo, surroundingOnly);
        }

        /// <summary>
        /// AnimationTargetChanged fires only when the presenter reports that the animated layer
        /// changed and a handler is attached.
        /// </summary>
        public void UpdateLayerStyle(ResultLayer layer)
        {
            _presenter.UpdateLayerStyle(layer);
            if (_presenter.AnimateLayerChanged && AnimationTargetChanged != null)
            {
                AnimationTargetChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Overlays are reordered before the time axes are updated. A null axesChangedFiles is
        /// passed on unchanged.
        /// </summary>
        public void ApplyLayersChange(ResultLayerList layerList, IList<string> axesChangedFiles = null)
        {
            IList<LayerOverlay> overlays = _presenter.RearrangeOverlays(layerList);
            _presenter.UpdateTimeAxes(layerList, axesChangedFiles);

            if (_presenter.AnimateLayerChanged)
            {
                // Clear and then AddRange makes the overlays from this call replace, not add to,
                // the set redrawn during animation.
                this.resultMapControl.RefreshWhenAnimationActivate.Clear();
                this.resultMapControl.RefreshWhenAnimationActivate.AddRange(overlays);
                if (AnimationTargetChanged != null)
                {
                    AnimationTargetChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Pan is activated first, so no selection or identify tool remains active once layers are
        /// gone. The empty layer list resets the time axes, and async overlay registration is
        /// switched off, unlike the load and remove paths, which pass true.
        /// </summary>
        public void ClearAll()
        {
            this._mapTools.Activate(MapToolType.Pan);
            _presenter.ClearAll();
            _presenter.UpdateTimeAxes(new ResultLayerList(), null);
            this.BackLayersMng.ClearBackLayers();
            this.MapControl.RegisterAsyncOverlays(false);
        }

        /// <summary>
        /// Unlike UpdateLayerStyle, this raises AnimationTargetChanged after every reload, whether
        /// or not the target changed.
        /// </summary>
        public void ReloadTsFiles(IList<TsFileProperties> tsFileList)
        {
            _presenter.ReloadTsFileData(tsFileList);
            if (AnimationTargetChanged != null)
            {
                AnimationTargetChanged(this, new EventArgs());
            }
        }

        public void UpdateFileRemoving(TsFileProperties tsFile)
        {
            // A null file is ignored without touching the presenter or the toolbar.
            if (tsFile is null)
            {
                return;
            }

            _presenter.FileRemove(tsFile, tsFile.SourceId);
            this.MapControl.RegisterAsyncOverlays(true);
            _mapTools.ToolsUiStatusUpdate(MapToolType.None);
        }

        /// <summary>
        /// GIS data for the file is loaded before its result layer is started. Async overlays are
        /// registered afterwards so the new layer is drawn.
        /// </summary>
        public ResultLayer InitializeResult(ResultMapLayer tsResultLayer)
        {
            TsFileProperties tsFileItem = tsResultLayer.File;
            _presenter.LoadGisAll(tsFileItem, tsResultLayer.SourceId);
            ResultLayer result = _presenter.StartResultLayer(tsFileItem.FilePath, tsResultLayer.SourceId, tsResultLayer.Type, tsResultLayer.Mode);
            _mapTools.ToolsUiStatusUpdate(MapToolType.None);
            resultMapControl.RegisterAsyncOverlays(true);
            return result;
        }

        /// <summary>
        /// Looks up the overlay for a file and network element type; true only when one is found.
        /// </summary>
        public bool HasResultLayer(string file, NetElementType nType)
        {
            var overlay = this.resultMapControl.Overlays.GetResultOverlay(file, nType);
            return overlay != null;
        }

        /// <summary>
        /// When the file has no overlay for the item set's network type, it returns and leaves the
        /// current tool active. The target fields are set before Activate, so the selector starts
        /// with its overlay, items and callback in place.
        /// </summary>
        public void ActivateIdSelector(string file, TsItemSet tsItem, Func<IList<TsDataId>, bool> callBack)
        {
            var targetLayer = this.resultMapControl.Overlays.GetResultOverlay(file, tsItem.NetType);
            if (targetLayer is null)
            {
                return;
            }

            this._mapTools.SelectionTargetOverlay = targetLayer;
            this._mapTools.SelectionTargetItemset = tsItem;
            this._mapTools.SelectionTargetFile = file;
            this._mapTools.FeaturePickedCallback = callBack;
            this._mapTools.Activate(MapToolType.SelectorPoint);
        }

        /// <summary>
        /// Only the buttons listed in the dictionary are bound to tools.
        /// </summary>
        private void SetupMapTools()
        {
            this._mapTools = new MapToolManager(resultMapControl, this._presenter, this.BackLayersMng);

            var toolDic = new Dictionary<Component, MapToolType>()
                          {
                              { this.toolStripButtonPan, MapToolType.Pan },
                              { this.toolStripButtonPrevious, MapToolType.PreviousView },
                              { this.toolStripButtonNext, MapToolType.NextView },
                              { this.toolStripButtonFullExtent, MapToolType.FullExtent },
                              { this.toolStripButtonTrackZoomin, MapToolType.TrackZoomIn },
                              { this.toolStripButtonIdentify, MapToolType.Identify },
                              { this.toolStripButtonFlag, MapToolType.FlagCreate },
                          };

            this._mapTools.BindToolControls(toolDic);
            this._mapTools.ToolsUiStatusUpdate(MapToolType.None);
        }

        #region windows events

        /// <summary>
        /// Only right clicks are handled. The menu is cleared on every click, so the designer's "TS
        /// Data" entry is replaced by one item per nearby time series, with its id in Tag.
        /// </summary>
        private void resultMap_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            BaseShape location = e.WorldLocation;
            IList<TsDataId> reachedTsCol;
            switch (e.MouseButton)
            {
                case MapMouseButton.Right:

                    reachedTsCol = this._presenter.GetNearestResultTsIDs(location, true);
                    this.mapContextMenu.Items.Clear();
                    foreach (TsDataId tsId in reachedTsCol)
                    {
                        string tsTypeString;
                        Generic.MikeZero.EUMWrapper.eumGetItemTypeKey((int)tsId.TsItemType.Q.EumQuantity.Item, out tsTypeString);

                        ToolStripMenuItem menuItem = new ToolStripMenuItem()
                        {
                            Text = tsId.ToTsName(),
                            Tag = tsId
                        };
                        menuItem.Click += this.menuTimeseries_Click;
                        this.mapContextMenu.Items.Add(menuItem);
                    }

                    // When no series lies near the click, the menu stays hidden.
                    if (this.mapContextMenu.Items.Count > 0)
                    {
                        this.mapContextMenu.Show(this.resultMapControl, (int)e.ScreenX, (int)e.ScreenY);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The sender is the clicked menu item, and its Tag carries the id given to DisplayTsData;
        /// there is nothing to do when no handler is attached.
        /// </summary>
        private void menuTimeseries_Click(object sender, EventArgs e)
        {
            if (this.DisplayTsData != null )
            {
                this.DisplayTsData(sender, new EventArgs<TsDataId>(((ToolStripMenuItem)sender).Tag as TsDataId));
            }
        }

        #endregion

        private void toolStripButtonOpenTs_Click(object sender, EventArgs e)
        {
            
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the context menu created with it, so disposing it also frees the
            // menu.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResultMapView));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.resultMapControl = new LANNOLOR.MapSuite.DesktopEdition.AsyncDrawingMap();
            this.mapContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemTimeSeries = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMap = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonPan = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonTrackZoomin = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPrevious = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNext = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonFullExtent = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonOpenTs = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonIdentify = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonFlag = new System.Windows.Forms.ToolStripButton();
            this.tsbPan = new System.Windows.Forms.ToolStripButton();
            this.tsbTrackZoomin = new System.Windows.Forms.ToolStripButton();
            this.tsbNextView = new System.Windows.Forms.ToolStripButton();
            this.tsbPreviousView = new System.Windows.Forms.ToolStripButton();
            this.tsbFullExtent = new System.Windows.Forms.ToolStripButton();
            this.mapToolbarPan = new System.Windows.Forms.ToolStripButton();
            this.mapToolbarTrackZoom = new System.Windows.Forms.ToolStripButton();
            this.mapToolbarPreviousView = new System.Windows.Forms.ToolStripButton();
            this.mapToolbarNextView = new System.Windows.Forms.ToolStripButton();
            this.mapToolbarFullExtent = new System.Windows.Forms.ToolStripButton();
            this.labelAnimationTitle = new System.Windows.Forms.Label();
            this.mapContextMenu.SuspendLayout();
            this.toolStripMap.SuspendLayout();
            this.SuspendLayout();
            // 
            // resultMapControl
            // 
            this.resultMapControl.Anchor =
                                  ((System.Windows.Forms.AnchorStyles.Top |
                                    System.Windows.Forms.AnchorStyles.Bottom |
                                    System.Windows.Forms.AnchorStyles.Left) |
                                   System.Windows.Forms.AnchorStyles.Right);
            this.resultMapControl.AnimationWholeRefresh = false;
            this.resultMapControl.BackColor = System.Drawing.Color.White;
            this.resultMapControl.CompositingQuality =
                System.Drawing.Drawing2D.CompositingQuality.Default;
            this.resultMapControl.CurrentScale = 590591788.34228587D;
            this.resultMapControl.DrawingQuality = ThinkGeo.MapSuite.Core.DrawingQuality.Default;
            this.resultMapControl.Location = new System.Drawing.Point(0, 28);
            this.resultMapControl.MapFocusMode = ThinkGeo.MapSuite.DesktopEdition.MapFocusMode.Default;
            this.resultMapControl.MapResizeMode = ThinkGeo.MapSuite.Core.MapResizeMode.PreserveScale;
            this.resultMapControl.MapUnit = ThinkGeo.MapSuite.Core.GeographyUnit.DecimalDegree;
            this.resultMapControl.MaximumScale = 80000000000000D;
            this.resultMapControl.MinimumScale = 200D;
            this.resultMapControl.Name = "resultMapControl";
            this.resultMapControl.Size = new System.Drawing.Size(715, 363);
            this.resultMapControl.SmoothingMode =
                System.Drawing.Drawing2D.SmoothingMode.Default;
            this.resultMapControl.TabIndex = 6;
            this.resultMapControl.Text = "winformsMap1";
            this.resultMapControl.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.resultMapControl.ThreadingMode = ThinkGeo.MapSuite.DesktopEdition.MapThreadingMode.Default;
            this.resultMapControl.ZoomLevelSnapping =
                ThinkGeo.MapSuite.DesktopEdition.ZoomLevelSnappingMode.Default;
            // 
            // mapContextMenu
            // 
            this.mapContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuItemTimeSeries });
            this.mapContextMenu.Name = "mapContextMenu";
            this.mapContextMenu.Size = new System.Drawing.Size(115, 26);
            // 
            // menuItemTimeSeries
            // 
            this.menuItemTimeSeries.Name = "menuItemTimeSeries";
            this.menuItemTimeSeries.Size = new System.Drawing.Size(114, 22);
            this.menuItemTimeSeries.Text = "TS Data";
            // 
            // toolStripMap
            // 
            this.toolStripMap.Items.AddRange(new ToolStripItem[]
                                             {
                                                 this.toolStripButtonPan, this.toolStripButtonTrackZoomin,
                                                 this.toolStripButtonPrevious, this.toolStripButtonNext,
                                                 this.toolStripButtonFullExtent, this.toolStripButtonOpenTs,
                                                 this.toolStripButtonIdentify, this.toolStripButtonFlag
                                             });
            this.toolStripMap.Location = new System.Drawing.Point(0, 0);
            this.toolStripMap.Name = "toolStripMap";
            this.toolStripMap.Size = new System.Drawing.Size(715, 25);
            this.toolStripMap.TabIndex = 7;
            this.toolStripMap.Text = "toolStripMap";
            // 
            // toolStripButtonPan
            // 
            this.toolStripButtonPan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPan.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPan.Image")));
            this.toolStripButtonPan.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPan.Name = "toolStripButtonPan";
            this.toolStripButtonPan.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPan.Text = "toolStripButton1";
            this.toolStripButtonPan.ToolTipText = "Pan";
            // 
            // toolStripButtonTrackZoomin
            // 
            this.toolStripButtonTrackZoomin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonTrackZoomin.Image =
                ((System.Drawing.Image)(resources.GetObject("toolStripButtonTrackZoomin.Image")));
            this.toolStripButtonTrackZoomin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonTrackZoomin.Name = "toolStripButtonTrackZoomin";
            this.toolStripButtonTrackZoomin.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonTrackZoomin.Text = "toolStripButton2";
            this.toolStripButtonTrackZoomin.ToolTipText = "Zoom in";
            // 
            // toolStripButtonPrevious
            // 
            this.toolStripButtonPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPrevious.Image =
                ((System.Drawing.Image)(resources.GetObject("toolStripButtonPrevious.Image")));
            this.toolStripButtonPrevious.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrevious.Name = "toolStripButtonPrevious";
            this.toolStripButtonPrevious.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPrevious.Text = "toolStripButton3";
            this.toolStripButtonPrevious.ToolTipText = "Previous view";
            // 
            // toolStripButtonNext
            // 
            this.toolStripButtonNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNext.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonNext.Image")));
            this.toolStripButtonNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNext.Name = "toolStripButtonNext";
            this.toolStripButtonNext.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonNext.Text = "toolStripButton4";
            this.toolStripButtonNext.ToolTipText = "Next view";
            // 
            // toolStripButtonFullExtent
            // 
            this.toolStripButtonFullExtent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFullExtent.Image =
                ((System.Drawing.Image)(resources.GetObject("toolStripButtonFullExtent.Image")));
            this.toolStripButtonFullExtent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonFullExtent.Name = "toolStripButtonFullExtent";
            this.toolStripButtonFullExtent.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonFullExtent.Text = "toolStripButton5";
            this.toolStripButtonFullExtent.ToolTipText = "Full extent";
            // 
            // toolStripButtonOpenTs
            // 
            this.toolStripButtonOpenTs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonOpenTs.Image = Resource.OpenTimeSeriesCommand;
            this.toolStripButtonOpenTs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOpenTs.Name = "toolStripButtonOpenTs";
            this.toolStripButtonOpenTs.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonOpenTs.Text = "toolStripButton1";
            this.toolStripButtonOpenTs.ToolTipText = "Open TS";
            this.toolStripButtonOpenTs.Click += new System.EventHandler(this.toolStripButtonOpenTs_Click);
            // 
            // toolStripButtonIdentify
            // 
            this.toolStripButtonIdentify.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonIdentify.Image = Resource.identify;
            this.toolStripButtonIdentify.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonIdentify.Name = "toolStripButtonIdentify";
            this.toolStripButtonIdentify.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonIdentify.Text = "Identify";
            // 
            // toolStripButtonFlag
            // 
            this.toolStripButtonFlag.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFlag.Image = Resource.flag;
            this.toolStripButtonFlag.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonFlag.Name = "toolStripButtonFlag";
            this.toolStripButtonFlag.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonFlag.Text = "Flags";
            // 
            // tsbPan
            // 
            this.tsbPan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbPan.Image = ((System.Drawing.Image)(resources.GetObject("tsbPan.Image")));
            this.tsbPan.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPan.Name = "tsbPan";
            this.tsbPan.Size = new System.Drawing.Size(23, 22);
            this.tsbPan.Text = "toolStripButton1";
            // 
            // tsbTrackZoomin
            // 
            this.tsbTrackZoomin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbTrackZoomin.Image = ((System.Drawing.Image)(resources.GetObject("tsbTrackZoomin.Image")));
            this.tsbTrackZoomin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTrackZoomin.Name = "tsbTrackZoomin";
            this.tsbTrackZoomin.Size = new System.Drawing.Size(23, 22);
            this.tsbTrackZoomin.Text = "toolStripButton1";
            // 
            // tsbNextView
            // 
            this.tsbNextView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbNextView.Image = ((System.Drawing.Image)(resources.GetObject("tsbNextView.Image")));
            this.tsbNextView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNextView.Name = "tsbNextView";
            this.tsbNextView.Size = new System.Drawing.Size(23, 22);
            this.tsbNextView.Text = "toolStripButton1";
            // 
            // tsbPreviousView
            // 
            this.tsbPreviousView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbPreviousView.Image = ((System.Drawing.Image)(resources.GetObject("tsbPreviousView.Image")));
            this.tsbPreviousView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPreviousView.Name = "tsbPreviousView";
            this.tsbPreviousView.Size = new System.Drawing.Size(23, 22);
            this.tsbPreviousView.Text = "toolStripButton2";
            // 
            // tsbFullExtent
            // 
            this.tsbFullExtent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbFullExtent.Image = ((System.Drawing.Image)(resources.GetObject("tsbFullExtent.Image")));
            this.tsbFullExtent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbFullExtent.Name = "tsbFullExtent";
            this.tsbFullExtent.Size = new System.Drawing.Size(23, 22);
            this.tsbFullExtent.Text = "toolStripButton2";
            // 
            // mapToolbarPan
            // 
            this.mapToolbarPan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mapToolbarPan.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mapToolbarPan.Name = "mapToolbarPan";
            this.mapToolbarPan.Size = new System.Drawing.Size(23, 22);
            this.mapToolbarPan.Text = "mapToolbarPan";
            // 
            // mapToolbarTrackZoom
            // 
            this.mapToolbarTrackZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mapToolbarTrackZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mapToolbarTrackZoom.Name = "mapToolbarTrackZoom";
            this.mapToolbarTrackZoom.Size = new System.Drawing.Size(23, 22);
            this.mapToolbarTrackZoom.Text = "mapToolbarTrackZoom";
            // 
            // mapToolbarPreviousView
            // 
            this.mapToolbarPreviousView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mapToolbarPreviousView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mapToolbarPreviousView.Name = "mapToolbarPreviousView";
            this.mapToolbarPreviousView.Size = new System.Drawing.Size(23, 22);
            this.mapToolbarPreviousView.Text = "mapToolbarPreviousView";
            this.mapToolbarPreviousView.ToolTipText = "mapToolbarPreviousView";
            // 
            // mapToolbarNextView
            // 
            this.mapToolbarNextView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mapToolbarNextView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mapToolbarNextView.Name = "mapToolbarNextView";
            this.mapToolbarNextView.Size = new System.Drawing.Size(23, 22);
            this.mapToolbarNextView.Text = "mapToolbarNextView";
            this.mapToolbarNextView.ToolTipText = "mapToolbarNextView";
            // 
            // mapToolbarFullExtent
            // 
            this.mapToolbarFullExtent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mapToolbarFullExtent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mapToolbarFullExtent.Name = "mapToolbarFullExtent";
            this.mapToolbarFullExtent.Size = new System.Drawing.Size(23, 22);
            this.mapToolbarFullExtent.Text = "mapToolbarFullExtent";
            this.mapToolbarFullExtent.ToolTipText = "mapToolbarFullExtent";
            // 
            // labelAnimationTitle
            // 
            this.labelAnimationTitle.AutoSize = true;
            this.labelAnimationTitle.Font =
                new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular,
                                        System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelAnimationTitle.ForeColor = System.Drawing.Color.DarkRed;
            this.labelAnimationTitle.Location = new System.Drawing.Point(296, 40);
            this.labelAnimationTitle.Name = "labelAnimationTitle";
            this.labelAnimationTitle.Size = new System.Drawing.Size(142, 20);
            this.labelAnimationTitle.TabIndex = 8;
            this.labelAnimationTitle.Text = "labelAnimationTitle";
            // 
            // ResultMapView
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelAnimationTitle);
            this.Controls.Add(this.toolStripMap);
            this.Controls.Add(this.resultMapControl);
            this.Name = "ResultMapView";
            this.Size = new System.Drawing.Size(715, 391);
            this.mapContextMenu.ResumeLayout(false);
            this.toolStripMap.ResumeLayout(false);
            this.toolStripMap.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
