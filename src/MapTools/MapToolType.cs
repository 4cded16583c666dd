namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    /// <summary>
    /// Map tool type
    /// </summary>
    public enum MapToolType
    {
        /// <summary>
        /// No tool.
        /// </summary>
        None,

        /// <summary>
        /// Pan tool.
        /// </summary>
        Pan,

        /// <summary>
        /// Track zoom in.
        /// </summary>
        TrackZoomIn,

        /// <summary>
        /// Previous view tool. 
        /// </summary>
        PreviousView,

        /// <summary>
        /// Next view tool.
        /// </summary>
        NextView,

        /// <summary>
        /// Full extent tool.
        /// </summary>
        FullExtent,

        /// <summary>
        /// Select tool.
        /// </summary>
        SelectorPoint,

        /// <summary>
        /// Identify features tool.
        /// </summary>
        Identify,

        /// <summary>
        /// Create a flag on map
        /// </summary>
        FlagCreate
    }
}
