using System;
using devDept.Eyeshot;

namespace ZenriVo
{
    #region Design viewport events

    /// <summary>Raised by DesignViewport.SetBoxWidth/SetBoxHeight: new size of the box being created.</summary>
    public delegate void MeshEditEventHandler(MeshEditEventArgs args);

    /// <summary>Raised by the DesignViewport extrusion setters: value, angle and offsets of the pull.</summary>
    public delegate void ExtrusionEventHandler(ExtrusionEventArgs args);

    /// <summary>Raised by DesignViewport.SetEdit: the two distances of the edited point.</summary>
    public delegate void EditEventHandler(EditEventArgs args);

    /// <summary>Raised by DesignViewport.SetSmoothCornerRadius.</summary>
    public delegate void SmoothCornerEventHandler(SmoothCornerEventArgs args);

    /// <summary>Raised by DesignViewport.SetChamfer.</summary>
    public delegate void ChamferEventHandler(ChamferEventArgs args);

    /// <summary>Raised by DesignViewport.SetGrugeage.</summary>
    public delegate void GrugeageEventHandler(GrugeageEventArgs args);

    /// <summary>Raised by DesignViewport.SetNotch.</summary>
    public delegate void NotchEventHandler(NotchEventArgs args);

    /// <summary>Places the overlay text box of a measure (target: UCFDesign.RefreshTextBoxesPositions).</summary>
    public delegate void RefreshTexboxOverlay(OverlayTextPosition otp);

    #endregion

    #region Other delegates

    /// <summary>Raised by the object manipulators when the transformation of the edited object changes.</summary>
    public delegate void ObjectTransformationCoeffEventHandler(CustomTransformation transformation);

    /// <summary>Raised by ChamferMode when it had to change the chamfer lengths.</summary>
    public delegate void ChamferParametersResetHandler(ChamferParametersResetEventArgs args);

    /// <summary>Raised by GrugeageMode when it had to change the grugeage lengths.</summary>
    public delegate void GrugeageParametersResetHandler(GrugeageParametersResetEventArgs args);

    /// <summary>Raised by SmoothCornerMode when it had to change the radius.</summary>
    public delegate void SmoothcornerParametersResetHandler(SmoothCornerResetEventArgs args);

    /// <summary>Raised by UCFDesign when the radius of a fold is edited.</summary>
    public delegate void EditRadiusEventHandler(EditRadiusEventArgs args);

    /// <summary>Raised by UnfoldObject while it computes (progress).</summary>
    public delegate void UnfoldingComputingEventHandler(UnfoldingComputingEventArgs args);

    /// <summary>Raised by UCFUnfold when the flat pattern is written.</summary>
    public delegate void UnfoldEndEventHandler(UnfoldEndEventArgs args);

    #endregion

    #region Interfaces and event arguments

    /// <summary>
    /// Host of the hole modes: receives their messages ("HOLE_FACE_SELECTED", "HOLE_POS_CHANGED", "HOLE_CREATE_EXITED").
    /// </summary>
    public interface IModeTaskObserver
    {
        /// <summary>Message sMessage of a mode with its values (may be null).</summary>
        void SendMessage(string sMessage, object[] aArgs);
    }

    /// <summary>New notch values set by NotchMode when it had to change them.</summary>
    public class NotchParametersResetEventArgs : EventArgs
    {
        /// <summary>Notch width.</summary>
        public double NotchWidth { get; set; }

        /// <summary>Notch depth.</summary>
        public double NotchDepth { get; set; }

        /// <summary>Notch offset from the corner.</summary>
        public double NotchOffset { get; set; }
    }

    #endregion

    #region Enums

