/*
 * Abstract wrapper around an IResultDataset that gives the map a common way to load base GIS
 * layers, read time steps, fetch step values and compute time-series statistics. Create picks the
 * concrete subclass from the dataset's type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.ResultDataSource
{
    public abstract class BaseResultSource
    {
        public IResultDataset ResultDataset { get; protected set; }

        public abstract bool ResetUnderlyingDataset(IResultDataset rDataset);
       
        public static BaseResultSource Create(IResultDataset rDataset)
        {
            if (rDataset is IResultDatasetVector)
            {
                return new Result1DDataSource(rDataset as IResultDatasetVector);
            }
            // Any dataset that is not a vector dataset is rejected.
            throw new ArgumentOutOfRangeException();
        }
        public abstract void LoadBaseGis(Guid fileId, ResultFeatureClassBaseLayersList rFeatureBaseLayersList);
        public IList<DateTime> GetDateTimes()
        {
            // Time steps are read straight from the wrapped dataset, passing false.
            return ResultDataset.GetDateTimes(false);
        }

        public abstract double? GetStepData(IDictionary<DateTime, double> dTimes, NetElementType nType, Mike1D.Generic.IQuantity q, string fid, IList<double> chainages = null);
        public abstract StatisticData GetTimeSeriesStatistic(IList<string> fIds, ReachGridsMap chainagesMap, ResultLayer layer, StatisticType sType = StatisticType.MaxMinAvg, StatisticData.DataItem dItems = StatisticData.DataItem.Value);
    }
}
