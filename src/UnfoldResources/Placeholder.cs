namespace UnfoldResources
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}
