namespace EyeshotProfirstInterface
{
    /// <summary>
    /// Kinds of drawn objects (ProcSurfaceObject.ObjectType).
    /// </summary>
    public enum DrawObjectType
    {
        /// <summary>
        /// Only the kind the callers compare with is declared; its value has to equal the int
        /// ProcSurfaceObject.ObjectType holds for that kind.
        /// </summary>
        OBJECT_WIDTH = 5
    }

    /// <summary>
    /// Base patterns of the profile mode (UserMode.ProfilModeSet.ProfilBasePattern: 0 free profile, 1 rectangle,
    /// 2 profile adapted to the part).
    /// </summary>
    public enum ProfilBasePattern
    {
        /// <summary>
        /// Must stay 2, the adapted code stored in ProfilBasePattern; codes 0 and 1 have no member
        /// and are compared as plain ints.
        /// </summary>
        PROFIL_MODE_ADAPT = 2
    }
}

namespace Proedisplay
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace Data
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace ZenriVo.Properties
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    internal static class Placeholder
    {
    }
}

namespace Profirst_Unfold_Lib2018
{
    /// <summary>
    /// Kinds of folding objects, as the int values of ProcSurfaceObject.ObjectType (constants, because the callers
    /// compare them with that int): SurfaceFolding and VEInteriorFolding are the values of
    /// UnfoldFileFormat.ObjectType.BLOCK and AXIAL, which other callers pass at the same place.
    /// </summary>
    public static class ObjectType
    {
        /// <summary>Fold made on a surface.</summary>
        public const int SurfaceFolding = 1;

        /// <summary>Fold made inside a V-die.</summary>
        public const int VEInteriorFolding = 2;

        /// <summary>Object made by extruding a vertex.</summary>
        public const int VertexExtrusion = 3;
    }
}
