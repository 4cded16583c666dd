namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers
{
    /// <summary>
    /// Enumeration of background layer types.
    /// </summary>
    public enum BackLayerType
    {
        /// <summary>
        /// Shape layer.
        /// </summary>
        Shape,

        /// <summary>
        /// Image tile layer.
        /// </summary>
        Image,

        /// <summary>
        /// MzChart grid.
        /// </summary>
        MzChartGrid
    }
}
