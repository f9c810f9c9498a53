using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
    #region Enums and delegates

    /// <summary>Purpose of a GeometryUtils run.</summary>
    public enum ProcessType
    {
        /// <summary>3D model converted into a sheet-metal part.</summary>
        Convert,
        /// <summary>Contours of a face adapted by an edit mode.</summary>
        ADAPTATION,
        /// <summary>Only the sheet thickness is looked for.</summary>
        Epaisseur
    }

    /// <summary>Errors of a 3D conversion or of an edit of the imported model (ToString() goes to the reports).</summary>
    public enum ErrorInfo
    {
        /// <summary>The edit found no entity in the selection.</summary>
        ErrorObjectSelectionEmpty,
        /// <summary>Nothing is selected to convert.</summary>
        NoSelection,
        /// <summary>The box of the converted part differs from the box of the 3D model.</summary>
        VolumeConsistencyCheckHasFailed,
        /// <summary>The part has no face left to convert (the part is skipped).</summary>
        WarningPartWithoutAnySelectedSurface,
        /// <summary>No pair of parallel faces gives a sheet thickness.</summary>
        SheetThicknessNotFound,
        /// <summary>The part model refused an object built from the faces.</summary>
        ObjectCreationFailed
    }

    /// <summary>Warnings of a 3D conversion.</summary>
    public enum WarningInfo
    {
        /// <summary>All the faces of the part are hidden (transparent).</summary>
        PartWithoutAnySelectedSurface,
        /// <summary>Faces of the sheet could not be reached from the main face (stamped or unsupported shapes).</summary>
        FacesNotConverted
    }

    /// <summary>Level at which the import tab explodes the selection (EditObjects).</summary>
    public enum EntityLevelType
    {
        /// <summary>One block per connected body.</summary>
        Block,
        /// <summary>One block per face.</summary>
        eTriangles
    }

    /// <summary>Raised with the root of the object selection tree when it changes.</summary>
    public delegate void ObjectSelectionTreeEventHandler(TreeItem args);

    /// <summary>How a welding pair was made.</summary>
    public enum WeldingCreationType
    {
        /// <summary>Pairs searched from one picked face.</summary>
        SEMIAUTO
    }

    #endregion

    #region Small data classes

    /// <summary>
    /// Where the 3D conversion goes on: the face to convert (EntityIndex), the converted face it starts from
    /// (ParentIndex, -1 for the first face), the name of the part-model object made from that face (Data).
    /// </summary>
    public class CustomIntersection
    {
        /// <summary>Nothing found yet (EntityIndex -1).</summary>
        public CustomIntersection() : this(-1, -1, null, false, false)
        {
        }

        /// <summary>Face iEntityIndex reached from face iParentIndex (object oData); bFirst for the main face, bWithoutRadius for a sharp fold.</summary>
        public CustomIntersection(int iEntityIndex, int iParentIndex, object oData, bool bFirst, bool bWithoutRadius)
        {
            EntityIndex = iEntityIndex;
            ParentIndex = iParentIndex;
            Data = oData;
            IsFirst = bFirst;
            WithoutRadius = bWithoutRadius;
        }

        /// <summary>Index of the face to convert, -1 when none.</summary>
        public int EntityIndex { get; set; }

        /// <summary>Index of the converted face the fold starts on, -1 for the main face.</summary>
        public int ParentIndex { get; set; }

        /// <summary>Name of the part-model object of the parent face.</summary>
        public object Data { get; set; }

        /// <summary>True for the main face (the base plate).</summary>
        public bool IsFirst { get; set; }

        /// <summary>True for a fold without radius (two plane faces meeting on an edge).</summary>
        public bool WithoutRadius { get; set; }
    }

    /// <summary>A closed contour given to GeometryUtils.CreateCustomContours.</summary>
    public class CustomICurve
    {
        /// <summary>Contour of the curve.</summary>
        public CustomICurve(CompositeCurve curve)
        {
            Curve = curve;
        }

        /// <summary>The contour.</summary>
        public CompositeCurve Curve { get; }
    }

    /// <summary>Two faces the one-side mode joins (with a fold when _bCreateFold).</summary>
    public class ConstraintOneSide
    {
        /// <summary>First face index.</summary>
        public int _indexA;

        /// <summary>Second face index.</summary>
        public int _indexB;

        /// <summary>Faces iA and iB, joined by a fold when bCreateFold.</summary>
        public ConstraintOneSide(int iA, int iB, bool bCreateFold)
        {
            _indexA = iA;
            _indexB = iB;
            _bCreateFold = bCreateFold;
        }

        /// <summary>True when a fold is made between the two faces.</summary>
        public bool _bCreateFold { get; set; }
    }

    #endregion
}
