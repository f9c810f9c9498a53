namespace RalnefenUnfoldResources.Helpers
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace RalnefenUnfoldResources.ErrorMessages
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace RalnefenUnfoldResources.CustomControl
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}
