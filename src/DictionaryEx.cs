namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    using System.Collections.Generic;

    /// <summary>
    /// The dictionary ex.
    /// </summary>
    internal static  class DictionaryEx
    {
        /// <summary>
        /// Gets or create the List(of double) in the dict.
        /// </summary>
        /// <param name="dict">
        /// </param>
        /// <param name="key">
        /// </param>
        /// <returns>
        /// </returns>
        public static IList<double> GetWithCreate(this IDictionary<string, IList<double>> dict, string key)
        {
            // The first lookup of a key adds an empty list, so callers can append at once. Later
            // calls return that same list.
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, new List<double>());
            }

            return dict[key];
        }
    }
}
