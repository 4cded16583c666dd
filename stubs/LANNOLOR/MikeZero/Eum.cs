// Stand-in for the maker's LANNOLOR.Generic.MikeZero library: the EUM item enum, the eum quantity
// (item + unit text) and EUMWrapper. The item numbers are the stand-in's own.
using System;

namespace LANNOLOR.Generic.MikeZero.EUM
{
    /// <summary>EUM items; the member names appear in result files ("item").</summary>
    public enum eumItem
    {
        eumIItemUndefined = 999,
        eumIWaterLevel = 100000,
        eumIDischarge = 100001,
        eumIWaterDepth = 100002,
        eumIFlowVelocity = 100003,
        eumIRunoff = 100004,
    }

    public class eumQuantity
    {
        public eumQuantity(eumItem item, string unitDescription)
        {
            Item = item;
            UnitDescription = unitDescription ?? string.Empty;
        }

        public eumItem Item { get; }
        public string UnitDescription { get; }
    }
}

namespace LANNOLOR.Generic.MikeZero
{
    using LANNOLOR.Generic.MikeZero.EUM;

    public static class EUMWrapper
    {
        /// <summary>The eum item's name (e.g. "eumIWaterLevel"); false for an unknown item.</summary>
        public static bool eumGetItemTypeKey(int item, out string key)
        {
            var known = Enum.IsDefined(typeof(eumItem), item);
            key = known ? ((eumItem)item).ToString() : string.Empty;
            return known;
        }
    }
}
