// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.Core, ThinkGeo.MapSuite.DesktopEdition): the enums the callers name.
// Only the members the callers use, plus a neutral first member where a default value is needed.

namespace ThinkGeo.MapSuite.Core
{
    public enum GeographyUnit { DecimalDegree, Meter }

    public enum DistanceUnit { Meter }

    public enum AreaUnit { SquareMeters, Hectares, Acres }

    public enum ReturningColumnsType { NoColumns, AllColumns }

    public enum ApplyUntilZoomLevel { Level20 }

    public enum PointSymbolType { Circle, Diamond }

    public enum LabelDuplicateRule { UnlimitedDuplicateLabels }

    public enum LabelOverlappingRule { AllowOverlapping }

    public enum PointPlacement { UpperCenter }

    public enum RandomColorType { Bright }

    public enum UnitSystem { Metric }

    public enum AdornmentLocation { UpperLeft, UpperCenter, UpperRight, CenterLeft, CenterRight, LowerLeft, LowerCenter, LowerRight, UseOffsets }

    public enum DrawingLevel { LevelOne, LevelFour }

    public enum DrawingQuality { Default }

    public enum MapResizeMode { PreserveScale }
}

namespace ThinkGeo.MapSuite.DesktopEdition
{
    public enum MapMouseButton { Left, Right }

    public enum MapPanMode { Disabled, StandardPanning, MouseClickCenter, DragCenter }

    public enum MapLeftClickDragMode { Disabled, ZoomInWithKey }

    public enum TrackMode { None }

    public enum InteractiveOverlayDrawType { Default, DoNotDraw }

    public enum ProcessOtherOverlaysMode { Default, ProcessOtherOverlays, DoNotProcessOtherOverlays }

    public enum MapFocusMode { Default }

    public enum MapThreadingMode { Default }

    public enum ZoomLevelSnappingMode { Default }
}
