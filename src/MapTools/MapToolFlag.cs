/*
 * Lets the user place numbered flags on snapped network elements, remove or reorder them, and then
 * draw a shortest path or a forward or backward flow trace through those flags. A right click
 * opens a context menu that sets FlagOption, and later left clicks act on the nearest snapped
 * element according to that mode. Each path or trace request rebuilds an edge connectivity graph
 * from the network overlays, gets a list of edges and copies their shapes into ResultPathLayer.
 * Flags, keyed by flag number, and the labelled features in ResultFlagLayer are kept in step when
 * flags are added, removed, renumbered, cleared or loaded. Flag sets can be saved to and loaded
 * from a PFS file with a FlagSet section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.Forms;
using LANNOLOR.PFS;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Tracing;
using LANNOLOR.Services.TimeSeries;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
	/// <summary>
	///   This the class for the map tool path
    /// </summary>
    internal class MapToolFlag : MapToolFlagBase
    {
        /// <summary>
        /// This object is a context menu strip and it get opened when you right-click on the map. 
        /// It can be used to remove all flags and change to find shortest path.
        /// </summary>
        private readonly ContextMenuStrip _flagContextMenu;

        /// <summary>
        /// Builds the right-click menu. Create, Reorder and Remove act as a radio group of modes,
        /// with Create checked to match the default new-flag behaviour. Later code finds every item
        /// by its string name, so those names must stay the same as the ones used in the Opening
        /// handler and the click handlers.
        /// </summary>
        public MapToolFlag()
        {
            _flagContextMenu = new ContextMenuStrip();
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.CreateFlag, null, OnCreateClick, @"Create") { Checked = true });
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.ReorderFlags, null, OnReorderClick, @"Reorder") { Checked = false });
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.RemoveFlag, null, OnRemoveClick, @"Remove") { Checked = false });
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.PathClear, null, OnClearClick, @"Clear"));
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.PathFind, null, OnFindPathClick, @"Find"));
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.ForwardTrace, null, OnForwardClick, @"Forward"));
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.BackwardTrace, null, OnBackwardClick, "Backward"));
            _flagContextMenu.Items.Add(new ToolStripSeparator());
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.PathWriteFile, null, OnSaveToFile, "SaveToFile"));
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Properties.Resources.PathLoadFile, null, OnLoadFromFile, "OpenFromFile"));

            // The enabled state of each item depends on the current flags, so it is recalculated
            // every time the menu opens instead of once here.
            _flagContextMenu.Opening += FlagContextMenuOnOpening;
        }

        /// <summary>
        /// Save, Remove, Forward and Backward need at least one flag. Reorder and Find need two,
        /// because a path needs a pair of flags. For example, with one flag Find stays disabled.
        /// Clear is also enabled when no flags are left but path features are still drawn.
        /// </summary>
        private void FlagContextMenuOnOpening(object sender, CancelEventArgs cancelEventArgs)
        {
            _flagContextMenu.Items["SaveToFile"].Enabled = Flags.Count > 0;
            _flagContextMenu.Items["Remove"].Enabled = Flags.Count > 0;
            _flagContextMenu.Items["Clear"].Enabled = Flags.Count > 0 || ResultPathLayer.InternalFeatures.Count > 0;
            _flagContextMenu.Items["Reorder"].Enabled = Flags.Count > 1;
            _flagContextMenu.Items["Find"].Enabled = Flags.Count > 1;
            _flagContextMenu.Items["Forward"].Enabled = Flags.Count > 0;
            _flagContextMenu.Items["Backward"].Enabled = Flags.Count > 0;
        }

        #region Overrides of MapToolBase

        public override MapToolType ToolType => MapToolType.FlagCreate;

        #endregion

        /// <summary>
        /// Clicking the tool button only activates it. The map handlers are attached in
        /// OnActivated.
        /// </summary>
        protected override void OnClicked()
        {
            OnActivated();
        }

        /// <summary>
        /// Each handler is removed before it is added, so activating the tool again never attaches
        /// it twice and never makes one click create two flags.
        /// </summary>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            MapHook.MapClick -= MapHook_MapClick;
            MapHook.MapClick += MapHook_MapClick;

            MapHook.MouseMove -= MapHook_MouseMove;
            MapHook.MouseMove += MapHook_MouseMove;

            return true;
        }

        /// <summary>
        /// Detaches the map handlers before the base class disables the tool, so clicks after this
        /// point no longer change the flags.
        /// </summary>
        protected override void OnDisabled()
        {
            MapHook.MapClick -= MapHook_MapClick;
            MapHook.MouseMove -= MapHook_MouseMove;
            base.OnDisabled();
        }
        /// <summary>
        /// These are the hooks called when the map is clicked and there is a function that will track the mouse.
        /// <remarks>
        /// Create: Create a new flag where the map is clicked.
        /// Reorder: Rename a flag, the renaming can not be done automatically, since it can not work when the selected flag has a high name number, and a lower is selected as the new name,
        /// Remove: Can remove a flag at the map.
        /// </remarks>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // A right click only opens the mode menu at the screen position of the click. It never
            // changes flags.
            if (e.MouseButton == MapMouseButton.Right)
            {
                _flagContextMenu.Show(MapHook, new Point((int)e.ScreenX, (int)e.ScreenY));
            }
            if (e.MouseButton == MapMouseButton.Left)
            {
                // A left click picks the snapped feature nearest to the clicked world point,
                // measured in meters. Because the comparison is strict, a tie keeps the feature
                // found first.
                BaseShape pointShape = new PointShape(e.WorldX, e.WorldY);
                double minDistance = Double.MaxValue;
                ElementId muid = ElementId.Null;
                Feature minFeature = null;
                bool isFound = false;
                foreach (var snapped in Snapped)
                {
                    if (snapped.Value.GetShape().GetDistanceTo(pointShape, GeographyUnit.Meter, DistanceUnit.Meter) < minDistance)
                    {
                        // Snapped entries with an invalid key are never chosen, even when they are
                        // the closest.
                        if(snapped.Key.IsValid())
                        {
                            minDistance = snapped.Value.GetShape().GetDistanceTo(pointShape, GeographyUnit.Meter, DistanceUnit.Meter);
                            muid = snapped.Key;
                            minFeature = snapped.Value;
                            isFound = true;
                        }
                    }
                }
                // If no valid snapped feature exists, the click is ignored in every mode.
                if (!isFound)
                    return;
                switch (FlagOption)
                {
                    case FlagOptionEnum.NewFlag:
                        // The flag key comes from GetNextFlagNumber, and the value is the element
                        // id of the snapped feature.
                        Flags.Add(GetNextFlagNumber(), muid);
                        // A drawn flag feature is added only when the layer does not already hold
                        // one with this feature id. Two flags on the same element therefore share
                        // a single drawn marker.
                        if (minFeature != null && !ResultFlagLayer.InternalFeatures.Contains(minFeature.Id))
                        {
                            // The label is the number of drawn flag features plus one, so with
                            // three markers on the map the new label is 4. It comes from the layer
                            // count, not from the flag key.
                            var number = ResultFlagLayer.InternalFeatures.Count + 1;
                            var featureAttribute = new Dictionary<string, string>() { { Properties.Resources.IdFlagNumber, number.ToString(CultureInfo.InvariantCulture) } };
                            var flagFeature = new Feature(minFeature.GetShape(), featureAttribute)
                            {
                                Id = minFeature.Id // To prevent duplicating when clicking two flags in the same edge
                            };
                            ResultFlagLayer.InternalFeatures.Add(flagFeature.Id, flagFeature);
                        }
                        MapHook.Refresh(ResultFlagOverlay);
                        break;
                    case FlagOptionEnum.RemoveFlag:
                        // Finds the flag key for the clicked element. Zero means not found,
                        // because the numbering in this class starts at 1. If several flags point
                        // at the same element, the last match is used.
                        int key = 0;
                        foreach (var flag in Flags)
                        {
                            if (flag.Value.Id == muid.Id)
                            {
                                key = flag.Key;
                            }
                        }
                        if (key == 0)
                            return;
                        // Removes both the flag entry and its drawn feature, so the two
                        // collections stay in step.
                        Flags.Remove(key);
                        ResultFlagLayer.InternalFeatures.Remove(minFeature.Id);
                        // Closes the gap left in the numbering. For example, with flags 1 to 4 and
                        // flag 2 removed, flag 3 becomes 2 and flag 4 becomes 3. The loop stops at
                        // the first missing key. Adding i-1 before removing i works because key
                        // i-1 was freed in the previous step.
                        for (int i = key + 1; Flags.ContainsKey(i); i++)
                        {
                            // Relabels the drawn feature of the moved flag so its visible number
                            // matches its new key.
                            ResultFlagLayer.InternalFeatures[Flags[i].Id].ColumnValues[Properties.Resources.IdFlagNumber] = (i - 1).ToString(CultureInfo.InvariantCulture);
                            Flags.Add(i - 1, Flags[i]);
                            Flags.Remove(i);
                        }
                        MapHook.Refresh(ResultFlagOverlay);
                        break;
                    case FlagOptionEnum.ReorderFlag:
                        // The dialog receives the current flag element ids and the clicked
                        // element. If the user cancels, the flags are left unchanged.
                        var form = new FlagOrderForm();
                        form.Muids = GetMuids();
                        form.CurrentMuid = muid.Id;
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // Rebuilds Flags from scratch in the order the dialog returns,
                            // numbered from 1. Each drawn feature is relabelled with its new
                            // position.
                            Flags.Clear();
                            int j = 1;
                            foreach (var orderedMuid in form.Muids)
                            {
                                Flags.Add(j, new ElementId(orderedMuid, 0));
                                ResultFlagLayer.InternalFeatures[orderedMuid].ColumnValues[Properties.Resources.IdFlagNumber] = (j).ToString(CultureInfo.InvariantCulture);
                                j++;
                            }
                            MapHook.Refresh(ResultFlagOverlay);
                        }
                        // The form is disposed whether or not the dialog returned OK.
                        form.Dispose();
                        break;
                }
            }
        }

        /// <summary>
        /// Switches to reorder mode and keeps exactly one of the three mode items checked.
        /// </summary>
        private void OnReorderClick(object sender, EventArgs eventArgs)
        {
            FlagOption = FlagOptionEnum.ReorderFlag;
            ((ToolStripMenuItem)_flagContextMenu.Items["Reorder"]).Checked = true;
            ((ToolStripMenuItem)_flagContextMenu.Items["Create"]).Checked = false;
            ((ToolStripMenuItem)_flagContextMenu.Items["Remove"]).Checked = false;
        }

        /// <summary>
        /// Switches to remove mode and keeps exactly one of the three mode items checked.
        /// </summary>
        private void OnRemoveClick(object sender, EventArgs eventArgs)
        {
            FlagOption = FlagOptionEnum.RemoveFlag;
            ((ToolStripMenuItem)_flagContextMenu.Items["Reorder"]).Checked = false;
            ((ToolStripMenuItem)_flagContextMenu.Items["Create"]).Checked = false;
            ((ToolStripMenuItem)_flagContextMenu.Items["Remove"]).Checked = true;
        }

        /// <summary>
        /// Switches back to creating flags and keeps exactly one of the three mode items checked.
        /// </summary>
        private void OnCreateClick(object sender, EventArgs eventArgs)
        {
            FlagOption = FlagOptionEnum.NewFlag;
            ((ToolStripMenuItem)_flagContextMenu.Items["Reorder"]).Checked = false;
            ((ToolStripMenuItem)_flagContextMenu.Items["Create"]).Checked = true;
            ((ToolStripMenuItem)_flagContextMenu.Items["Remove"]).Checked = false;
        }

        /// <summary>
        /// Clears the flags, their markers and any drawn path together, but only when a flag
        /// overlay exists.
        /// </summary>
        private void OnClearClick(object sender, EventArgs eventArgs)
        {
            if (ResultFlagOverlay != null)
            {
                Flags.Clear();
                ResultFlagLayer.InternalFeatures.Clear();
                ResultPathLayer.InternalFeatures.Clear();
                MapHook.Refresh(ResultFlagOverlay);
            }
        }

        /// <summary>
        /// Builds an edge-to-edge connectivity graph from every overlay of Network, Reach, Branch,
        /// Link or Junction type. Each feature's Tag dictionary must hold an "ID" and may hold
        /// "FromNodeID" and "ToNodeID". Item IDs must be unique across all these tables, and
        /// overlay names must be unique too, because both are inserted with Add.
        /// </summary>
        public Dictionary<string, IConnections> GetConnectivity(string[] connectivityTables = null)
        {
            // collecting the elements
            var tables = new Dictionary<string, InMemoryFeatureLayer>();
            foreach (var overlay in MapHook.Overlays)
            {
                var resultOverlay = overlay as ResultFeatureOverlay;
                if (resultOverlay != null)
                {
                    if (resultOverlay.ItemType == NetElementType.Network ||
                                               resultOverlay.ItemType == NetElementType.Reach ||
                                               resultOverlay.ItemType == NetElementType.Branch ||
                                               resultOverlay.ItemType == NetElementType.Link ||
                                               resultOverlay.ItemType == NetElementType.Junction)
                    {
                        tables.Add(resultOverlay.Name, resultOverlay.Baselayer);
                    }
                }
            }
            // fetch information from the elements
            var collection = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            var inLinks = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            // Per edge, stores its well-known binary geometry and the name of its source overlay.
            // OnFindPathClick and the trace handlers later use that name to find the overlay
            // again.
            var netHeaders = new Dictionary<string, Tuple<byte[], string>>(StringComparer.Ordinal); // store byte[] for speed and to use GWKB.GetShape
            var netNodesMUIDS = new Dictionary<string, Tuple<string, string>>(StringComparer.Ordinal);
            foreach (var tableName in tables)
            {
                foreach (var item in tableName.Value.InternalFeatures)
                {
                    var tag = item.Tag as Dictionary<string, object>;
                    // Every feature is expected to carry an ID in its tag.
                    var itemId = tag["ID"].ToString(); // assume always there is one
                    // A missing from-node or to-node becomes an empty string. That end of the edge
                    // is then left out of the node maps below.
                    var upstreamNodeMuid = tag.ContainsKey("FromNodeID") ? tag["FromNodeID"].ToString() : "";
                    var downstreamNodeMuid = tag.ContainsKey("ToNodeID") ? tag["ToNodeID"].ToString() : "";
                    netHeaders.Add(itemId, new Tuple<byte[], string>(item.GetWellKnownBinary(), tableName.Key));
                    netNodesMUIDS.Add(itemId, new Tuple<string, string>(upstreamNodeMuid, downstreamNodeMuid));
                    // inLinks maps a node to the edges that start at it, because the node is their
                    // upstream end.
                    if (!String.IsNullOrEmpty(upstreamNodeMuid))
                    {
                        if (inLinks.ContainsKey(upstreamNodeMuid))
                        {
                            inLinks[upstreamNodeMuid].Add(itemId);
                        }
                        else
                        {
                            inLinks.Add(upstreamNodeMuid, new List<string>() { itemId });
                        }
                    }
                    // adding the list of edges where this reach node is downstream node
                    if (!String.IsNullOrEmpty(downstreamNodeMuid))
                    {
                        // collection maps a node to the edges that end at it, because the node is
                        // their downstream end.
                        if (collection.ContainsKey(downstreamNodeMuid))
                        {
                            collection[downstreamNodeMuid].Add(itemId);
                        }
                        else
                        {
                            collection.Add(downstreamNodeMuid, new List<string>() { itemId });
                        }
                    }
                }
            }
            // adding it to a collection of IConnections
            var connections = new Dictionary<string, IConnections>(StringComparer.Ordinal);
            // First pass, over edges ending at each node. An edge's downstream links are the edges
            // starting at its end node plus the other edges ending there. Example: with A (n1 to
            // n2), B (n2 to n3) and C (n4 to n2), A gets B and C, and C gets B and A.
            foreach (var pair in collection)
            {
                var inode = pair.Key;
                // for each objectid
                foreach (var item in pair.Value)
                {

                    // Each edge gets one Connections object, created by whichever pass meets it
                    // first. The other pass then adds to that same object.
                    if (!connections.ContainsKey(item))
                    {
                        var connection = new Connections()
                        {
                            DownstreamLinks = new List<string>(),
                            UpstreamLinks = new List<string>(),
                            WKB = netHeaders[item].Item1,
                            UpstreamNodeMUID = netNodesMUIDS[item].Item1,
                            DownstreamNodeMUID = netNodesMUIDS[item].Item2,
                            TableName = netHeaders[item].Item2
                        };
                        connections.Add(item, connection);
                    }
                    // downstream objects for this object is the out links of the same node
                    if (inLinks.ContainsKey(inode))
                    {
                        foreach (var val in inLinks[inode])
                        {
                            connections[item].DownstreamLinks.Add(val);
                        }
                    }
                    // downstream objects for this object is also the in links of the same node
                    foreach (var val in pair.Value)
                    {
                        if (val != item) // make sure not to add itself
                            connections[item].DownstreamLinks.Add(val);
                    }
                }
            }
            // Second pass, over edges starting at each node. An edge's upstream links are the
            // edges ending at its start node plus the other edges starting there. In the example
            // above, B gets A and C. An edge with neither node set is never added to the result.
            foreach (var pair in inLinks)
            {
                var onode = pair.Key;
                // for each objectid
                foreach (var item in pair.Value)
                {

                    if (!connections.ContainsKey(item))
                    {
                        var connection = new Connections()
                        {
                            DownstreamLinks = new List<string>(),
                            UpstreamLinks = new List<string>(),
                            WKB = netHeaders[item].Item1,
                            UpstreamNodeMUID = netNodesMUIDS[item].Item1,
                            DownstreamNodeMUID = netNodesMUIDS[item].Item2,
                            TableName = netHeaders[item].Item2
                        };
                        connections.Add(item, connection);
                    }
                    // upstream objects for this object is the in links of the same node
                    if (collection.ContainsKey(onode))
                    {
                        foreach (var val in collection[onode])
                        {
                            connections[item].UpstreamLinks.Add(val);
                        }
                    }

                    // upstream objects for this object is also the out links of the same node
                    foreach (var val in pair.Value)
                    {
                        if (val != item) // make sure not to add itself
                            connections[item].UpstreamLinks.Add(val);
                    }

                }
            }

            return connections;
        }

        /// <summary>
        /// Runs a Dijkstra search for each consecutive pair of flags and concatenates the edges
        /// that come back. With flags a, b and c, the searches are (b, a) and then (c, b), always
        /// from the later flag to the earlier one. A segment that returns null adds nothing.
        /// </summary>
        public List<EdgeInShortestPath> GetShortestPath(List<string> nodeMUIDs)
        {

            var connections = GetConnectivity();

            var dijkstra = new Dijkstra();
            var paths = new List<EdgeInShortestPath>();
            for (int i = 1; i < nodeMUIDs.Count; i++)
            {
                var path = dijkstra.ShortestPath(nodeMUIDs[i], nodeMUIDs[i - 1], connections);

                if (path != null)
                    paths.AddRange(path);
            }
            return paths;
        }
        /// <summary>
        /// Hook to find path, it finds it by moving from flag to flag.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnFindPathClick(object sender, EventArgs eventArgs)
        {
            // Removes any previous path or trace before drawing the new result.
            ResultPathLayer.InternalFeatures.Clear();
            var paths = GetShortestPath(GetMuids());
            foreach (var path in paths)
            {
                ResultFeatureOverlay pathOverlay = null;
                // Finds the overlay whose name matches the table name recorded for the edge in
                // GetConnectivity.
                foreach (var overlay in MapHook.Overlays)
                {
                    pathOverlay = overlay as ResultFeatureOverlay;
                    if (pathOverlay != null && pathOverlay.Name == path.TableName)
                        break;
                }
                var f = pathOverlay.Baselayer.InternalFeatures[path.EdgeMUID];
                // An edge shared by several segments is drawn only once, because the path layer is
                // keyed by edge id.
                if (!ResultPathLayer.InternalFeatures.Contains(path.EdgeMUID))
                {
                    ResultPathLayer.InternalFeatures.Add(path.EdgeMUID, new Feature(f.GetShape()));
                }
            }
            MapHook.Refresh(ResultFlagOverlay);
        }

        /// <summary>
        /// Shows the flow tracing dialog and classifies edges by averaged result values at the
        /// chosen time step. It returns null if the dialog is cancelled. Each series id is split on
        /// semicolons: field 1 is matched against the chosen quantity, field 3 is "Link" or "Node",
        /// and field 4 is the element id.
        /// </summary>
        private Dictionary<string, bool> GetResultMapping(Dictionary<string, IConnections> connections)
        {
            var flowTracingForm = new FlowTracingForm();
            if (flowTracingForm.ShowDialog() == DialogResult.OK)
            {
                var dataset = ResultContainer.Instance.ResultFiles[flowTracingForm.FileNameIndex].Datasource.ResultDataset;
                var dateTimeSelected = dataset.GetDateTimes()[flowTracingForm.TimeStepIndex];
                var ids = dataset.TsDataService.GetIds();
                var sums = new Dictionary<string, double>();
                var counts = new Dictionary<string, int>();
                var result = new Dictionary<string, bool>();
                foreach (var id in ids)
                {
                    var items = id.Split(";".ToCharArray());
                    // A link value is added to that link's own sum. A missing value counts as 0
                    // but still adds to the count.
                    if (items[1] == flowTracingForm.DataType.Q.EumQuantity.Item.ToString() && items[3] == "Link")
                    {
                        var dataPoint = dataset.TsDataService.GetValue(id, dateTimeSelected);
                        if (sums.ContainsKey(items[4]))
                        {
                            sums[items[4]] = sums[items[4]] + (dataPoint.Value ?? 0);
                            counts[items[4]] = counts[items[4]] + 1;
                        }
                        else
                        {
                            sums.Add(items[4], (dataPoint.Value ?? 0));
                            counts.Add(items[4], 1);
                        }
                    }
                    else if (items[1] == flowTracingForm.DataType.Q.EumQuantity.Item.ToString() && items[3] == "Node")
                    {
                        // A node value is added to every edge whose upstream or downstream node is
                        // that node, so one node can feed several edges.
                        var dataPoint = dataset.TsDataService.GetValue(id, dateTimeSelected);
                        foreach (var obj in connections.Keys)
                        {
                            if (connections[obj].UpstreamNodeMUID == items[4] || connections[obj].DownstreamNodeMUID == items[4])
                            {

                                if (sums.ContainsKey(obj))
                                {
                                    sums[obj] = sums[obj] + (dataPoint.Value ?? 0);
                                    counts[obj] = counts[obj] + 1;
                                }
                                else
                                {
                                    sums.Add(obj, (dataPoint.Value ?? 0));
                                    counts.Add(obj, 1);
                                }
                            }
                        }

                    }
                }

                // Averages each sum and marks the edge true when the average is strictly above the
                // threshold. Example: link value 2 and end-node values 4 and 6 give an average of
                // 4, which is true for a threshold of 3. Edges with no values at all do not appear
                // in the result.
                foreach (var obj in counts.Keys)
                {
                    sums[obj] = sums[obj] / counts[obj];
                    result.Add(obj, sums[obj] > flowTracingForm.Threshold);
                }
                flowTracingForm.Dispose();
                return result;
            }
            else
            {
                flowTracingForm.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Hook to back trace, it finds the BackWardTrace by moving from flag to flag.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackwardClick(object sender, EventArgs e)
        {
            // Clears the old drawing, builds the connectivity graph, reads the flags and asks for
            // the result mapping. The mapping is passed to the trace as is, so it can be null if
            // the dialog was cancelled.
            ResultPathLayer.InternalFeatures.Clear();
            Dictionary<string, IConnections> connections = GetConnectivity();
            List<string> muids = GetMuids();
            Dictionary<string, bool> mapping = GetResultMapping(connections);
            BackwardTracing backwardTrace = new BackwardTracing();
            List<EdgeInShortestPath> paths = backwardTrace.Trace(muids, connections, mapping);
            foreach (var path in paths)
            {
                ResultFeatureOverlay pathOverlay = null;
                foreach (var overlay in MapHook.Overlays)
                {
                    pathOverlay = overlay as ResultFeatureOverlay;
                    if (pathOverlay != null && pathOverlay.Name == path.TableName)
                        break;
                }
                var f = pathOverlay.Baselayer.InternalFeatures[path.EdgeMUID];
                if (!ResultPathLayer.InternalFeatures.Contains(path.EdgeMUID))
                {
                    ResultPathLayer.InternalFeatures.Add(path.EdgeMUID, new Feature(f.GetShape()));
                }
            }
            MapHook.Refresh(ResultFlagOverlay);
        }

        /// <summary>
        /// Hook to forward trace, it finds the forward trace by moving from flag to flag.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnForwardClick(object sender, EventArgs e)
        {
            // Same flow as the backward trace, except that the result mapping is requested before
            // the flags are read.
            ResultPathLayer.InternalFeatures.Clear();
            Dictionary<string, IConnections> connections = GetConnectivity();
            var mapping = GetResultMapping(connections);
            List<string> muids = GetMuids();
            ForwardTracing forwardTracing = new ForwardTracing();
            List<EdgeInShortestPath> paths = forwardTracing.Trace(muids, connections, mapping);
            foreach (var path in paths)
            {
                ResultFeatureOverlay pathOverlay = null;
                foreach (var overlay in MapHook.Overlays)
                {
                    pathOverlay = overlay as ResultFeatureOverlay;
                    if (pathOverlay != null && pathOverlay.Name == path.TableName)
                        break;
                }
                var f = pathOverlay.Baselayer.InternalFeatures[path.EdgeMUID];
                if (!ResultPathLayer.InternalFeatures.Contains(path.EdgeMUID))
                {
                    ResultPathLayer.InternalFeatures.Add(path.EdgeMUID, new Feature(f.GetShape()));
                }
            }
            MapHook.Refresh(ResultFlagOverlay);
        }

        #region FlagWriteFile

        private void OnSaveToFile(object sender, EventArgs eventArgs)
        {
            // Writes a FlagSet section with a Count keyword and one FlagN keyword per flag, each
            // holding "msm_Node" and the element id. Flags are numbered 1 to n in the order Flags
            // enumerates, regardless of their keys.
            var fileDialog = new SaveFileDialog
            {
                Filter = Properties.Resources.PathFileFilter,
                FilterIndex = 1,
                RestoreDirectory = false,
                Title = Properties.Resources.PathWriteFile
            };
            // Nothing is written if the user cancels the dialog.
            if (fileDialog.ShowDialog() != DialogResult.OK) return;

            var pfs = new PFSBuilder();
            pfs.AddTarget(@"FlagSet");
            pfs.AddKeywordValues(@"Count", Flags.Count);
            var flagId = 1;
            foreach (var flag in Flags)
            {
                pfs.AddKeywordValues(@"Flag" + flagId, "msm_Node", flag.Value.Id);
                flagId++;
            }
            pfs.EndSection();

            pfs.Write(fileDialog.FileName);
        }

        private void OnLoadFromFile(object sender, EventArgs eventArgs)
        {
            // Loads a FlagSet section written by OnSaveToFile. A missing section, or a map without
            // a Node overlay, leaves the current flags unchanged.
            var fileDialog = new OpenFileDialog
            {
                Filter = Properties.Resources.PathFileFilter,
                FilterIndex = 1,
                RestoreDirectory = false,
                Title = Properties.Resources.PathLoadFile
            };

            if (fileDialog.ShowDialog() != DialogResult.OK) return;

            var pfs = new PFSFile(fileDialog.FileName);
            var section = pfs.GetTarget("FlagSet");

            if (section == null) return;

            ResultFeatureOverlay nodeOverlay = null;
            // If several Node overlays exist, the last one in overlay order is used to resolve
            // node ids.
            foreach (var overlay in MapHook.Overlays)
            {
                var pathOverlay = overlay as ResultFeatureOverlay;
                if (pathOverlay != null && pathOverlay.ItemType == NetElementType.Node)
                {
                    nodeOverlay = pathOverlay;
                }
            }

            if (nodeOverlay == null)
            {
                return;
            }

            var network = nodeOverlay.Baselayer;

            // Existing flags, markers and path are cleared only after the file and node overlay
            // have been checked. Because of that, a failed load returns early without losing them.
            Flags.Clear();
            ResultFlagLayer.InternalFeatures.Clear();
            ResultPathLayer.InternalFeatures.Clear();

            // Reads Count and then keywords Flag1 to FlagCount. Every one of them must exist, and
            // each node id must exist in the node layer, because both lookups are indexed
            // directly.
            var count = section.GetKeyword("Count").GetParameter(1).ToInt();
            for (int i = 1; i <= count; i++)
            {
                var token = "Flag" + i;
                var type = section.GetKeyword(token).GetParameter(1).ToString();
                var node = section.GetKeyword(token).GetParameter(2).ToString();
                
                // Flag numbers come from the keyword index in the file. Each marker is labelled
                // with that same number and keyed by the node feature's id, so Remove and Reorder
                // can find it later.
                Flags.Add(i, new ElementId(node, 0));

                var featureAttribute = new Dictionary<string, string>() { { Properties.Resources.IdFlagNumber, i.ToString(CultureInfo.InvariantCulture) } };
                var f = network.InternalFeatures[node];
                var flagFeature = new Feature(f.GetShape(), featureAttribute) { Id = f.Id };

                ResultFlagLayer.InternalFeatures.Add(flagFeature.Id, flagFeature);
            }

            MapHook.Refresh(ResultFlagOverlay);
        }

        #endregion
    }
}
