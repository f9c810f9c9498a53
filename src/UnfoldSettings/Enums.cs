namespace UnfoldSettings
{
    #region Modes

    /// <summary>
    /// Interaction mode of the design view (UserMode.EDesignMode) and of the import view (UserMode.EImport3DMode).
    /// The files come from several generations that spell the same mode differently: the spellings of one mode
    /// share one value, a mode of its own has its own value.
    /// </summary>
    public enum ModeType
    {
        NONE = 0, None = NONE, mtNONE = NONE,
        STARTMODE = 1, mtSTART = STARTMODE,
        MODE_StartLuf = 2,
        Profil = 3, PROFIL_MODE = Profil, mtPROFIL = Profil, MODE_ProfilMode = Profil,
        MEASURE_PROFIL = Profil,
        Create = 5, CREATION = Create, MODE_CreateObject = Create,
        Pull = 6, PULL = Pull, ePulling = Pull, MODE_PullObject = Pull,
        Edit = 7, EDIT = Edit, eEdit = Edit, MODE_IceCreamEdit = Edit, DESIGN = Edit,
        Chamfer = 8, CHAMFER = Chamfer, mtCHAMFER = Chamfer, MODE_ChamferObject = Chamfer,
        Grugeage = 9, GRUGEAGE = Grugeage, mtGRUGEAGE = Grugeage, MODE_Grugeage = Grugeage,
        Notch = 10, NOTCH = Notch, mtNOTCH = Notch, MODE_Notch = Notch,
        SmoothCorner = 11, SMOOTH_CORNER = SmoothCorner, mtSMOOTHCORNER = SmoothCorner, MODE_SmoothCorner = SmoothCorner,
        Trim = 12, TRIM = Trim, MODE_IceCreamTrim = Trim,
        MeshMeasure = 13, MEASURE_MESH = MeshMeasure, MODE_MeshMeasure = MeshMeasure,
        HoleFaceSelection = 14, HOLE = HoleFaceSelection, MODE_HoleFaceSelections = HoleFaceSelection,
        Hole = 15, HOLECREATE = Hole, MODE_HoleCreate = Hole,
        DeleteHole = 16, DELETE = DeleteHole, MODE_HoleDelete = DeleteHole,
        ProtectiveFilm = 17, PROTECTIVEFILM = ProtectiveFilm,
        MAGNET_MODE = 18,
        TUNING_MODE = 19,
        SELECT = 20,
        MODE_DESIGN_ACCORD = 22,
        DRAW_GEOMETRY = 23,
        mtDIALOG = 24,
        Update = 25,
        Matrix = 26,
        Mode3D = 27, _3D = Mode3D,
        plateRolling = 28,
        AssemblyImport = 29,
        Import3DOnly = 30,
        ONE_SIDE = 31,
        UNFOLD_SETTINGS_3D_VERIFIER_ONESIDE = 32,
        UNFOLD_SETTINGS_MODE_GLOBAL = 33,
        e3D_TO_2D = 34,
        eIMPORT_3D = 35,
        eOPEN_MODEL_FOR_PREVIEW = 36
    }

    /// <summary>
    /// How the application was started and which batch scenario runs (SettingsManager._eLufMode).
    /// </summary>
    public enum LufMode
    {
        NOT_STARTED, Normal = NOT_STARTED, MODE_LUF = NOT_STARTED, PFLUF, PFLUF_GEO, PFLUF_NO_GEO, PFLUF_QTY_NO_GEO,
        LUF_CYLINDRE_IGESSTEP_NODGE, LUF_RELIEF_CYLINDRE, LUF_RELIEF_CYLINDRE_NODGE, LUF_RELIEF_IGESSTEP_NODGE,
        LUF_RELIEF_RECTANGLE, LUF_RELIEF_RECTANGLE_NODGE, LUF_REL_COR_ELE,
        PartOnly, PartModified, STARTED_FROM_QLU, STARTED_FROM_PROFILMODE_FROM_QLU, BACKUP_FROM_QLU,
        LTRQuotationMode, LTRDesignQuotationMode, LTRQuotationList, LTRQuotationAllList, LTRBatchBlockMode,
        Multi_file_import, QLU_Generation_unfold_log_file, QLU_Generation_unfold_log_file_welding,
        Importation_of_QLU_only_and_generation_of_unfold_report, Test_file, Test_folder, TEST
    }

    /// <summary>
    /// Product level (SettingsManager.LevelType; DEMO, EVAL, READER and VIEWER are the licence levels) and the
    /// other level-like values the files compare with.
    /// </summary>
    public enum LType
    {
        DEMO, EVAL, READER, VIEWER,
        Type_1, Type_1_Prime, Type_1_Plus2d, Type_2_PlusDxf,
        HORS_TOLE_2D, HORS_TOLE_3D, PROFILE_MODE, PATTERN_OBJECT, OPENED_FOR_PREVIEW, OPEN_IN_BATCH_MODE,
        ltSampleLevel, ltAccessHoleLevel, single, block, UserDefine, SMFlat, lInMat, lOutMat
    }

    /// <summary>
    /// Kind of editing applied to imported 3D objects.
    /// </summary>
    public enum EditingType
    {
        Explode, eFix, eSurfaces
    }

    #endregion

    #region Output and display

    /// <summary>
    /// Line category of the 2D unfold output; LineTypesManager gives its colour, DXF colour index and dash pattern.
    /// </summary>
    public enum eLineType
    {
        Simple, Contour, EXTERNAL_CONTOUR_COLOR, BUILDING_LINES_COLOR, UNFOLDING_FORM_COLOR, UNFOLDING_FOLD_COLOR,
        UNFOLDING_ARC_COLOR, FOLD_COLOR, FOLD_INTERN_COLOR, FOLD_VC_COLOR, FOLD_SVC_COLOR, FOLD_OTHERVC_COLOR,
        FOLD_VC_INTERSECT_COLOR, Fold, Cutline, Engraving, Pressfit, Hole, Sink, Transfer
    }

    /// <summary>
    /// Views of the four-views sheet.
    /// </summary>
    public enum ViewType
    {
        Unfold, CurrentView, Front, Back, Left, Right, Top, Bottom, Isometric, Perspective
    }

    /// <summary>
    /// Display mode of the object-selection tab: Standard (the tree and the part detection; BOTH in the quotation
    /// version) or Basic (the tree only); Components and Files are the test files' views.
    /// </summary>
    public enum ObjectSelectionDisplayMode
    {
        Standard, BOTH = Standard, Basic, Components, Files
    }

    #endregion

    #region Measures

    /// <summary>
    /// Marker values of depth measures (MathUtils.GetDepthDirectionFromContour).
    /// </summary>
    public enum DepthMeasure
    {
        INVALID_DISTANCE = -1
    }

    #endregion

    #region Holes

    /// <summary>
    /// Keys of the hole-creation parameters.
    /// </summary>
    public enum HoleParameterType
    {
        HoleShapeType, Xpos, Ypos, ShapeDiameter, ShapeRadius, ShapeWidth, ShapeHeight, ShapeSides, ShapeRefAngle,
        ShapeSlotAngle, HoleCopyType, Copies, CopyDirection, CopyDistanceX, CopyDistanceY, CopyHolesPerLine,
        CopyAngle, CopyCenterX, CopyCenterY
    }

    /// <summary>
    /// Hole shapes.
    /// </summary>
    public enum HoleShapeType
    {
        Circle, Rectangle, Oval, CircularSlot, Polygon, Ellipse, DXF, Custom
    }

    /// <summary>
    /// How a hole is copied.
    /// </summary>
    public enum HoleCopyType
    {
        Linear, Circular, Matrix
    }

    #endregion
}
