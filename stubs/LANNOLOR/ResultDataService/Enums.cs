// Stand-in for the maker's LANNOLOR.ResultPresenter.ResultDataService.Interface library:
// the element-type, layer-mode and statistic enums, with their small helpers.
namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    /// <summary>
    /// Element type of a result item. Bits 16/32/64 give the dimension (points/lines/polygons);
    /// names the callers use for one thing share one value.
    /// </summary>
    public enum NetElementType
    {
        Undefined = 0,

        // points
        Node = 16,
        PointFeature = Node,
        WebNode = Node,
        Junction = 17,

        // lines
        Reach = 32,
        Branch = Reach,
        NonBranch = 33,
        Initial = 34,
        Interpolated = 35,
        ChannelFeature = 36,
        Network = 37,
        Link = 38,
        Link2D = 39,
        Lateral = 40,
        HeadRace = 41,
        Spillway = 42,
        Orifice = 43,
        Weir = 44,
        CrossSection = 45,
        VirtualLink = 46,

        // polygons
        Catchment = 64,
        CatchPoly = Catchment,
        ModelGrid = Catchment,
    }

    public static class NetElementTypeEx
    {
        /// <summary>True when both types have the same geometric dimension (bits 16/32/64).</summary>
        public static bool HasSameDimension(this NetElementType a, NetElementType b)
        {
            return ((int)a & 0x70) == ((int)b & 0x70);
        }
    }

    public enum LayerDataMode
    {
        Current = 0,
        Minimum = 1,
        Maximum = 2,
        Average = 3,
        Dynamic = 4,
        ElementValueWithPath = Dynamic,
    }

    public enum StatisticType
    {
        Undefined = 0,
        MIN_Value = 1,
        MAX_Value = 2,
        MIN_MAX_Value = MIN_Value | MAX_Value,
        MaxMinAvg = MIN_MAX_Value | 4,
    }

    public static class StatisticTypeEx
    {
        public static StatisticType GetStatisticType(LayerDataMode mode)
        {
            switch (mode)
            {
                case LayerDataMode.Minimum: return StatisticType.MIN_Value;
                case LayerDataMode.Maximum: return StatisticType.MAX_Value;
                case LayerDataMode.Average: return StatisticType.MaxMinAvg;
                default: return StatisticType.MIN_MAX_Value;
            }
        }

        /// <summary>Suffix of a layer title for the mode (spelling kept from the callers).</summary>
        public static string GetStatisticAppedix(LayerDataMode mode)
        {
            switch (mode)
            {
                case LayerDataMode.Minimum: return " (Min)";
                case LayerDataMode.Maximum: return " (Max)";
                case LayerDataMode.Average: return " (Average)";
                case LayerDataMode.Dynamic: return " (Dyn)";
                default: return string.Empty;
            }
        }
    }
}
