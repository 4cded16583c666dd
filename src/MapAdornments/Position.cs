namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments
{
    /// <summary>
    /// Enumeration of the possible positions of an adornment element.
    /// </summary>
    public enum Position
    {
        /// <summary>
        /// Position in the upper left corner of the map.
        /// </summary>
        UpperLeft,

        /// <summary>
        /// Position in the upper right corner of the map.
        /// </summary>
        UpperRight,

        /// <summary>
        /// Position in the lower left corner of the map.
        /// </summary>
        LowerLeft,

        /// <summary>
        /// Position in the lower right corner of the map.
        /// </summary>
        LowerRight
    }
}
