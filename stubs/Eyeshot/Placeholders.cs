// Plain stand-in for devDept Eyeshot, written from its callers.
// The callers import these namespaces but use nothing from them; each needs one type to exist.

namespace devDept.Eyeshot.Labels
{
    /// <summary>Placeholder: the namespace is imported by callers, nothing in it is used.</summary>
    public static class LabelsNamespace
    {
    }
}

namespace devDept.Eyeshot.Control
{
    /// <summary>Placeholder: the namespace is imported by callers, nothing in it is used.</summary>
    public static class ControlNamespace
    {
    }
}

namespace devDept.Serialization
{
    /// <summary>Placeholder: the namespace is imported by callers, nothing in it is used.</summary>
    public static class SerializationNamespace
    {
    }
}
