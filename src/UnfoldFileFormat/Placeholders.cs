namespace UnfoldFileFormat
{
    /// <summary>Alias target only (`using View = UnfoldFileFormat.View;`): nothing of it is used.</summary>
    internal static class View
    {
    }

    /// <summary>Alias target only (`using ProcSurface = UnfoldFileFormat.ProcSurface;`): nothing of it is used.</summary>
    internal static class ProcSurface
    {
    }
}

namespace UnfoldFileFormat.PtB_thickness
{
    /// <summary>Placeholder of a namespace that is only imported.</summary>
    internal static class Placeholder
    {
    }
}
