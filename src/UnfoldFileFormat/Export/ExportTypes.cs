namespace UnfoldFileFormat
{
    #region Enums and constants

    /// <summary>
    /// File types of UnfoldViewport.Export (the int the callers pass).
    /// </summary>
    public enum FileType
    {
        /// <summary>2D projection of the view in a DWG/DXF file.</summary>
        DWG2D = 2
    }

    /// <summary>
    /// Constants of the processing of the part files.
    /// </summary>
    public static class CONSTANTS_FILE_PROCESSING
    {
        /// <summary>
        /// ProcSurfaceObject.ObjectType of a fixing-hole object (kept apart from the kinds 0 to 5 the part uses).
        /// </summary>
        public const int UCF_HOLE_TYPE = 6;
    }

    #endregion
}
