/*
 * Runs an interactive trim tool in a design viewport, with one static flag choosing object mode or
 * plane mode. Mouse moves first highlight the block under the cursor as the first object. In
 * object mode, they then pick a planar face of a second block, and that face defines the cutting
 * plane. In plane mode, a left click places a red preview plane, arrow and reference sphere on
 * "trim_layer". The plane then follows the mouse, snaps to the grid or magnetic points, and can be
 * rotated or placed by typed distances. Process applies the cut, and Reset clears the selection
 * state, colours and helper layers.
 */
using System;
using System.CodeDom;
using System.Collections;
using UnfoldFileFormat;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;
using System.Xml.Serialization;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using Common;
using log4net;
using UnfoldResources;
using devDept.Eyeshot.Control;
using UnfoldSettings;
using Point = System.Drawing.Point;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using Plane = devDept.Geometry.Plane;
using Environment = devDept.Eyeshot.Environment;
using UnfoldFileFormat.PtB_thickness;


namespace ZenriVo
{
    /// <summary>
    /// One instance belongs to a design viewport. Its fields carry the selection and the preview
    /// geometry between mouse events, typed edits and the final Process call.
    /// </summary>
    public class TrimMode
    {
        /// <summary>
        /// Read only by Process in plane mode. When true, every surface of every block is trimmed.
        /// When false, only the first object, its parent block and its folding children are
        /// trimmed. Being static, it is shared by every instance.
        /// </summary>
        private static bool _bTrimSceneMode = true;
        /// <summary>
        /// Chooses the plane-mode or object-mode handlers in MouseDown, MouseMove and Process. A
        /// right click in object mode can switch it to true.
        /// </summary>
        private static bool _bPlaneTrimerMode = true;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private DesignViewport singleViewportLayout;
        /// <summary>
        /// Becomes true on the first qualifying left click. While false, mouse moves keep replacing
        /// _sObject1 with the block under the cursor.
        /// </summary>
        private bool _bObject1Selected;
        /// <summary>
        /// While false, object-mode mouse moves keep replacing _sObject2 and _Plane2 from the
        /// hovered face.
        /// </summary>
        private bool _bObject2Selected;
        /// <summary>
        /// Block name of the object to trim. Process uses it, and the measurement helpers use it to
        /// fetch P1, P2 and the depth direction.
        /// </summary>
        private string _sObject1;
        private string _sObject2;
        /// <summary>
        /// Set on the first plane-mode click as the plane through the object's OrigEdgeP1 with the
        /// depth direction as normal. Mouse positions are intersected with it. A non-null value is
        /// what routes MouseMove to the plane handler.
        /// </summary>
        private Plane _Plane1;
        /// <summary>
        /// The cutting plane handed to ComputeTrim or Surface.Trim. Its origin is the point that is
        /// moved, measured and snapped.
        /// </summary>
        private Plane _Plane2;
        /// <summary>
        /// Red preview surface on "trim_layer". It is transformed together with _Plane2 and _mArrow
        /// so the three stay aligned.
        /// </summary>
        private PlanarSurface _surf2;
        /// <summary>
        /// Marks which distance was typed last. DrawMeasure uses it to decide which edit field to
        /// leave alone, and SetEdit0/SetEdit1 use it as a toggle.
        /// </summary>
        private EditedParam _CurrEdit;
        /// <summary>
        /// Candidate reference points filled by GetScenePoints. iRefPoint indexes into this list.
        /// </summary>
        private IList<EditablePoint> points;
        /// <summary>
        /// dEdit0 is the distance along the object's P1→P2 axis between the plane origin and the
        /// reference point. dEdit1 is the distance across that axis.
        /// </summary>
        private double dEdit0;
        private double dEdit1;
        private int iRefPoint;
        /// <summary>
        /// Set by the second plane-mode left click. The next left click then runs Process.
        /// </summary>
        private bool _bCenterPosition;
        private Mesh _mArrow;
        /// <summary>
        /// True while the user types distances. It blocks plane-mode mouse moves, and in plane mode
        /// it makes Process return without doing anything.
        /// </summary>
        public bool IsTyping { get; set; }

        /// <summary>
        /// Stores the mode for all instances. In edit mode it resets the current viewport's tool so
        /// that no half-finished selection from the other mode carries over.
        /// </summary>
        public static void SetTrimMode(bool bPlaneTrimMode)
        {
            _bPlaneTrimerMode = bPlaneTrimMode;
            if (UserMode.EDesignMode == ModeType.eEdit)
                (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).TrimMode.Reset();
        }
        /// <summary>
        /// Only stores the flag. It takes effect on the next plane-mode Process call.
        /// </summary>
        public static void SetTrimSceneMode(bool bTrimSceneMode)
        {
            _bTrimSceneMode = bTrimSceneMode;
        }
        /// <summary>
        /// Starts with nothing selected and with the shared creation mode at -1, the same state
        /// Reset produces.
        /// </summary>
        public TrimMode(DesignViewport singleViewportLayout)
        {
            this.singleViewportLayout = singleViewportLayout;
            IsTyping = false;
            _bObject1Selected = false;
            _bObject2Selected = false;
            _bCenterPosition = false;
            _sObject1 = null;
            _sObject2 = null;
            _Plane2 = null;
            _surf2 = null;
            UserMode.TrimModeSet.CreationMode = -1;
        }

