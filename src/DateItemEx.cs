namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    using System.Collections.Generic;
    using LANNOLOR.Mike1D.ResultDataAccess;

    /// <summary>
    /// The date item ex.
    /// </summary>
    internal static class DateItemEx
    {
        /// <summary>
        /// Get The Value in Time step Range
        /// </summary>
        /// <param name="dItem">
        /// </param>
        /// <param name="timeStepNums">
        /// </param>
        /// <param name="elementIndex">
        /// </param>
        /// <returns>
        /// </returns>
        public static double GetValueEx(this IDataItem dItem, IDictionary<int, double> timeStepNums, int elementIndex)
        {
            var weightValuesSum = 0.0;
            var weightSum = 0.0;
            foreach (var keyValue in timeStepNums)
            {
                weightValuesSum += keyValue.Value * dItem.GetValue(keyValue.Key, elementIndex);
                weightSum += keyValue.Value;
            }

            // Weighted mean of the item's values at the given time steps. An empty dictionary, or
            // weights summing to zero, divides by zero and gives NaN or infinity. Example: weights
            // 0.25 and 0.75 on values 8 and 12 give 11.
            return weightValuesSum / weightSum;
        }
    }
}
