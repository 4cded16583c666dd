using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    /// <summary>
    /// Collection of results file.
    /// </summary>
    public class ResultFileList : List<ResultFile>
    {
        /// <summary>
        /// Check if a result file in collection
        /// </summary>
        /// <param name="fileSourceId"></param>
        /// <returns></returns>
        public bool ContainsResultFile(System.Guid fileSourceId) => this.Any(rf => rf.SourceNodeID == fileSourceId);
        /// <summary>
        /// Get a result file by source id
        /// </summary>
        /// <param name="fileSourceId"></param>
        /// <returns></returns>
        public ResultFile GetResultFile(System.Guid fileSourceId) => this.FirstOrDefault(rf => rf.SourceNodeID == fileSourceId);
        /// <summary>
        /// Get  collection by result file path. There may be more result file with same path, because a source node may be
        /// copied to more instance
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public IList<ResultFile> GetResultFile(string filePath) => this.Where(rf => rf.ResultFilePath == filePath).ToList();
        /// <summary>
        /// Get first result file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public ResultFile FirstOrDefault(string filePath) => this.FirstOrDefault(rf => rf.ResultFilePath == filePath);
    }

    /// <summary>
    /// Wrapper of result file's information, which it presents in map tree.
    /// </summary>
    public class ResultFile
    {
        public const char SSpliter = ';';

        /// <summary>
        /// Result file path
        /// </summary>
        public string ResultFilePath { get; set; }

        /// <summary>
        /// Result file properties.
        /// </summary>
        public TsFileProperties FileProperties;

        /// <summary>
        /// Visible in map.
        /// </summary>
        [System.Obsolete]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Indicate which instance in result file manager
        /// </summary>
        public System.Guid SourceNodeID;

        /// <summary>
        /// Result data source
        /// </summary>
        public LANNOLOR.Chart.Map.ResultMapViewThinkgeo.ResultDataSource.BaseResultSource Datasource { get; set; }


        /// <summary>
        /// If result move up or down in treeview, overlays under ResultMap control should be move accordingly
        /// </summary>
        /// <param name="overlays"></param>
        /// <param name="isMoveUp"></param>
        /// <param name="withinType"></param>
        /// <returns></returns>
        public bool MoveOverlays(GeoCollection<Overlay> overlays, bool isMoveUp, bool withinType)
        {
            var cnt = overlays.Count;
            int iMove = 0, start = -1, end = -1;
            string eName = null; //Element name
            string lType = null; // Layer type
            string exLType = null;
            // Moving up scans from index 0 and moving down scans from the last index. So start is
            // the first overlay of this file met in the scan direction, and end is the first
            // foreign overlay after it.
            for (int i = 0; i < cnt; i++)
            {
                int ix;
                if (isMoveUp)
                {
                    ix = i; //0->cnt-1
                }
                else
                {
                    ix = cnt - 1 - i; // cnt-1->0
                }

                var name = overlays[ix].Name;
                // Overlay names are split on SSpliter. Field 0 is compared with ResultFilePath and
                // field 2 is taken as the layer type, so any name read here needs at least three
                // fields or the indexing throws.
                var sp = name.Split(SSpliter);
                // Later overlays of this same file are passed over without being counted.
                if (sp[0] == ResultFilePath)
                {
                    if (start < 0)
                    {
                        start = ix;
                        lType = sp[2];
                    }
                }
                else if (start >= 0) // Found the start postion(idx)
                {
                    if (null == eName)
                    {
                        end = ix;
                        eName = sp[0];
                    }
                    else if (withinType && (!lType.Equals(sp[2]) || !eName.Equals(sp[0])))
                    {
                        break; // sp element, not same layer and element name if only move within type
                    }

                    // In overall mode, neighbours of this file's layer type are counted until
                    // another type appears. That type is recorded, and counting stops at the next
                    // overlay of any other type.
                    if (null == exLType && sp[2] != lType)
                    {
                        exLType = sp[2];//Exclusive Type
                    }
                    else if (!withinType && null != exLType && exLType != sp[2])
                    {
                        break; // not ex element type, when move overall
                    }

                    iMove++;
                }
            }

            // When no overlay of this file is found, or nothing follows it, the collection is left
            // unchanged and false is returned.
            if (iMove > 0) //If exist gap with real layer, compare count before
            {
                var oper = isMoveUp ? 1 : -1; //up:+1; Down:-1

                // Each pass over an index between end and start makes iMove single-step moves. For
                // example, moving up with start=2, end=4 and iMove=2 moves at 3,4 and then at 2,3,
                // which is four moves in total. This assumes the file's overlays run contiguously
                // from start to end.
                for (int ix = end; ix != start; ix = ix - oper)
                {
                    for (int j = 0; j < iMove; j++)
                    {
                        // With oper=+1 this is ix-1+j; with oper=-1 it is ix+1-j. Each neighbour
                        // step shifts the window by one slot.
                        int adjix = ix - oper + oper * j;
                        if (isMoveUp) overlays.MoveUp(adjix);
                        else overlays.MoveDown(adjix);
                    }
                }

                return true;
            }

            return false;
        }

    }

    /// <summary>
    /// List of result layers.
    /// </summary>
    public class ResultLayerList : List<ResultLayer>
    {
        /// <summary>
        /// Check if a result layer in list by ID
        /// </summary>
        /// <param name="layerId"></param>
        /// <returns></returns>
        public bool Contains(System.Guid layerId) => this.Any(l => l.LayerId.Equals(layerId));

        /// <summary>
        /// Get a result layer by id
        /// </summary>
        /// <param name="layerId"></param>
        /// <returns></returns>
        public ResultLayer GetResultLayer(System.Guid layerId) => this.FirstOrDefault(l => l.LayerId.Equals(layerId));

        /// <summary>
        /// Check if a same layer contents
        /// </summary>
        /// <param name="rLayer"></param>
        /// <returns></returns>
        public bool ContainsActualSame(ResultLayer rLayer) => null != GetSameLayer(rLayer);

        /// <summary>
        /// Get a same layer for rLayer
        /// </summary>
        /// <param name="rLayer"></param>
        /// <returns></returns>
        public ResultLayer GetSameLayer(ResultLayer rLayer) => this.FirstOrDefault(l =>
            l.SourceFileId == rLayer.SourceFileId && l.LayerType == rLayer.LayerType &&
            l.QType.Equals(rLayer.QType) && l.Mode == rLayer.Mode);

        /// <summary>
        /// Remove all layer from the source file
        /// </summary>
        /// <param name="fileId"></param>
        public void RemoveByFile(System.Guid fileId)
        {
            // The ToList snapshot is needed because removing from the list while the Where query
            // enumerates it would throw.
            foreach (var lay in this.Where(lay => lay.SourceFileId == fileId).ToList())
            {
                this.Remove(lay);
            }
        }

        /// <summary>
        /// Add a layer to list
        /// If the same layer exists, the existing layer is moved to the end instead
        /// </summary>
        /// <param name="layer"></param>
        public void AddLayer(ResultLayer layer)
        {
            var rlayer = GetSameLayer(layer);
            if (rlayer != null)
            {
                Remove(rlayer);
            }

            // When a matching layer exists, the existing instance is re-added at the end and the
            // passed layer is dropped. The list therefore keeps the old LayerId and style.
            Add(rlayer ?? layer);
        }
    }

    /// <summary>
    /// Result layer information, a layer may be visible or not. Or hovered by mouse
    /// </summary>
    public class ResultLayer
    {

        /// <summary>
        /// Symbol classify type.
        /// </summary>
        public enum SymbolClassifiedType
        {
            GraduatedColor,
            GraduatedSize
        }

        private string _title;

        /// <summary>
        /// Quantity type of the result layer.
        /// </summary>
        public IQuantity QType { get; }

        /// <summary>
        /// Classify params of the layer.
        /// </summary>
        public ClassBreakStyle ClassifiedStyle { get; set; }

        /// <summary>
        /// Result layer data mode. Max/Min/Current/Average
        /// </summary>
        public LayerDataMode Mode { get; set; }

        /// <summary>
        /// The file collection instance Id
        /// </summary>
        public System.Guid SourceFileId { get; set; }

        /// <summary>
        /// Layer ID.
        /// </summary>
        public System.Guid LayerId { get; }

        /// <summary>
        /// Layer network element type.
        /// </summary>
        public NetElementType LayerType { get; }

        /// <summary>
        /// Layer ts-item set
        /// </summary>
        public TsItemSet ItemSet { get; private set; }

        /// <summary>
        /// Min value.
        /// </summary>
        public double ValueMin { get; set; }

        /// <summary>
        /// Max value.
        /// </summary>
        public double ValueMax { get; set; }


        /// <summary>
        /// Classify type .
        /// </summary>
        public SymbolClassifiedType SymbologyType { get; set; }

        /// <summary>
        /// Title of result layer
        /// </summary>
        public string Title
        {
            // If no title is set, or null is set, the title is derived from ItemSet and Mode. That
            // requires ItemSet, which only Create assigns.
            get => _title ?? $"{ItemSet.Description}{StatisticTypeEx.GetStatisticAppedix(this.Mode)}";
            set => _title = value;
        }

        /// <summary>
        /// Alias of the layer
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Visible of layer.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Whether it is valid ts-item
        /// </summary>
        public bool IsValid => LayerType != NetElementType.Undefined;

        /// <summary>
        /// Create result layer from item set and a source file
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="dType"></param>
        /// <param name="classNumber"></param>
        /// <returns></returns>
        public static ResultLayer Create(System.Guid fileId, TsItemSet dType, int classNumber = 0)
        {
            var nType = dType.NetType;
            var q = dType.Q;
            return new ResultLayer(fileId, q, nType, classNumber)
            {
                ItemSet = dType
            };
        }

        /// <inheritdoc />
        private ResultLayer(System.Guid fileId, IQuantity q, NetElementType nt, int classNumber = 0)
        {
            // Any classNumber below 3, including the default 0, falls back to the settings value.
            var classNum = classNumber >= 3 ? classNumber : Settings.Default.ResultBreaksNumber; // default 10 classes
            Visible = true;
            LayerId = System.Guid.NewGuid();
            SourceFileId = fileId;
            QType = q;
            LayerType = nt;
            Mode = LayerDataMode.Current;
            SymbologyType = SymbolClassifiedType.GraduatedColor;
            // LayerType must be assigned before this call, because the break styles are chosen by
            // element type.
            CreateDefaultClassBreakStyle(classNum);
        }


        protected ClassBreakStyle CreateDefaultClassBreakStyle(int classNumber)
        {
            ClassBreakStyle style = new ClassBreakStyle();
            // A random bright base colour gives each new layer a different palette, so the default
            // colours are not repeatable.
            var colors = GeoColor.GetColorsInQualityFamily(GeoColor.GetRandomGeoColor(RandomColorType.Bright),
                classNumber);
            for (int i = 0; i < classNumber; i++)
            {
                ClassBreak cb = new ClassBreak();
                switch (LayerType)
                {
                    case NetElementType.Reach:
                    case NetElementType.HeadRace:
                    case NetElementType.Spillway:
                    case NetElementType.Orifice:
                    case NetElementType.Weir:
                        cb.DefaultLineStyle = new LineStyle(new GeoPen(colors[i], 3));

                        break;
                    case NetElementType.Node:
                        cb.DefaultPointStyle = new PointStyle(PointSymbolType.Circle,
                            new GeoSolidBrush(colors[i]), 9);
                        break;
                    // Element types not listed here still get a ClassBreak, but with no default
                    // style.
                    case NetElementType.Catchment:
                        cb.DefaultAreaStyle = new AreaStyle(new GeoSolidBrush(colors[i]));
                        break;
                }

                style.ClassBreaks.Add(cb);
            }

            ClassifiedStyle = style;

            return style;
        }

        /// <summary>
        /// Unlike GetSameLayer, this ignores SourceFileId and LayerType.
        /// </summary>
        public bool HasSameContent(ResultLayer rlayer)
        {
            return QType.Equals(rlayer.QType) && Mode.Equals(rlayer.Mode);
        }

        public void SetMode(string mode)
        {
            Mode = LayerModeName.GetLayerMode(mode);
        }


        /// <summary>
        /// Equally divide result values by number of breaks.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetupBreaksValue(double min, double max)
        {
            
            var breaks = ClassifiedStyle;
            // Without a style, ValueMin and ValueMax are left unchanged too.
            if (breaks==null)
            {
                return;
            }
            ValueMax = max;
            ValueMin = min;
            var breaksCollect = breaks.ClassBreaks;
            for (var i = 0; i < breaksCollect.Count; i++)
            {
                // Break i starts at min + i*(max-min)/count. For example, min 0, max 100 and 10
                // breaks give 0,10,...,90, so max itself is never a break value. With no breaks
                // nothing is written.
                breaksCollect[i].Value = min + i * (max - min) / breaksCollect.Count;
            }
        }
    }
}