        /// <summary>
        /// Disposal only clears the tool's state and helper graphics through Reset.
        /// </summary>
        public void Dispose()
        {
            Reset();
        }

        /// <summary>
        /// Returns the tool to the no-selection state. The first object is redrawn, the second is
        /// recoloured LightCyan, and the helper layers are cleared.
        /// </summary>
        public void Reset()
        {
            IsTyping = false;
            _bObject1Selected = false;
            _bObject2Selected = false;
            _bCenterPosition = false;
            UserMode.TrimModeSet.CreationMode = -1;
            Display.InitColorMethod(colorMethodType.byParent);
            Display.SetColor("", Color.LightCyan, true);
            if (singleViewportLayout.MagneticMode != null)
                singleViewportLayout.MagneticMode.Reset();
            // The object's block may no longer exist, for example after a plane trim rebuilt the
            // scene. So it is only redrawn if still present, while the name is cleared in either
            // case.
            if (_sObject1 != null)
            {
                if (singleViewportLayout.Blocks.Contains(_sObject1))
                {
                    ProcSurfaceObjectList.DrawObject(_sObject1);
                }
                _sObject1 = null;
            }
            // The cutting plane and preview surface are dropped in this branch together with the
            // second object's name.
            if (_sObject2 != null)
            {
                if (singleViewportLayout.Blocks.Contains(_sObject2))
                {
                    Display.SetColor(_sObject2, Color.LightCyan, false);
                }
                _sObject2 = null;
                _Plane2 = null;
                _surf2 = null;
            }
            // Removes the layer holding the preview surface, arrow and reference sphere, then
            // empties the measurement layer.
            if (singleViewportLayout.Layers.Contains("trim_layer"))
            {
                singleViewportLayout.Layers.Remove("trim_layer");
            }
            singleViewportLayout.ResetLayer("measure_layer");
            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Applies the pending cut. Every shown path returns 0.
        /// </summary>
        public int Process()
        {
            int iRes = 0;
            // While distances are being typed in plane mode, a call must not cut. This return
            // happens before OnComputingChanges(true), so no matching false call is needed.
            if (_bPlaneTrimerMode && IsTyping)
                return iRes;

            UserMode.OnComputingChanges(true);
            // Both a target object and a cutting plane are required; otherwise only the computing
            // flag is toggled.
            if (_sObject1 != null && _Plane2 != null)
            {
                // Clearing _Plane1 sends later mouse moves back to the hover-selection handler.
                _Plane1 = null;
                if (!_bPlaneTrimerMode)
                {
                    // Object mode: ComputeTrim gets the first object and the single plane from the
                    // second object's face.
                    List<Plane> planes = new List<Plane>();
                    planes.Add(_Plane2);
                    int compute = ProcSurfaceObjectList.ComputeTrim(_sObject1, planes);

                    // After a successful compute with a second object, the edge end nearer the
                    // plane is pushed outward and the trim is computed again. Example: OrigEdgeP1
                    // (0,0,0), OrigEdgeP2 (100,0,0) and a plane at x=90 give dist1 90 and dist2
                    // 10, so refP1 is (100,0,0). vecTrans is (100,0,0), so contour point (100,0,0)
                    // is replaced with (200,0,0), and its Direction-offset twin is moved the same
                    // way.
                    if (compute == 1 && _sObject2 != null)
                    {
                        int indexObj1 = ProcSurfaceObjectList.getProcSurfObjIndex(_sObject1);
                        int indexObj2 = ProcSurfaceObjectList.getProcSurfObjIndex(_sObject2);
                        ProcSurfaceObject procobj1 = ProcSurfaceObjectList.ProcSurfObj[indexObj1];
                        ProcSurfaceObject procobj2 = ProcSurfaceObjectList.ProcSurfObj[indexObj2];

                        double dist1 = Math.Abs(procobj1.OrigEdgeP1.DistanceTo(_Plane2));
                        double dist2 = Math.Abs(procobj1.OrigEdgeP2.DistanceTo(_Plane2));

                        Point3D refP1 = dist1 < dist2 ? procobj1.OrigEdgeP1 : procobj1.OrigEdgeP2;
                        Point3D refP2 = dist1 < dist2 ? procobj1.OrigEdgeP2 : procobj1.OrigEdgeP1;
                        Vector3D vecTrans = new Vector3D(refP2,
                            refP1);
                        procobj1.ExtContourAdapt.Replace(refP1,
                            refP1 + vecTrans);
                        procobj1.ExtContourAdapt.Replace(refP1 + procobj1.Direction,
                            refP1 + vecTrans + procobj1.Direction);
                        ProcSurfaceObjectList.ComputeTrim(_sObject1, planes);
                    }
                    // Records the action and clears the selection, so the next trim starts from
                    // hovering again.
                    ProcSurfaceObjectList.AddObjectToActionsList(_sObject1, ActionType.eComputeTrim);
                    Reset();
                }
                else
                {
                    // Plane mode: the preview and measurement graphics are taken off before the
                    // scene is rebuilt.
                    double dTolerance = UserMode._dTolerance;

                    if (singleViewportLayout.Layers.Contains("trim_layer"))
                    {
                        singleViewportLayout.Layers.Remove("trim_layer");
                    }
                    singleViewportLayout.ResetLayer("measure_layer");

                    List<Surface> trimedSurfacesList = new List<Surface>();
                    // The first object's creation mode is kept here and written to TrimModeSet at
                    // step 280, before the import starts. ProcSurfObj must not be empty.
                    int x = ProcSurfaceObjectList.ProcSurfObj[0].CreationMode;
                    // Scene mode clones every entity whose runtime type name is exactly
                    // PlanarSurface, Surface or CylindricalSurface. Any other type name, including
                    // a subclass name, is skipped, and the block contents themselves are not
                    // trimmed.
                    if (_bTrimSceneMode)
                    {
                        foreach (Block bl in (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).Blocks)
                        {

                            foreach (Entity en in bl.Entities)
                            {
                                if (en.GetType().Name.Equals("PlanarSurface") || en.GetType().Name.Equals("Surface") || en.GetType().Name.Equals("CylindricalSurface"))
                                {
                                    trimedSurfacesList.Add(en.Clone() as Surface);
                                }
                            }
                        }
                        // Each clone is trimmed on its own list. A NullReferenceException from
                        // Surface.Trim leaves that clone in the list and the loop continues.
                        foreach (Surface surfTocut in trimedSurfacesList)
                        {
                            List<Surface> list_S = new List<Surface>();
                            surfTocut.Selectable = true;
                            list_S.Add(surfTocut);

                            try
                            {
                                Surface.Trim(list_S, _Plane2, dTolerance);
                            }
                            catch (NullReferenceException)
                            {
                            }

                            surfTocut.Selectable = true;
                        }
                    }
                    else
                    {
                        // Selected-object mode: only blocks in ListOfBlocksToTrim are cut, and the
                        // other surfaces are cloned and kept as they are.
                        int iProcSurfaceObjIndex = ProcSurfaceObjectList.getProcSurfObjIndex(_sObject1);
                        if (iProcSurfaceObjIndex > -1)
                        {
                            // The object's parent block, when it has one, is trimmed along with
                            // it.
                            string OldThickness = ProcSurfaceObjectList.ProcSurfObj[iProcSurfaceObjIndex].ParentBlockName;

                            List<Surface> NotTrimedSurfaceList = new List<Surface>();
                            List<Surface> surfacesToTrim = new List<Surface>();
                            List<String> ListOfBlocksToTrim = new List<string>();

                            if (OldThickness != null)
                            {
                                ListOfBlocksToTrim.Add(OldThickness);
                            }

                            ListOfBlocksToTrim.Add(_sObject1);

                            // Folding objects whose parent is the first object are trimmed too.
                            // The scan starts at index 1, so entry 0 is never added here.
                            for (int i = 1; i < ProcSurfaceObjectList.ProcSurfObj.Count(); i++)
                            {
                                if (ProcSurfaceObjectList.ProcSurfObj[i].FoldingObject)
                                    if (ProcSurfaceObjectList.ProcSurfObj[i].ParentBlockName.Equals(_sObject1))
                                        ListOfBlocksToTrim.Add(ProcSurfaceObjectList.ProcSurfObj[i].ObjectName);
                            }

                            // Blocks are looked up by the name "object" plus the list index, e.g.
                            // p = 3 gives "object3". Indices without such a block add nothing.
                            for (int p = 0; p < ProcSurfaceObjectList.ProcSurfObj.Count(); p++)
                            {
                                string s = "object" + p;
                                if (singleViewportLayout.Blocks.Contains(s))
                                {
                                    foreach (Entity en in singleViewportLayout.Blocks[s].Entities)
                                    {
                                        if (en.GetType().Name.Equals("PlanarSurface") ||en.GetType().Name.Equals("Surface") || 
                                            en.GetType().Name.Equals("CylindricalSurface"))
                                        {
                                            if (ListOfBlocksToTrim.Contains(s))
                                            {
                                                surfacesToTrim.Add(en.Clone() as Surface);
                                            }
                                            else
                                            {
                                                NotTrimedSurfaceList.Add(en.Clone() as Surface);
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (Surface surfTocut in surfacesToTrim)
                            {
                                List<Surface> list_S = new List<Surface>();
                                surfTocut.Selectable = true;
                                list_S.Add(surfTocut);

                                try
                                {
                                    Surface.Trim(list_S, _Plane2, dTolerance);
                                }
                                catch (NullReferenceException)
                                {
                                }
                                surfTocut.Selectable = true;
                            }
                            // The untouched surfaces come first, followed by the trimmed ones, in
                            // the list that is put back into the scene.
                            trimedSurfacesList = NotTrimedSurfaceList;
                            trimedSurfacesList.AddRange(surfacesToTrim);

                        }
                    }
                    // The viewport is emptied and filled with just these surfaces, then written to
                    // tempsheet.stp in the user's settings folder. The viewport is emptied again
                    // and refilled from that file, so the scene ends up holding the imported
                    // copies.
                    singleViewportLayout.Reset(true);
                    singleViewportLayout.Entities.AddRange(trimedSurfacesList);
                    string tempFile = UnfoldSettings.SettingsManager.GetPathUser() + @"\tempsheet.stp";
                    WriteParamsWithUnits stepWriteParams = new WriteParamsWithUnits(singleViewportLayout, false);
                    WriteSTEP write = new WriteSTEP(stepWriteParams, tempFile);
                    write.DoWork();
                    singleViewportLayout.Reset(true);
                    ReadSTEP read = new ReadSTEP(tempFile);
                    read.DoWork();
                    read.AddToScene(singleViewportLayout, null);

                    (singleViewportLayout as Environment).Entities.SelectAll();

                    UserMode.TrimModeSet.CreationMode = x;

                    // The reloaded entities, all selected just before, go through the regular 3D
                    // import work. No Reset follows in this branch.
                    Import3DFile import3D = new Import3DFile(singleViewportLayout, null, null, true);
                    ViewportManager.StartWork(singleViewportLayout, import3D);

                    ProcSurfaceObjectList.AddObjectToActionsList(_sObject1, ActionType.ePlaneTrim);

                }
            }
            UserMode.OnComputingChanges(false);
            return iRes;
        }

        /// <summary>
        /// Status codes: 10–12 come from object mode and 20–23 from plane mode.
        /// </summary>
        public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            if (_bPlaneTrimerMode)
            {
                return MouseDownPlaneTrimerMode(e, bMultipleSelection);
            }
            return MouseDownObjectTrimerMode(e, bMultipleSelection);
        }

        /// <summary>
        /// Plane handling of moves only starts once a plane-mode click has set _Plane1. Before
        /// that, both modes use hover selection, which is how plane mode gets its target block.
        /// </summary>
        public int MouseMove(MouseEventArgs e, out bool IsTextOverlayVisible)
        {
            if (_bPlaneTrimerMode && _Plane1 != null)
            {
                return MouseMovePlaneTrimerMode(e, out IsTextOverlayVisible);
            }
            return MouseMoveObjectTrimerMode(e, out IsTextOverlayVisible);
        }

        /// <summary>
        /// Returns 10 when nothing happened, 11 when the hovered block becomes the first object,
        /// and 12 after Process ran.
        /// </summary>
        private int MouseDownObjectTrimerMode(MouseEventArgs e, bool bMultipleSelection)
        {
            int iRes = 10;
            if (e.Button == MouseButtons.Left)
            {
                if (!_bObject1Selected)
                {
                    _bObject1Selected = true;
                    // After the first pick, colours switch to the by-layer method.
                    Display.InitColorMethod(colorMethodType.byLayer);
                    iRes = 11;
                }
                else
                {
                    Process();
                    iRes = 12;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click after the first pick switches the shared mode to plane mode.
                // MouseDownPlaneTrimerMode handles only the left button, so this forwarded click
                // returns 20.
                if (_bObject1Selected)
                {
                    _bPlaneTrimerMode = true;
                    iRes = MouseDownPlaneTrimerMode(e, bMultipleSelection);
                }
            }
            return iRes;
        }

        /// <summary>
        /// Hover handler for both selections. It always returns 0. Moves over the toolbar and null
        /// events are ignored.
        /// </summary>
        private int MouseMoveObjectTrimerMode(MouseEventArgs e, out bool IsTextOverlayVisible)
        {
            int iRes = 0;
            Point pt = new Point { X = 0, Y = 0 };
            string blockname_select = "";
            IsTextOverlayVisible = true;
            _CurrEdit = EditedParam.None;

            if (e == null || !singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
            {
                if (e != null)
                {
                    // First selection: the top parent block under the cursor becomes _sObject1.
                    // The previous highlight goes back to LightCyan, and the new block turns
                    // half-transparent green when it is a registered object. An unregistered
                    // block's name is still stored.
                    if (!_bObject1Selected)
                    {
                        pt = e.Location;
                        Environment.SelectedItem item = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, pt, true);
                        if (item != null && item.Item != null && item.Parents != null && item.Parents.Count > 0)
                        {
                            blockname_select = item.Parents.First().BlockName;
                            if (!String.IsNullOrEmpty(blockname_select))
                            {
                                int ik = ProcSurfaceObjectList.getProcSurfObjIndex(_sObject1);
                                int iref = ProcSurfaceObjectList.getProcSurfObjIndex(blockname_select);
                                if (_sObject1 != null && _sObject1 != blockname_select && ik > -1)
                                {
                                    Display.SetColor(_sObject1, Color.LightCyan, false);
                                }

                                _sObject1 = blockname_select;
                                if (iref > -1)
                                {
                                    Display.SetColor(_sObject1, Color.FromArgb(128, 0, 255, 0), false);
                                }
                                singleViewportLayout.Invalidate();
                            }
                        }
                        // The text overlay stays hidden while choosing objects.
                        IsTextOverlayVisible = false;
                    }
                    else if (!_bObject2Selected)
                    {
                        pt = e.Location;
                        Environment.SelectedItem item = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, pt, true);
                        if (item != null && item.Item != null && item.Parents != null && item.Parents.Count > 0)
                        {
                            blockname_select = item.Parents.First().BlockName;
                            // The second object must be a different block from the first.
                            if (!String.IsNullOrEmpty(blockname_select) && blockname_select != _sObject1)
                            {
                                int ik = ProcSurfaceObjectList.getProcSurfObjIndex(_sObject2);
                                int iref = ProcSurfaceObjectList.getProcSurfObjIndex(blockname_select);
                                if (_sObject2 != null && _sObject2 != blockname_select && ik > -1)
                                {
                                    Display.SetColor(_sObject2, Color.LightCyan, false);
                                }

                                _sObject2 = blockname_select;
                                if (iref > -1)
                                {
                                    Point3D pPick = singleViewportLayout.ScreenToWorld(pt);
                                    if (pPick != null)
                                    {
                                        Surface surf = item.Item as Surface;
                                        // Only a face whose runtime type is exactly PlanarSurface
                                        // defines a cutting plane. For other faces, _sObject2 is
                                        // updated but _Plane2 is not.
                                        if (surf != null && surf.GetType().Name == "PlanarSurface")
                                        {
                                            // The plane normal is the second object's normalized
                                            // depth direction. It is anchored at OrigEdgeP1 when
                                            // the face normal differs from that direction beyond
                                            // tolerance. Otherwise it is anchored at OrigEdgeP1
                                            // plus DepthDirection and the normal is reversed.
                                            // Example: OrigEdgeP1 (10,0,0) and DepthDirection
                                            // (0,0,5) give either a plane at (10,0,0) with normal
                                            // (0,0,1) or a plane at (10,0,5) with normal (0,0,-1).
                                            Vector3D direction = ProcSurfaceObjectList.ProcSurfObj[iref].DepthDirection.Clone() as Vector3D;
                                            direction.Normalize();
                                            if (CustomLib3D.DistanceTo(direction, surf.Normal(0, 0)) > UserMode._dTolerance)
                                            {
                                                _Plane2 = new Plane(ProcSurfaceObjectList.ProcSurfObj[iref].OrigEdgeP1, direction);
                                            }
                                            else
                                            {
                                                _Plane2 = new Plane(ProcSurfaceObjectList.ProcSurfObj[iref].OrigEdgeP1 + ProcSurfaceObjectList.ProcSurfObj[iref].DepthDirection, -1 * direction);
                                            }
                                            Display.SetColor(surf, _sObject2, Color.Red, true);
                                        }

                                    }
                                }
                                singleViewportLayout.Invalidate();
                            }
                        }
                        IsTextOverlayVisible = false;
                    }
                }
                else
                    return 0;
            }
            return iRes;
        }

        /// <summary>
        /// Three left clicks drive plane mode: place the plane (21), fix the position and start
        /// typing (22), apply the cut (23). 20 means nothing changed.
        /// </summary>
        private int MouseDownPlaneTrimerMode(MouseEventArgs e, bool bMultipleSelection)
        {
            int iRes = 20;
            if (e.Button == MouseButtons.Left)
            {
                if (!_bObject1Selected && _sObject1 != null)
                {
                    _bObject1Selected = true;
                    _bCenterPosition = false;
                    // Any face chosen in object mode is discarded so it cannot feed Process.
                    if (_sObject2 != null)
                    {
                        int iref = ProcSurfaceObjectList.getProcSurfObjIndex(_sObject2);
                        if (iref > -1)
                        {
                            Display.SetColor(_sObject2, Color.LightCyan, false);
                        }
                        _sObject2 = null;
                    }
                    int i = ProcSurfaceObjectList.getProcSurfObjIndex(_sObject1);
                    // A block that is not a registered object cancels the pick.
                    if (i < 0)
                    {
                        _bObject1Selected = false;
                        return iRes;
                    }
                    ProcSurfaceObject procobj = ProcSurfaceObjectList.ProcSurfObj[i];
                    _Plane1 = new Plane(procobj.OrigEdgeP1, procobj.DepthDirection);

                    // The initial cutting plane passes through the midpoint of the original edge,
                    // with its normal along the object's Direction. Example: OrigEdgeP1 (0,0,0),
                    // OrigEdgeP2 (100,0,0) and Direction (0,40,0) give origin (50,0,0) and a
                    // normal along +Y.
                    Vector3D vecBase = procobj.Direction.Clone() as Vector3D;
                    vecBase.Length /= 2;
                    Point3D ptCenter = new Segment3D(procobj.OrigEdgeP1, procobj.OrigEdgeP2).MidPoint;
                    Vector3D normal = vecBase;
                    _Plane2 = new Plane(ptCenter, normal);

                    // Preview corners lie half of Direction off the edge ends and extend four
                    // depth lengths either way. With Direction (0,40,0) and DepthDirection
                    // (0,0,5), ptBL is (0,20,-20), ptBR (100,20,-20) and ptTR (100,20,20).
                    Vector3D vecNorm = procobj.DepthDirection.Clone() as Vector3D;
                    vecNorm.Length *= 4;
                    Point3D ptBL = procobj.OrigEdgeP1 + vecBase - vecNorm;
                    Point3D ptBR = procobj.OrigEdgeP2 + vecBase - vecNorm;
                    Point3D ptTR = procobj.OrigEdgeP2 + vecBase + vecNorm;
                    CreatePlaneSurface(ptBL, ptBR, ptTR);
                    // The reference point starts at index 0 of the freshly gathered points.
                    iRefPoint = 0;
                    UpdatePoints();

                    iRes = 21;
                }
                else if (_bCenterPosition)
                {
                    IsTyping = false;
                    Process();
                    iRes = 23;
                }
                else
                {
                    // Mouse moves stop once IsTyping is set, so the plane stays where it is while
                    // distances are entered.
                    _bCenterPosition = true;
                    IsTyping = true;
                    singleViewportLayout.ResetLayer("measure_layer");
                    iRes = 22;
                }
            }
            return iRes;
        }

        /// <summary>
        /// Moves the preview plane to where the mouse ray meets _Plane1, with magnetic or grid
        /// snapping. It always returns 0.
        /// </summary>
        private int MouseMovePlaneTrimerMode(MouseEventArgs e, out bool IsTextOverlayVisible)
        {
            int iRes = 0;
            Point pt = new Point { X = 0, Y = 0 };
            IsTextOverlayVisible = true;
            double dTolerance = UserMode._dTolerance;
            _CurrEdit = EditedParam.None;

            if (e == null || !singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
            {
                if ((e != null) && !IsTyping && _Plane2 != null)
                {
                    int iGridStep = UserMode.GetGridStep();
                    Point3D pInter;
                    singleViewportLayout.ScreenToPlane(e.Location, _Plane1, out pInter);
                    if (pInter != null)
                    {
                        Point3D p0 = _Plane1.Origin.Clone() as Point3D;
                        // Hits within tolerance of _Plane1's origin are ignored.
                        if (p0.DistanceTo(pInter) > dTolerance)
                        {
                            if (singleViewportLayout.MagneticMode != null)
                            {
                                // The magnetic check gets a copy of the cutting plane moved to the
                                // hit point. It may adjust pInter through the ref parameter.
                                Plane pTrans = _Plane2.Clone() as Plane;
                                Transformation trans0 = new Translation(new Vector3D(_Plane2.Origin, pInter));
                                pTrans.TransformBy(trans0);
                                singleViewportLayout.MagneticMode.IsInMagneticArea(ref pInter, pTrans);
                                p0 = pInter.Clone() as Point3D;
                            }
                            else
                            {
                                p0 = pInter.Clone() as Point3D;
                                // Grid snap in _Plane1's 2D coordinates. Truncating to int and
                                // then integer division rounds toward zero: 37.8 with step 10
                                // gives 30, and -37.8 gives -30. GetGridStep must not be 0 here,
                                // since integer division by zero throws.
                                _Plane1.Project(pInter, out double X, out double Y);
                                X = (int)X / iGridStep * iGridStep;
                                Y = (int)Y / iGridStep * iGridStep;
                                Point3D pnt = _Plane1.PointAt(X, Y);
                                p0 = pnt.Clone() as Point3D;
                            }
                            // The translation is relative to the current origin, so the plane,
                            // surface and arrow all land on the snapped point.
                            Transformation trans = new Translation(new Vector3D(_Plane2.Origin, p0));
                            RefreshPlaneSurface(trans);
                            DrawMeasure();
                        }
                    }
                }
                else
                    return 0;
            }
            return iRes;
        }

        /// <summary>
        /// Builds the preview as Surface.CreatePlanar on _Plane2 between two corners. It adds an
        /// arrow at the plane origin along the surface normal, with size arguments 1.44, 18, 2.88
        /// and 8.64 derived from len.
        /// </summary>
        private void CreatePlaneSurface(Point3D pBottomLeft, Point3D pTopRight)
        {
            if (!singleViewportLayout.Layers.Contains("trim_layer"))
            {
                singleViewportLayout.Layers.Add("trim_layer");
            }
            _surf2 = Surface.CreatePlanar(_Plane2, pBottomLeft, pTopRight);
            if (_surf2 != null)
            {
                singleViewportLayout.Entities.Add(_surf2, "trim_layer", Color.Red);

                double len = 36.0;
                _mArrow = Mesh.CreateArrow(_Plane2.Origin, _surf2.Normal(0, 0), .04 * len, .5 * len, .08 * len, .24 * len, 16, Mesh.natureType.RichSmooth, Mesh.edgeStyleType.Sharp);
                singleViewportLayout.Entities.Add(_mArrow, "trim_layer", Color.Red);
            }
        }
        /// <summary>
        /// The fourth corner is pTopRight minus the bottom edge, so the four lines close a
        /// parallelogram. It is turned into a planar surface on _Plane2. The arrow is built as in
        /// the other overload.
        /// </summary>
        private void CreatePlaneSurface(Point3D pBottomLeft, Point3D pBottomRight, Point3D pTopRight)
        {
            if (!singleViewportLayout.Layers.Contains("trim_layer"))
            {
                singleViewportLayout.Layers.Add("trim_layer");
            }
            Vector3D dir = new Vector3D(pBottomLeft, pBottomRight);
            Line line1 = new Line(pBottomLeft, pBottomRight);
            Line line2 = new Line(pBottomRight, pTopRight);
            Line line3 = new Line(pTopRight, pTopRight - dir);
            Line line4 = new Line(pTopRight - dir, pBottomLeft);

            CompositeCurve cc = CustomLib2D.CreateCompositeCurve(new List<ICurve>() { line1, line2, line3, line4 });

            _surf2 = CustomLib3D.CreatePlanarSurface(cc, _Plane2);
            if (_surf2 != null)
            {
                singleViewportLayout.Entities.Add(_surf2, "trim_layer", Color.Red);

                double len = 36.0;
                _mArrow = Mesh.CreateArrow(_Plane2.Origin, _surf2.Normal(0, 0), .04 * len, .5 * len, .08 * len, .24 * len, 16, Mesh.natureType.RichSmooth, Mesh.edgeStyleType.Sharp);
                singleViewportLayout.Entities.Add(_mArrow, "trim_layer", Color.Red);
            }
        }

        /// <summary>
        /// Turns the cutting plane about an axis through its origin along the first object's depth
        /// direction. Negative angles are mapped up by 360, e.g. -90 becomes 270.
        /// </summary>
        public void RotatePlane(double dDegreeAngle)
        {
            if (_Plane2 != null)
            {
                dDegreeAngle = dDegreeAngle < 0 ? 360 + dDegreeAngle : dDegreeAngle;
                double dAngle = dDegreeAngle * Math.PI / 180.0;
                Vector3D dir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_sObject1);
                Transformation trans = new Rotation(dAngle, _Plane2.Origin + dir, _Plane2.Origin - dir);
                RefreshPlaneSurface(trans);
            }
        }

        /// <summary>
        /// Applies a relative transformation to _Plane2, _surf2 and _mArrow together, so repeated
        /// calls accumulate. The layer is recreated, the surface edges are rebuilt, and the
        /// surface, arrow and reference sphere are re-added. _mArrow is set whenever _surf2 is,
        /// since both are created together.
        /// </summary>
        private void RefreshPlaneSurface(Transformation trans)
        {
            if (_surf2 != null)
            {
                double dThreshold = UserMode._dTolerance;
                if (singleViewportLayout.Layers.Contains("trim_layer"))
                {
                    singleViewportLayout.Layers.Remove("trim_layer");
                }
                singleViewportLayout.Layers.Add("trim_layer");

                _Plane2.TransformBy(trans);
                _surf2.TransformBy(trans);
                _surf2.RebuildEdges(dThreshold);
                singleViewportLayout.Entities.Add(_surf2, "trim_layer", Color.Red);

                _mArrow.TransformBy(trans);
                singleViewportLayout.Entities.Add(_mArrow, "trim_layer", Color.Red);

                DrawPoints();
                singleViewportLayout.Invalidate();
            }
        }

        /// <summary>
        /// Reuses the list when it exists. GetScenePoints fills it with the first object's points
        /// relative to _Plane1's origin, and the drawing-point list it also fills is discarded.
        /// </summary>
        private void UpdatePoints()
        {
            if (points != null)
            {
                points.Clear();
            }
            else
            {
                points = new List<EditablePoint>();
            }
            IList<DrawingPoint> list = new List<DrawingPoint>();
            ProcSurfaceObjectList.GetScenePoints(_sObject1, _Plane1.Origin, ref points, ref list, 0);
            DrawPoints();
        }

        /// <summary>
        /// Only the point at iRefPoint gets a sphere. It is zoom-invariant so its screen size stays
        /// fixed, and EntityData carries the point's index. An out-of-range index draws nothing.
        /// </summary>
        private void DrawPoints()
        {
            for (int i = 0; i < points.Count(); i++)
            {
                if (i == iRefPoint)
                {
                    Mesh sphere = Mesh.CreateSphere(7, 16, 16, Mesh.natureType.RichSmooth);
                    sphere.Translate(new Vector3D(new Point3D(0, 0, 0), points[i].Point));
                    sphere.EntityData = i;
                    ZoomInvariantMesh zoomMesh = new ZoomInvariantMesh(sphere);
                    zoomMesh.vp = singleViewportLayout;
                    singleViewportLayout.Entities.Add(zoomMesh, "trim_layer", Color.Blue);
                }
            }
            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Projects the reference point onto the line through the plane origin along P1→P2 to get
        /// intP3. It projects the plane origin onto the parallel line through the reference point
        /// to get intP4. Example: axis (1,0,0), plane origin (30,5,0) and reference (10,0,0) give
        /// intP3 (10,5,0) with dEdit0 = 20, and intP4 (30,0,0) with dEdit1 = 5.
        /// </summary>
        private void DrawMeasure()
        {
            singleViewportLayout.ResetLayer("measure_layer");
            Point3D P1 = ProcSurfaceObjectList.getProcSurfObjP1(_sObject1);
            Point3D P2 = ProcSurfaceObjectList.getProcSurfObjP2(_sObject1);
            Vector3D vecDepth = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_sObject1);
            Point3D ptPlan = _Plane2.Origin.Clone() as Point3D;
            if (iRefPoint >= 0 && P1 != null && P2 != null && vecDepth != null && ptPlan != null)
            {
                Point3D ptRef = points[iRefPoint].Point.Clone() as Point3D;
                Vector3D vecAx = new Vector3D(P1, P2);
                // The segments reach 1000 axis lengths one way and 100 the other, so projections
                // of nearby points land within them.
                Segment3D seg3 = new Segment3D(ptPlan + 1000 * vecAx, ptPlan - 100 * vecAx);
                Segment3D seg4 = new Segment3D(ptRef + 1000 * vecAx, ptRef - 100 * vecAx);

                Point3D intP3 = ptRef.ProjectTo(seg3);
                Point3D intP4 = ptPlan.ProjectTo(seg4);

                Vector3D vec1 = new Vector3D(intP4, ptPlan);
                dEdit0 = ptPlan.DistanceTo(intP3);
                // When the plane origin already lies on the reference line, the offset from intP4
                // is zero. The dimension offset is then taken across the axis via a cross product
                // with the depth direction.
                if (vec1.IsZero && dEdit0 > 0)
                {
                    vec1 = Vector3D.Cross(new Vector3D(ptPlan, ptRef), vecDepth);
                }
                vec1.Length = 12;
                singleViewportLayout.DrawMeasure(ptPlan, intP3, vec1, false, OverlayTextType.ttEdit0);

                Vector3D vec2 = new Vector3D(intP3, ptPlan);
                dEdit1 = ptPlan.DistanceTo(intP4); ;
                if (vec2.IsZero && dEdit1 > 0)
                {
                    vec2 = Vector3D.Cross(vecDepth, new Vector3D(ptPlan, ptRef));
                }
                vec2.Length = 12;
                singleViewportLayout.DrawMeasure(ptPlan, intP4, vec2, false, OverlayTextType.ttEdit1);
            }
            // The field matching the value just typed receives -1, and the other field gets the
            // freshly measured distance.
            switch (_CurrEdit)
            {
                case EditedParam.Edit0:
                    singleViewportLayout.SetEdit(-1, dEdit1);
                    break;
                case EditedParam.Edit1:
                    singleViewportLayout.SetEdit(dEdit0, -1);
                    break;
                default:
                    singleViewportLayout.SetEdit(dEdit0, dEdit1);
                    break;
            }
        }

        /// <summary>
        /// A second call while Edit0 is already the current edit only clears the mark. Otherwise
        /// the value is stored and the plane is moved to match it. It always returns 0.
        /// </summary>
        public int SetEdit0(double value)
        {
            if (_CurrEdit == EditedParam.Edit0)
            {
                _CurrEdit = EditedParam.None;
                return 0;
            }
            dEdit0 = value;
            _CurrEdit = EditedParam.Edit0;
            UpdatePosition();
            return 0;
        }
        public int SetEdit1(double value)
        {
            if (_CurrEdit == EditedParam.Edit1)
            {
                _CurrEdit = EditedParam.None;
                return 0;
            }
            dEdit1 = value;
            _CurrEdit = EditedParam.Edit1;
            UpdatePosition();
            return 0;
        }

        /// <summary>
        /// Moves the plane origin to the reference point plus dEdit0 along the axis and dEdit1
        /// across it. Continuing the DrawMeasure example, typing 40 for dEdit0 gives vec1 (40,0,0)
        /// and vec2 (0,5,0), so the origin moves from (30,5,0) to (50,5,0).
        /// </summary>
        private void UpdatePosition()
        {
            Point3D P1 = ProcSurfaceObjectList.getProcSurfObjP1(_sObject1);
            Point3D P2 = ProcSurfaceObjectList.getProcSurfObjP2(_sObject1);
            Vector3D vecDepth = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_sObject1);
            Point3D ptPlan = _Plane2.Origin.Clone() as Point3D;
            Point3D ptRef = points[iRefPoint].Point.Clone() as Point3D;
            Vector3D vecAx = new Vector3D(P1, P2);
            Segment3D seg3 = new Segment3D(ptPlan + 1000 * vecAx, ptPlan - 100 * vecAx);
            Segment3D seg4 = new Segment3D(ptRef + 1000 * vecAx, ptRef - 100 * vecAx);

            Point3D intP3 = ptRef.ProjectTo(seg3);
            Point3D intP4 = ptPlan.ProjectTo(seg4);

            Vector3D vec1 = new Vector3D(ptRef, intP4);
            Vector3D vec2 = new Vector3D(ptRef, intP3);
            // If the plane origin lies on either line through the reference point, that direction
            // is zero. It is rebuilt from the other direction and the depth vector, so the
            // requested length can still be applied.
            if (vec1.IsZero)
            {
                vec1 = Vector3D.Cross(vecDepth, vec2);
            }
            if (vec2.IsZero)
            {
                vec2 = Vector3D.Cross(vec1, vecDepth);
            }
            vec1.Length = dEdit0;
            vec2.Length = dEdit1;

            Transformation trans = new Translation(new Vector3D(_Plane2.Origin, ptRef + vec1 + vec2));
            RefreshPlaneSurface(trans);
            DrawMeasure();
        }

        /// <summary>
        /// Steps the reference index forward, wrapping past the last point to 0. For example, with
        /// 4 points index 3 goes to 0, and -1 also restarts at 0. The layer is recreated before the
        /// sphere and measures are redrawn. The index is logged in either mode.
        /// </summary>
        public void GetNextRefPoint()
        {
            if (_bPlaneTrimerMode)
            {
                if (singleViewportLayout.Layers.Contains("trim_layer"))
                {
                    singleViewportLayout.Layers.Remove("trim_layer");
                }
                singleViewportLayout.Layers.Add("trim_layer");
                if (iRefPoint > -1 && iRefPoint < points.Count() - 1)
                {
                    iRefPoint++;
                }
                else
                {
                    iRefPoint = 0;
                }
                DrawPoints();
                DrawMeasure();
            }
            LogCustomManager.WriteLog("GetNextRefPoint: " + iRefPoint, true);
        }

        /// <summary>
        /// Steps backward, wrapping from 0 to the last index. With no points this gives -1, and
        /// DrawMeasure then skips both dimensions.
        /// </summary>
        public void GetPrevRefPoint()
        {
            if (_bPlaneTrimerMode)
            {
                if (singleViewportLayout.Layers.Contains("trim_layer"))
                {
                    singleViewportLayout.Layers.Remove("trim_layer");
                }
                singleViewportLayout.Layers.Add("trim_layer");
                if (iRefPoint > 0)
                {
                    iRefPoint--;
                }
                else
                {
                    iRefPoint = points.Count() - 1;
                }
                DrawPoints();
                DrawMeasure();
            }
            LogCustomManager.WriteLog("GetPrevRefPoint: " + iRefPoint, true);
        }

        /// <summary>
        /// Turns the current tool's cutting plane half a turn about the depth axis. It only acts
        /// when the current viewport is a DesignViewport in edit mode.
        /// </summary>
        public static void FlipPlane()
        {
            if (ProcSurfaceObjectList.SingleViewportLayout is DesignViewport &&
                UserMode.EDesignMode == ModeType.eEdit)
            {
                (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).TrimMode.RotatePlane(180);
            }
        }
    }
}
