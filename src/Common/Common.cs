namespace Common
{
    #region Enums

    /// <summary>
    /// Result codes of the smooth-corner mode.
    /// </summary>
    public enum ReturnFlag
    {
        NODATA, EXIT, NEED_MORE_DATA
    }

    /// <summary>
    /// Toolbar icon sets.
    /// </summary>
    public enum ToolbarIcone
    {
        ICONE_BOUNDS
    }

    #endregion

    /// <summary>Target of the alias Log = Common.Logger; holds nothing.</summary>
    internal static class Logger
    {
    }
}

namespace Common.Enums
{
    /// <summary>
    /// Mouse and processing result codes of the notch mode.
    /// </summary>
    public enum Error
    {
        NOERROR, NOTFOUND, MOUSE_LBUTTONDOWN, MOUSE_KEYBOARDWRITING, MOUSE_NOCOMPATIBLE_SEGMENTS_FOUND,
        MOUSE_NOPROCSURFACE_SELECTED
    }
}

namespace Common.File_Parsing
{
    /// <summary>
    /// Types of imported 3D files.
    /// </summary>
    public enum FILE_TYPE
    {
        IGES, STEP, DWG, STL
    }
}

namespace Common.UnitConversion
{
    /// <summary>
    /// Axis of a measure (Z: along the depth).
    /// </summary>
    public enum Units
    {
        X, Y, Z
    }
}

namespace Common.Log
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace Common.Registry_Manager
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace Common.ColorShadeManager
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace Common.RalnefenDatabaseManager
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}
