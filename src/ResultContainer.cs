using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.ResultDataSource;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    /// <summary>
    /// Holds the result files loaded in the map and the base layers built from them.
    /// </summary>
    public class ResultContainer
    {
        public static ResultContainer Instance { get; } = new ResultContainer();

        public ResultFileList ResultFiles { get; } = new ResultFileList();

        public ResultFeatureClassBaseLayersList ResultFeatureLayers { get; } = new ResultFeatureClassBaseLayersList();

        /// <summary>
        /// Opens the file's dataset and builds its base layers, once per source id.
        /// </summary>
        public void LoadResultData(TsFileProperties fProperties, Guid sourceId)
        {
            // Loading is idempotent per source id; a second call with the same id does nothing.
            if (ResultFiles.ContainsResultFile(sourceId))
            {
                return;
            }

            var rFile = new ResultFile
            {
                SourceNodeID = sourceId,
                ResultFilePath = fProperties.FilePath,
                FileProperties = fProperties,
                Datasource = BaseResultSource.Create(ResultDataset.Open(fProperties.FilePath))
            };
            // The file is added before its GIS is loaded, so it is already listed while the base
            // layers are built.
            ResultFiles.Add(rFile);
            rFile.Datasource.LoadBaseGis(sourceId, ResultFeatureLayers);
        }

        /// <summary>
        /// Forgets the file and the base layers no other file shares.
        /// </summary>
        public void RemoveResultFile(Guid sourceId)
        {
            // Base layers can be shared by several files, so a layer set is removed only when no
            // file refers to it any more.
            ResultFiles.RemoveAll(rf => rf.SourceNodeID == sourceId);
            foreach (var layers in ResultFeatureLayers)
            {
                layers.SharedResultFiles.Remove(sourceId);
            }
            ResultFeatureLayers.RemoveAll(layers => layers.SharedResultFiles.Count < 1);
        }

        /// <summary>
        /// Re-opens the datasets of the given files.
        /// </summary>
        public void ReloadData(IList<TsFileProperties> tsFileList)
        {
            // Every loaded file with a matching path gets a freshly opened dataset, and files with
            // other paths are left untouched.
            foreach (var fProperties in tsFileList)
            {
                foreach (var rFile in ResultFiles.GetResultFile(fProperties.FilePath))
                {
                    rFile.Datasource.ResetUnderlyingDataset(ResultDataset.Open(fProperties.FilePath));
                }
            }
        }
    }

    /// <summary>
    /// The base layers of all loaded result files, one set per file and element type.
    /// </summary>
    public class ResultFeatureClassBaseLayersList : List<ResultFeatureClassBaseLayers>
    {
        /// <summary>
        /// Returns the set for this element type that already lists the file, or creates and adds
        /// one for it.
        /// </summary>
        public ResultFeatureClassBaseLayers GetOrCreateBaseLayers(Guid fileId, NetElementType nType)
        {
            var layers = this.FirstOrDefault(l => l.NetType == nType && l.SharedResultFiles.Contains(fileId));
            if (layers == null)
            {
                layers = new ResultFeatureClassBaseLayers(fileId, nType);
                Add(layers);
            }
            return layers;
        }

        public IList<ResultFeatureClassBaseLayers> GetResultFeatureClassBaseLayersList(Guid sourceId)
        {
            return this.Where(l => l.SharedResultFiles.Contains(sourceId)).ToList();
        }
    }

    /// <summary>
    /// Lets an IList be sorted in place even when it has no Sort method of its own.
    /// </summary>
    internal static class ListEx
    {
        /// <summary>
        /// Sorts the list in place.
        /// </summary>
        public static void Sort<T>(this IList<T> list, IComparer<T> comparer)
        {
            // OrderBy is stable, so equal items keep their relative order. Writing back by index
            // keeps the same list instance.
            var sorted = list.OrderBy(x => x, comparer).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                list[i] = sorted[i];
            }
        }
    }
}
