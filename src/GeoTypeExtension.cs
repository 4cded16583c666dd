namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    using System;
    using LANNOLOR.ResultPresenter.ResultDataService.Interface;
    using LANNOLOR.Mike1D.ResultDataAccess;

    /// <summary>
    /// The geo type extension.
    /// </summary>
    public static class GeoTypeExtension
    {
        /// <summary>
        /// Determines whether the type is the specified type.
        /// </summary>
        /// <param name="gType">
        /// The geographic type.
        /// </param>
        /// <param name="sType">
        /// The specified type.
        /// </param>
        /// <returns>
        /// Whether belong to.
        /// </returns>
        public static bool BelongsToType(this NetElementType gType, ItemTypeGroup sType)
        {
            // Compares groups, not element types: Branch and Interpolated, for example, both
            // belong to Reach.
            return gType.GetSourceType().Equals(sType);
        }

        /// <summary>
        /// Determines whether this instance is reach the specified geometric type.
        /// </summary>
        /// <param name="geoType">
        /// Type of the geometric.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool IsReach(this NetElementType geoType)
        {
            return geoType.GetSourceType().Equals(ItemTypeGroup.Reach);
        }

        /// <summary>
        /// Gets the type of the source.
        /// </summary>
        /// <param name="geoType">
        /// The geographic type.
        /// </param>
        /// <returns>
        /// The source type.
        /// </returns>
        public static ItemTypeGroup GetSourceType(this NetElementType geoType)
        {
            switch (geoType)
            {
                // All of these element types share the Reach group.
                case NetElementType.Branch:
                case NetElementType.NonBranch:
                case NetElementType.Initial:
                case NetElementType.Interpolated:
                case NetElementType.ChannelFeature:
                    return ItemTypeGroup.Reach;
                case NetElementType.PointFeature:
                    return ItemTypeGroup.Global;
                case NetElementType.ModelGrid:
                    return ItemTypeGroup.Grid;
                default:
                    // Any other type maps to -1 cast to ItemTypeGroup, which equals none of the
                    // groups returned above, so IsReach is false for it.
                    return (ItemTypeGroup)(-1);
            }
        }
    }

    /// <summary>
    /// The layer mode name.
    /// </summary>
    public class LayerModeName
    {
        /// <summary>
        /// Mode MIN
        /// </summary>
        public const string Minimum = "Min";
        /// <summary>
        /// Mode DYN
        /// </summary>
        public const string Dynamic = "Dyn";
        /// <summary>
        /// Mode MAX
        /// </summary>
        public const string Maximum = "Max";
        /// <summary>
        /// Mode AVERAGE
        /// </summary>
        public const string Average = "Average";
        /// <summary>
        /// Mode ACC
        /// </summary>
        public const string Acc = "Acc";

        /// <summary>
        /// Gets the layer mode by the name.
        /// </summary>
        /// <param name="modeName">
        /// The mode name.
        /// </param>
        /// <returns>
        /// The layer mode.
        /// </returns>
        public static LayerDataMode GetLayerMode(string modeName)
        {
            // Matching is exact and case-sensitive: "min" gives Dynamic.
            switch (modeName)
            {
                case Minimum:
                    return LayerDataMode.Minimum;
                case Dynamic:
                    return LayerDataMode.Dynamic;
                case Maximum:
                    return LayerDataMode.Maximum;
                case Average:
                    return LayerDataMode.Average;
                default:
                    // Unknown names, null included, fall back to Dynamic; so does Acc, which has a
                    // name constant but no case here.
                    return LayerDataMode.Dynamic;
            }
        }
    }
}