    /// <summary>Which overlay text box a measure belongs to.</summary>
    public enum OverlayTextType
    {
        ttNone,
        ttEdit0,
        ttEdit1,
        ttExtrusionLevel,
        ttExtrusionAngle,
        ttExtrusionOffset1,
        ttExtrusionOffset2,
        ttCreationWidth,
        ttCreationHeight,
        ttChamfer0,
        ttChamfer1,
        ttGrugeage0,
        ttGrugeage1,
        ttNotch0,
        ttNotch1,
        ttNotch2,
        ttSmoothCornerRadius,
        ForcedValue
    }

    /// <summary>States of the object manipulators.</summary>
    public enum ObjectManipulatorStep
    {
        None,
        BlockReferenceSelected,
        MovableSurfaceSelected,
        UnMovableSurfaceSelected,
        ControlHighLighted,
        ControlDrag
    }

    /// <summary>Arrow handle picked in an object manipulator.</summary>
    public enum ControlTypeSelected
    {
        None,
        ArrowSelectedX,
        ArrowSelectedY,
        ArrowSelectedZ
    }

    /// <summary>States of ObjectTransformationMode.</summary>
    public enum ObjectTransformationStep
    {
        AutoDetectSurfaces,
        SelectingCurrentSurface,
        SelectingCandidateSurface
    }

    /// <summary>States of MeshMeasureMode.</summary>
    public enum UserStep
    {
        VertexSelection,
        MeasureTypeSelection
    }

    /// <summary>Measure kinds of MeasureMode and MeshMeasureMode.</summary>
    public enum MeasureModeType
    {
        DistanceProfil,
        HorizontalProfil,
        VerticalProfil,
        Angle,
        AngleXoY
    }

    /// <summary>Quick measure kinds of the design view.</summary>
    public enum QuickMeasureType
    {
        QMTNone,
        QMTAngleInt,
        QMTAngleRadius,
        QMTXYExt,
        QMTXYInt
    }

    /// <summary>Which of the two edit values the user is typing.</summary>
    public enum EditedParam
    {
        None,
        Edit0,
        Edit1
    }

    /// <summary>What a click selected in OneSideMode (sent as an int).</summary>
    public enum UI_ACTION
    {
        NONE = 0,
        CLICK_CYL = 1,
        CLICK_PLAN = 2
    }

    /// <summary>
    /// Results of ChamferMode.MouseMove (as an int): 2 leaves the parameter state as it is, 4 means the chamfer does not fit
    /// the edges (UCFDesign shows the parameters as incompatible), others clear that state.
    /// </summary>
    public enum ActionResultDescription
    {
        ardUserCattingInput = 1,
        ardMouseOverToolbar = 2,
        ardNonOpenCorner = 3,
        ardVectorsLengthBiggerThanEdgesLength = 4
    }

    #endregion

    #region Pull mode results

    /// <summary>
    /// Results of the pull mode mouse handlers, read by UCFDesign as ints: 1 the flange is pulled (extrusion box shown),
    /// 2 a bound is moved (offset box focused), 4 a bound is selected (boxes kept), 6 a bound is moved to the edge end
    /// (offset boxes hidden).
    /// </summary>
    public sealed class FunctionViewPointsType
    {
        private readonly int _iValue;

        private FunctionViewPointsType(int iValue)
        {
            _iValue = iValue;
        }

        /// <summary>The flange is pulled.</summary>
        public static readonly FunctionViewPointsType pTypeMoving = new FunctionViewPointsType(1);

        /// <summary>A bound of the edge is moved.</summary>
        public static readonly FunctionViewPointsType pTypeBoundMoving = new FunctionViewPointsType(2);

        /// <summary>A bound of the edge is selected.</summary>
        public static readonly FunctionViewPointsType pTypeSelected = new FunctionViewPointsType(4);

        /// <summary>A bound is moved back to the end of the edge.</summary>
        public static readonly FunctionViewPointsType pTypeBoundMoving2D = new FunctionViewPointsType(6);

        /// <summary>The value read by UCFDesign.</summary>
        public int ToInt()
        {
            return _iValue;
        }
    }

    #endregion
}
