using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    /// <summary>
    /// The 3D view of the Design tab: holds the interaction mode in use, the values typed in the overlay text boxes
    /// (raising the events UCFDesign fills the boxes from) and draws the measures those boxes sit on.
    /// </summary>
    public class DesignViewport : Model
    {
        #region Members

        private const string MEASURE_LAYER = "measure_layer";
        /// <summary>
        /// This offset is in screen pixels; getMeasureOffset turns it into world units.
        /// </summary>
        private const int MEASURE_OFFSET_PIXELS = 12;

        private viewType _currentView;
        private bool _bEnableDrawInformation;
        private string _sTextInformation;

        // a pull started by the mouse takes it as its first length, as one started by the keys takes 0.1 (a flange of the grid step)
        private double _dExtrusionValue = 0.1;
        private double _dExtrusionAngle;
        private double _dExtrusionOffset1;
        private double _dExtrusionOffset2;
        private double _dExtrusionRadius;
        private double _dEdit0;
        private double _dEdit1;
        private double _dBoxWidth;
        private double _dBoxHeight;

        #endregion

        #region Events

        /// <summary>Width or height of the box being created changed.</summary>
        public event MeshEditEventHandler MeshEdited;

        /// <summary>Extrusion value, angle or offsets changed.</summary>
        public event ExtrusionEventHandler Extrusion;

        /// <summary>Edit distances changed.</summary>
        public event EditEventHandler EditEH;

        /// <summary>Smooth corner radius changed.</summary>
        public event SmoothCornerEventHandler SmoothCornerEH;

        /// <summary>Chamfer lengths changed.</summary>
        public event ChamferEventHandler ChamferEH;

        /// <summary>Grugeage lengths changed.</summary>
        public event GrugeageEventHandler GrugeageEH;

        /// <summary>Notch width, depth or offset changed.</summary>
        public event NotchEventHandler NotchEH;

        #endregion

        #region Constructor

        /// <summary>Creates the view with its layers and registers it as the view of the part.</summary>
        public DesignViewport()
        {
            CurrentBlock.Units = ViewportManager.Units;
            _currentView = viewType.Trimetric;
            _bEnableDrawInformation = true;
            _sTextInformation = "";
            _dExtrusionAngle = 90.0;
            PullModeByKeysType = 1;
            MeasureArrowHeadSize = 5.0;
            InitLayers();
            // Code that reaches the view through ProcSurfaceObjectList.SingleViewportLayout, such
            // as EditMode.ObjectsRadiusEdit, gets the view created last.
            ProcSurfaceObjectList.SingleViewportLayout = this;
        }

        #endregion

        #region Modes

        /// <summary>Profile mode, null when not active.</summary>
        public ProfilMode ProfilMode { get; set; }

        /// <summary>Pull mode, null when not active.</summary>
        public PullMode PullMode { get; set; }

        /// <summary>Edit mode, null when not active.</summary>
        public EditMode EditMode { get; set; }

        /// <summary>Create mode, null when not active.</summary>
        public CreateMode CreateMode { get; set; }

        /// <summary>Magnetic mode, null when not active.</summary>
        public MagneticMode MagneticMode { get; set; }

        /// <summary>Trim mode, null when not active.</summary>
        public TrimMode TrimMode { get; set; }

        /// <summary>Hole creation mode, null when not active.</summary>
        public HoleCreateMode HoleCreateMode { get; set; }

        /// <summary>Face selection of the hole mode, null when not active.</summary>
        public HoleFaceSelectionMode HoleFaceSelectionMode { get; set; }

        /// <summary>Hole deletion mode, null when not active.</summary>
        public DeleteMode HoleDeleteMode { get; set; }

        /// <summary>Notch mode, null when not active.</summary>
        public NotchMode NotchMode { get; set; }

        /// <summary>Chamfer mode, null when not active.</summary>
        public ChamferMode ChamferMode { get; set; }

        /// <summary>Grugeage mode, null when not active.</summary>
        public GrugeageMode GrugeageMode { get; set; }

        /// <summary>Smooth corner mode, null when not active.</summary>
        public SmoothCornerMode SmoothCornerMode { get; set; }

        /// <summary>Measure mode, null when not active.</summary>
        public MeshMeasureMode MeshMeasureMode { get; set; }

        /// <summary>Protective film mode, null when not active.</summary>
        public ProtectiveFilmMode ProtectiveFilmMode { get; set; }

        /// <summary>Keyboard pull variant (1 or 2, the M key switches).</summary>
        public int PullModeByKeysType { get; set; }

        #endregion

        #region View

        /// <summary>Standard view last chosen (kept by UCFDesign from ViewChanged).</summary>
        public viewType CurrentView
        {
            get { return _currentView; }
            set { _currentView = value; }
        }

        /// <summary>Draws TextInformation in the middle of the empty view.</summary>
        public bool EnableDrawInformation
        {
            get { return _bEnableDrawInformation; }
            set { _bEnableDrawInformation = value; }
        }

        /// <summary>Text drawn in the middle of the view, broken in two lines at its middle space.</summary>
        public string TextInformation
        {
            get { return _sTextInformation; }
            set
            {
                // A null text is kept as empty, so nothing is drawn for it.
                _sTextInformation = value ?? "";
                int iSpaces = _sTextInformation.Count(c => c == ' ');
                if (iSpaces > 0)
                {
                    int iSpace = -1;
                    // The loop stops on space number iSpaces/2 + 1, and only that space becomes a
                    // line break. "Open or create a part" has 4 spaces and becomes "Open or
                    // create" over "a part". A text with one space is split at that space.
                    for (int i = 0; i <= iSpaces / 2; i++)
                    {
                        iSpace = _sTextInformation.IndexOf(' ', iSpace + 1);
                    }
                    _sTextInformation = _sTextInformation.Substring(0, iSpace) + "\n" + _sTextInformation.Substring(iSpace + 1);
                }
            }
        }

        /// <summary>Receives the position of every overlay text while the view is painted.</summary>
        public RefreshTexboxOverlay RefreshTextBoxCallback { get; set; }

        /// <summary>Area of the view cube.</summary>
        public Rectangle GetViewCubeArea()
        {
            return ViewCubeIcon.GetDefaultViewCubeIcon().GetBounds(ActiveViewport);
        }

        /// <summary>Points the camera from pEye at pTarget.</summary>
        public void OrientCamera(Point3D pEye, Point3D pTarget)
        {
            Camera camera = ActiveViewport.Camera;
            camera.Target = (Point3D)pTarget.Clone();
            camera.Location = pEye;
            // The camera no longer matches a standard view.
            _currentView = viewType.Other;
            Invalidate();
        }

        /// <summary>Turns the view about the horizontal axis of the screen by dAngle degrees.</summary>
        public void RotateDown(double dAngle)
        {
            RotateCamera(ActiveViewport.Camera.NearPlane.AxisX, dAngle, true, false);
        }

        /// <summary>Turns the view about the vertical axis of the screen by dAngle degrees.</summary>
        public void RotateLeft(double dAngle)
        {
            RotateCamera(ActiveViewport.Camera.NearPlane.AxisY, dAngle, true, false);
        }

        /// <summary>Regenerates the entities and repaints.</summary>
        public void RenderView()
        {
            Entities.UpdateBoundingBox();
            Entities.Regen();
            Invalidate();
        }

        /// <summary>Places the overlay text boxes, then draws the information text.</summary>
        protected override void DrawOverlay(devDept.Eyeshot.Environment.DrawSceneParams myParams)
        {
            if (RefreshTextBoxCallback != null)
            {
                // The entity list is copied first, so the callback may add or remove entities
                // without breaking the enumeration.
                foreach (Entity ent in Entities.ToList())
                {
                    OverlayTextPosition otp = ent.EntityData as OverlayTextPosition;
                    Layer layer = ent.LayerName == null ? null : Layers[ent.LayerName];
                    // Only visible entities on a visible layer, or with no layer, get their box
                    // placed. A box whose entity is hidden receives no call at this paint.
                    if (otp != null && ent.Visible && (layer == null || layer.Visible))
                    {
                        RefreshTextBoxCallback(otp);
                    }
                }
            }
            if (_bEnableDrawInformation && !string.IsNullOrEmpty(_sTextInformation))
            {
                Font font = new Font("Arial", 20, FontStyle.Italic);
                // Half-transparent grey text, centred in the view.
                DrawText(Width / 2, Height / 2, _sTextInformation, font, Color.FromArgb(128, 128, 128, 128), ContentAlignment.MiddleCenter);
            }
            // The base overlay is drawn after the text, so it lies on top of it.
            base.DrawOverlay(myParams);
        }

        #endregion

        #region Scene

        /// <summary>Empties the view; bResetPart also drops the part (a new design).</summary>
        public void Reset(bool bResetPart)
        {
            if (bResetPart)
            {
                // The part is dropped first, then entities and blocks. InitLayers runs after the
                // clear so the main and measure layers exist again.
                ProcSurfaceObjectList.Reset(this);
            }
            Entities.Clear();
            ViewportManager.ClearBlocks(this);
            InitLayers();
            Invalidate();
        }

        /// <summary>Removes the entities of layer sLayerName (a layer of the modes), creating the layer when missing.</summary>
        public void ResetLayer(string sLayerName)
        {
            // A missing layer is created so that entities can be added to it at once.
            Entities.RemoveAll(e => e.LayerName == sLayerName);
            if (!Layers.Contains(sLayerName))
            {
                Layers.Add(sLayerName);
            }
        }

        /// <summary>Makes settings the current settings (written to file with bSaveToFile) and applies them to the part.</summary>
        public void SetSettings(Settings settings, bool bSaveToFile)
        {
            SettingsManager.WriteSettings(settings, bSaveToFile);
            List<EditRadius> lFolds = new List<EditRadius>();
            foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
            {
                obj.SheetThickness = settings.Ep;
                if (obj.FoldingObject)
                {
                    // a fold takes the radius as a radius edit gives it (EditMode.ObjectsRadiusEdit): the part is rebuilt with it
                    lFolds.Add(new EditRadius(obj.ObjectName, settings.dInteriorRadius.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
                else
                {
                    obj.Radius = settings.dInteriorRadius;
                }
                obj.MaterialType = settings.iMaterialType;
                // A zero depth direction has no direction to scale, so it is left as it is. Any
                // other one takes the sheet thickness as its length.
                if (obj.DepthDirection != null && !obj.DepthDirection.IsZero)
                {
                    obj.DepthDirection.Length = settings.Ep;
                }
            }
            Display.RedrawAllObjects();
            if (lFolds.Count > 0 && UserMode.UseSuggestedRadius > 0)
            {
                // UseSuggestedRadius 1 starts EditRadiusComputing1, and any value above 1 starts
                // EditRadiusComputing2. With 0 or less, the folds are not given the new radius at
                // all.
                ViewportManager.StartWork(this, UserMode.UseSuggestedRadius == 1 ? (WorkUnit)new EditRadiusComputing1(lFolds) : new EditRadiusComputing2(lFolds));
            }
        }

        /// <summary>Writes the scene to sFileName as STEP; oEntities (an entity list) restricts it, null writes everything.</summary>
        public void SaveFile(string sFileName, object oEntities)
        {
            // Anything that is not an entity list, not only null, writes the whole scene.
            IList<Entity> lEntities = oEntities as IList<Entity>;
            WriteParamsWithUnits writeParams = lEntities == null
                ? new WriteParamsWithUnits(this, false)
                : new WriteParamsWithUnits(lEntities, Layers, Blocks, CurrentBlock.Units, false);
            new WriteSTEP(writeParams, sFileName).DoWork();
        }

        /// <summary>Writes the hidden-line projection of the view to a DWG file (in the background).</summary>
        public void WriteDWG2DProjection(string sFileName)
        {
            HiddenLinesViewOnFileAutodesk hlvw = new HiddenLinesViewOnFileAutodesk(new HiddenLinesViewSettings(this), sFileName, WriteAutodesk.versionType.v2010, true);
            ViewportManager.StartWork(this, hlvw);
        }

        private void InitLayers()
        {
            // Only missing layers are added, so this can run again after a reset.
            foreach (string sName in new[] { "main_layer", MEASURE_LAYER })
            {
                if (!Layers.Contains(sName))
                {
                    Layers.Add(sName);
                }
            }
        }

        #endregion

        #region Measures

        /// <summary>Arrowhead size of the measures.</summary>
        public double MeasureArrowHeadSize { get; private set; }

        /// <summary>Offset of the measures from what they measure: 12 pixels at the camera target, in world units.</summary>
        public int getMeasureOffset()
        {
            // At 0.5 world units per pixel the offset is 6. At 0.02 it would round to 0 and is
            // raised to 1, so a measure never lies on what it measures.
            double dWorld = MEASURE_OFFSET_PIXELS * ZoomInvariance.WorldPerPixel(this, ActiveViewport.Camera.Target);
            return Math.Max(1, (int)Math.Round(dWorld));
        }

        /// <summary>
        /// Draws the measure p0-p1 on the measure layer, its line moved by vOffset; its value is shown in the overlay text
        /// box eType (bShowValue: by the measure itself instead).
        /// </summary>
        public void DrawMeasure(Point3D p0, Point3D p1, Vector3D vOffset, bool bShowValue, OverlayTextType eType)
        {
            DrawMeasure2(p0, p1, vOffset, bShowValue, eType, Color.Black);
        }

        /// <summary>Same as DrawMeasure, in colour color.</summary>
        public void DrawMeasure2(Point3D p0, Point3D p1, Vector3D vOffset, bool bShowValue, OverlayTextType eType, Color color)
        {
            // A measure shorter than the tolerance is not drawn.
            if (p0 == null || p1 == null || p0.DistanceTo(p1) < UserMode._dTolerance)
            {
                if (p0 != null && (eType == OverlayTextType.ttCreationWidth || eType == OverlayTextType.ttCreationHeight))
                {
                    // a side of length 0 draws no measure, but its box is shown all the same: it takes the value typed
                    RefreshTextBoxCallback?.Invoke(new OverlayTextPosition() { TextType = eType, InsertionPoint = p0 + (vOffset ?? new Vector3D()), ForcedValue = "" });
                }
                return;
            }
            Vector3D vDir = new Vector3D(p0, p1);
            Vector3D vSide = vOffset == null ? new Vector3D() : (Vector3D)vOffset.Clone();
            // The plane of the dimension needs a second axis that is not parallel to p0-p1. When
            // vOffset is null, zero or along the measure, the axis is taken across the screen, so
            // the measure lies flat in the view.
            if (Vector3D.Cross(vDir, vSide).IsZero)
            {
                vSide = Vector3D.Cross(ActiveViewport.Camera.NearPlane.AxisZ, vDir);
            }
            Point3D pText = new Segment3D(p0, p1).MidPoint + (vOffset ?? new Vector3D());
            LinearDim dim = new LinearDim(new Plane(p0, vDir, vSide), p0, p1, pText, MeasureArrowHeadSize);
            dim.ArrowheadSize = MeasureArrowHeadSize;
            // The value is blanked with a space, and the entity is marked with an
            // OverlayTextPosition. DrawOverlay hands that mark to the callback, and the text box
            // shows the value in its place.
            if (!bShowValue)
            {
                dim.TextOverride = " ";
                dim.EntityData = new OverlayTextPosition() { TextType = eType, InsertionPoint = pText, ForcedValue = "" };
            }
            // The layer is recreated in case it was removed since InitLayers.
            if (!Layers.Contains(MEASURE_LAYER))
            {
                Layers.Add(MEASURE_LAYER);
            }
            Entities.Add(dim, MEASURE_LAYER, color);
            if (eType == OverlayTextType.ttCreationWidth || eType == OverlayTextType.ttCreationHeight)
            {
                // its box is placed and shown at once, not at the next paint: the create mode focuses it right after drawing it
                RefreshTextBoxCallback?.Invoke((OverlayTextPosition)dim.EntityData);
            }
            Invalidate();
        }

        #endregion

        #region Overlay values

        /// <summary>Sets the edit distances (a negative one is left as it is, the user is typing it).</summary>
        public void SetEdit(double dEdit0, double dEdit1)
        {
            // A negative value marks the box the user is typing in: the stored value stays as it
            // was. The event still carries the values exactly as given.
            if (dEdit0 >= 0)
            {
                _dEdit0 = dEdit0;
            }
            if (dEdit1 >= 0)
            {
                _dEdit1 = dEdit1;
            }
            EditEH?.Invoke(new EditEventArgs() { edit0 = dEdit0, edit1 = dEdit1 });
        }

        /// <summary>The edit distances.</summary>
        public void GetEdit(out double dEdit0, out double dEdit1)
        {
            dEdit0 = _dEdit0;
            dEdit1 = _dEdit1;
        }

        /// <summary>Extrusion (pull) value.</summary>
        public double GetExtrusionValue()
        {
            return _dExtrusionValue;
        }

        /// <summary>Sets the extrusion value; the boxes are told when it changes and the pulled flanges take it (also unchanged: a fold just made
        /// had its flange set with its parent's folding offset).</summary>
        public void SetExtrusionValue(double dValue)
        {
            // The comparison is exact. An equal value raises no Extrusion event, but the selection
            // is re-extruded either way.
            if (dValue != _dExtrusionValue)
            {
                ForceExtrusionValue(dValue);
            }
            PullMode?.extrudeMultipleSelection();
        }

        /// <summary>Sets the extrusion value and tells the boxes even when it did not change.</summary>
        public void ForceExtrusionValue(double dValue)
        {
            _dExtrusionValue = dValue;
            OnExtrusion();
        }

        /// <summary>Extrusion angle in degrees.</summary>
        public double GetExtrusionAngle()
        {
            return _dExtrusionAngle;
        }

        /// <summary>Sets the extrusion angle in degrees.</summary>
        public void SetExtrusionAngle(double dAngle)
        {
            _dExtrusionAngle = dAngle;
            OnExtrusion();
        }

        /// <summary>Sets the distance from the moved bound to the edge end.</summary>
        public void SetExtrusionOffset1(double dValue)
        {
            _dExtrusionOffset1 = dValue;
            OnExtrusion();
        }

        /// <summary>Sets the length of the pulled part of the edge.</summary>
        public void SetExtrusionOffset2(double dValue)
        {
            _dExtrusionOffset2 = dValue;
            OnExtrusion();
        }

        /// <summary>Sets the radius of the fold being pulled.</summary>
        public void SetExtrusionRadius(double dValue)
        {
            // The radius is only stored: it raises no event and is not part of ExtrusionEventArgs.
            _dExtrusionRadius = dValue;
        }

        /// <summary>Sets the width of the box being created.</summary>
        public void SetBoxWidth(double dValue)
        {
            _dBoxWidth = dValue;
            // Both sizes are sent each time; a size never set is 0.
            MeshEdited?.Invoke(new MeshEditEventArgs() { width = _dBoxWidth, height = _dBoxHeight });
        }

        /// <summary>Sets the height of the box being created.</summary>
        public void SetBoxHeight(double dValue)
        {
            _dBoxHeight = dValue;
            MeshEdited?.Invoke(new MeshEditEventArgs() { width = _dBoxWidth, height = _dBoxHeight });
        }

        /// <summary>Sets the two chamfer lengths.</summary>
        public void SetChamfer(double dChamfer0, double dChamfer1)
        {
            // The chamfer, grugeage, notch and smooth corner values are not stored here; they only
            // reach the listeners.
            ChamferEH?.Invoke(new ChamferEventArgs() { chamfer0 = dChamfer0, chamfer1 = dChamfer1 });
        }

        /// <summary>Sets the two grugeage lengths.</summary>
        public void SetGrugeage(double dGrugeage0, double dGrugeage1)
        {
            GrugeageEH?.Invoke(new GrugeageEventArgs() { grugeage0 = dGrugeage0, grugeage1 = dGrugeage1 });
        }

        /// <summary>Sets the notch width, depth and offset.</summary>
        public void SetNotch(double dWidth, double dDepth, double dOffset)
        {
            NotchEH?.Invoke(new NotchEventArgs() { notch0 = dWidth, notch1 = dDepth, notch2 = dOffset });
        }

        /// <summary>Sets the smooth corner radius.</summary>
        public void SetSmoothCornerRadius(double dRadius)
        {
            SmoothCornerEH?.Invoke(new SmoothCornerEventArgs() { radius = dRadius });
        }

        private void OnExtrusion()
        {
            Extrusion?.Invoke(new ExtrusionEventArgs() { value = _dExtrusionValue, angle = _dExtrusionAngle, offset1 = _dExtrusionOffset1, offset2 = _dExtrusionOffset2 });
        }

        #endregion
    }
}
