namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    using LANNOLOR.Mike1D.Generic;

    /// <summary>
    /// The quantity ex.
    /// </summary>
    internal static class QuantityEx
    {
        /// <summary>
        /// Gets Column title 
        /// </summary>
        /// <param name="q">
        /// </param>
        /// <returns>
        /// </returns>
        public static string ColumnCaption(this IQuantity q)
        {
            // Two-line caption: the description, then the unit in square brackets on the next
            // line.
            return q.Description + "\n[" + q.EumQuantity.UnitDescription + "]";
        }
    }
}
