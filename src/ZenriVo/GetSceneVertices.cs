/*
 * Collects snap points and surfaces from an Eyeshot model on a background worker, then defines
 * entity types that draw without writing depth. DoWork hands control to Process, which gathers
 * entities from the last selection or the whole model and expands block references through
 * ProcessSubBlockReference. GetSurfaces turns those entities into a flat list of surfaces, and
 * Process then walks each surface's edges to fill _lSceneVertices and _lSceneSurfaces, which
 * callers read once the work is done. The same progress counters are reset and reused by each
 * phase. RefVertex pairs each point with the surface it came from.
 */
using UnfoldFileFormat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileProcessing;
using devDept.Eyeshot;
using UnfoldSettings;
using RalnefenUnfoldResources;

namespace ZenriVo
{
    /// <summary>
    /// Background unit whose results are left in the two public lists rather than handed over in
    /// WorkCompleted.
    /// </summary>
    public class GetSceneVertices : devDept.Eyeshot.WorkUnit
    {
        // Log custom
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(GetSceneVertices));

        /// <summary>
        /// Output points, each tied to its source surface; they are appended in the order the
        /// surfaces and their edge curves are visited.
        /// </summary>
        public List<RefVertex> _lSceneVertices;
        /// <summary>
        /// Output surfaces, one per non-null entry GetSurfaces produced, with plain surfaces
        /// swapped for their planar form where promotion yields one.
        /// </summary>
        public List<devDept.Eyeshot.Entities.Surface> _lSceneSurfaces;

        /// <summary>
        /// Tolerance used to regenerate a cloned Brep before it is split into surfaces.
        /// </summary>
        double _dDisplayTolerance = 0.1;

        devDept.Eyeshot.Model _viewport;
        
        int _iComputedEntities = 0;     // Progress bar
        int _iNbEntities = -1;          // Progress bar
        string _sProgressBarMsg = "";   // Progress bar

        /// <summary>
        /// When true, entities come from the last selection instead of every entity in the model.
        /// </summary>
        bool _bUseEntitySelection;

        #region Background

        BackgroundWorker _worker;       // Background
        DoWorkEventArgs _doWorkEventArgs; // Background

        /// <summary>
        /// The worker and arguments are stored first because Process and GetSurfaces pass _worker
        /// to every progress update.
        /// </summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;
            Process();  // Run this in the background
        }

        /// <summary>
        /// The lists are created here, so they are empty, not null, until the work runs and stay
        /// empty if it never does.
        /// </summary>
        public GetSceneVertices(devDept.Eyeshot.Model viewport, UCFObjectSelection UCFObjSel, bool bUseEntitySelection)
        {
            _viewport = viewport;
            _lSceneVertices = new List<RefVertex>();
            _lSceneSurfaces = new List<devDept.Eyeshot.Entities.Surface>();
            _bUseEntitySelection = bUseEntitySelection;
        }

        /// <summary>
        /// Works in three passes: collect entities, reduce them to surfaces, then derive points
        /// from each surface's edges. The result is always 0, and the real output is the two lists.
        /// </summary>
        int Process()
        {
            int iRetour = 0;
            LogCustomManager.WriteLog("GetObjects(): Start", true);

            // Tolerance for recognising a general curve as an arc.
            double dTol = UserMode._dTolerance;

            _sProgressBarMsg = LocalizationResources.Loading;
            _iComputedEntities = 0;
            _iNbEntities = _viewport.Entities.Count;
            base.UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);

            List<Entity> lEntities = new List<Entity>();

            if (_bUseEntitySelection == true)
            {
                // A selected item may be a block reference itself or a sub-item whose first parent
                // is one. In both cases the whole block is expanded instead of the single item.
                foreach (devDept.Eyeshot.Environment.SelectedItem cSel in ObjectSelection.GetLastSelectedItems())
                {
                    if (cSel.Item != null)
                    {
                        // Type checks compare the exact runtime type name, so subclasses do not
                        // match and fall through to the later branches.
                        if (cSel.Item.GetType().Name == "BlockReference")
                        {
                            BlockReference bSel = cSel.Item as BlockReference;
                            ProcessSubBlockReference(bSel, ref lEntities);
                        }
                        else if (cSel.Parents != null && cSel.Parents.Count > 0 && cSel.Parents.First().GetType().Name == "BlockReference")
                        {
                            BlockReference bSel = cSel.Parents.First();
                            ProcessSubBlockReference(bSel, ref lEntities);
                        }
                        else if (cSel.Item is Entity)
                        {
                            lEntities.Add(cSel.Item);
                        }
                    }
                }
            }
            else
            {
                // Progress here counts model entities, including each block reference once,
                // however many entities it expands to.
                foreach (Entity ent in _viewport.Entities)
                {
                    if (ent.GetType().Name == "BlockReference")
                    {
                        BlockReference blockRefSel = ent as BlockReference;
                        ProcessSubBlockReference(blockRefSel, ref lEntities);
                    }
                    else
                    {
                        lEntities.Add(ent);
                    }
                    _iComputedEntities++;
                    base.UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
                }
            }

            LogCustomManager.WriteLog("GetObjects() - _viewport.Entities: " + _viewport.Entities.Count(), true);

            // GetSurfaces
            CompositeCurve ccResid;
            List<CompositeCurve> lCCResid;
            List<Entity> lSurfaces = new List<Entity>();

            // Passed as the transformation for top-level entities. When it tests as identity,
            // GetSurfaces adds surfaces as they are, without cloning.
            devDept.Geometry.Transformation fullTransformation = new devDept.Geometry.Transformation(1);
            GetSurfaces(lEntities, ref lSurfaces, fullTransformation);
            
            _sProgressBarMsg = LocalizationResources.Loading;
            _iComputedEntities = 0;
            _iNbEntities = lSurfaces.Count;
            base.UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);

            foreach (Entity ent in lSurfaces)
            {
                if(ent != null)
                { 
                    // Splits the surface's edges into ccResid, whose curves give corner and curve
                    // points, and lCCResid, each of which contributes only the midpoint of its
                    // bounding box.
                    CustomEntity.DispatchInteriorExteriorEdges((Surface)ent, out ccResid, out lCCResid);

                    // Surfaces of the exact type Surface are swapped for their promoted form only
                    // when that form is a PlanarSurface, so RefVertex can snap their points onto
                    // the plane. Every other surface is stored unchanged.
                    if (ent.GetType().Name == "Surface")
                    {
                        Surface surfPromote = ((Surface)ent).Promote();
                        if (surfPromote != null && surfPromote.GetType().Name == "PlanarSurface")
                        {
                            _lSceneSurfaces.Add(surfPromote as PlanarSurface);
                        }
                        else
                        {
                            _lSceneSurfaces.Add((Surface)ent);
                        }
                    }
                    else
                    {
                        _lSceneSurfaces.Add((Surface)ent);
                    }

                    if (ccResid != null)
                    {
                        foreach (ICurve curve in ccResid.CurveList)
                        {
                            // Only start points are taken from lines. In a chained composite
                            // curve, each end point is the start of the following curve.
                            if (curve.GetType().Name == "Line")
                            {
                                // The vertex keeps the entity as it came from GetSurfaces, even
                                // when a promoted planar copy was stored in _lSceneSurfaces.
                                _lSceneVertices.Add(new RefVertex(curve.StartPoint, (Surface)ent));
                            }
                            else if (curve.GetType().Name == "Arc")
                            {
                                Arc cArc = curve as Arc;
                                _lSceneVertices.Add(new RefVertex(cArc.StartPoint, (Surface)ent));
                                _lSceneVertices.Add(new RefVertex(cArc.Center, (Surface)ent));
                                _lSceneVertices.Add(new RefVertex(cArc.MidPoint, (Surface)ent));

                                // Builds a line along the start tangent and projects the end point
                                // onto it. Example: a radius-1 arc from (1,0) to (0,1) around the
                                // origin has unit start tangent (0,1), so the segment runs from
                                // (1,0) to (1,1) and the end point projects to (1,1), the corner
                                // where the tangents at both ends meet.
                                devDept.Geometry.Segment3D _Seg1 = new devDept.Geometry.Segment3D(cArc.StartPoint, cArc.StartPoint + cArc.StartTangent);
                                _lSceneVertices.Add(new RefVertex(cArc.EndPoint.ProjectTo(_Seg1), (Surface)ent));
                            }

                            else if (curve.GetType().Name == "EllipticalArc")
                            {
                                // Only the start point and center are added for elliptical arcs.
                                EllipticalArc cArc = curve as EllipticalArc;
                                _lSceneVertices.Add(new RefVertex(cArc.StartPoint, (Surface)ent));
                                _lSceneVertices.Add(new RefVertex(cArc.Center, (Surface)ent));
                            }
                            else if (curve.GetType().Name == "Circle")
                            {
                                Circle cCircle = curve as Circle;
                                _lSceneVertices.Add(new RefVertex(cCircle.StartPoint, (Surface)ent));
                                // Adds points at curve parameters 0.25, 0.5 and 0.75 besides the
                                // start and center. Where these fall depends on the circle's
                                // parameter domain.
                                _lSceneVertices.Add(new RefVertex(cCircle.PointAt(0.25), (Surface)ent));
                                _lSceneVertices.Add(new RefVertex(cCircle.PointAt(0.50), (Surface)ent));
                                _lSceneVertices.Add(new RefVertex(cCircle.PointAt(0.75), (Surface)ent));
                                _lSceneVertices.Add(new RefVertex(cCircle.Center, (Surface)ent));
                            }
                            else if (curve.GetType().Name == "Curve")
                            {
                                Curve cCurve = curve as Curve;

                                // A general curve that fits an arc within dTol gets the same four
                                // points as a true arc. Otherwise its control points are used,
                                // which need not lie on the curve.
                                Arc cArc = CustomLib2D.ConvertToArc(cCurve, dTol);

                                if (cArc != null)
                                {
                                    _lSceneVertices.Add(new RefVertex(cArc.StartPoint, (Surface)ent));
                                    _lSceneVertices.Add(new RefVertex(cArc.Center, (Surface)ent));
                                    _lSceneVertices.Add(new RefVertex(cArc.MidPoint, (Surface)ent));

                                    devDept.Geometry.Segment3D _Seg1 = new devDept.Geometry.Segment3D(cArc.StartPoint, cArc.StartPoint + cArc.StartTangent);
                                    _lSceneVertices.Add(new RefVertex(cArc.EndPoint.ProjectTo(_Seg1), (Surface)ent));
                                }
                                else
                                {
                                    for (int j = 0; j < cCurve.ControlPoints.Count(); j++)
                                    {
                                        _lSceneVertices.Add(new RefVertex(cCurve.ControlPoints[j], (Surface)ent));
                                    }
                                }
                            }
                        }
                    }

                    if (lCCResid != null)
                    {
                        foreach (CompositeCurve compCrv in lCCResid)
                        {
                            if (compCrv != null && compCrv.CurveList.Count > 0)
                            {
                                // The bounding box is only filled after a regen, so curves lacking
                                // one are regenerated before the midpoint of the box corners is
                                // taken.
                                if (compCrv.BoxMin == null || compCrv.BoxMax == null)
                                {
                                    compCrv.Regen(0.1);
                                }

                                if (compCrv.BoxMin != null && compCrv.BoxMax != null)
                                {
                                    _lSceneVertices.Add(new RefVertex(new Segment3D(compCrv.BoxMin, compCrv.BoxMax).MidPoint, (Surface)ent));
                                }
                            }
                        }   
                    }
                }

                // Counts every entry, null ones included, so progress reaches the total set from
                // lSurfaces.Count.
                _iComputedEntities++;
                base.UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
            }

            return iRetour;
        }

        /// <summary>
        /// Appends the block's entities to the list. It places them with the reference's full
        /// transformation, which MathUtils computes from the model's entities and blocks.
        /// </summary>
        void ProcessSubBlockReference(BlockReference currentBlockReference, ref List<Entity> lSelectedEntities)
        {
            // Computed before the block lookup, so this runs even when the block name is unknown
            // and nothing is added.
            devDept.Geometry.Transformation fullTransformation = MathUtils.GetFullTransformation(currentBlockReference, _viewport.Entities.ToArray(), _viewport.Blocks, true);

            string sBlockName = currentBlockReference.BlockName;
            if (_viewport.Blocks.Contains(sBlockName) && _viewport.Blocks[sBlockName].Entities != null)
            {
                // With an identity transformation the block's own entity objects are added, not
                // copies.
                if(fullTransformation.IsIdentity())
                {
                    lSelectedEntities.AddRange(_viewport.Blocks[sBlockName].Entities);
                }
                else
                {
                    foreach (Entity ent in _viewport.Blocks[sBlockName].Entities)
                    {
                        if (ent.GetType().Name == "Brep")
                        {
                            // Breps and surfaces are cloned before being moved, so the block
                            // definition shared by other references keeps its original geometry.
                            Brep entNew = (ent as Brep).Clone() as Brep;
                            entNew.TransformBy(fullTransformation);
                            lSelectedEntities.Add(entNew);
                        }
                        else if (ent is Surface)
                        {
                            Surface entNew = (ent as Surface).Clone() as Surface;
                            entNew.TransformBy(fullTransformation);
                            lSelectedEntities.Add(entNew);
                        }
                        else
                        {
                            // Other entity types are added as the block holds them, without the
                            // transformation.
                            lSelectedEntities.Add(ent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds surfaces & brep in 2nd param list, returns block name
        /// </summary>
        string GetSurfaces(List<Entity> lEntities, ref List<Entity> lOutEntities, devDept.Geometry.Transformation fullTransformation)
        {
            double dTol = UserMode._dTolerance;
            string sBlockName = null;
            
            LogCustomManager.WriteLog("AddEntities(): Start", true);

            string sProgressBarMsg = LocalizationResources.Loading;
            _iComputedEntities = 0;
            _iNbEntities = lEntities.Count;
            // Resets the shared counters, so a recursive call restarts progress with its own
            // entity count before the outer loop resumes counting.
            base.UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);

            foreach (Entity ent in lEntities)
            {
                LogCustomManager.WriteLog("AddEntities() - ent.GetType(): " + ent.GetType().Name, true);
                if (ent.GetType().Name == "BlockReference")
                {
                    BlockReference blockRef = ent as BlockReference;
                    if (_viewport.Blocks.Contains(blockRef.BlockName))
                    {
                        devDept.Geometry.Transformation fullTransformationBlock = MathUtils.GetFullTransformation(blockRef, _viewport.Entities.ToArray(), _viewport.Blocks, true);
                        GetSurfaces(_viewport.Blocks[blockRef.BlockName].Entities.ToList(), ref lOutEntities, fullTransformationBlock);
                    }
                    if (sBlockName == null)
                    {
                        sBlockName = blockRef.BlockName;
                    }
                }
                else if (ent.GetType().Name == "Brep")
                {
                    // The Brep is cloned so that regenerating and converting it leaves the model
                    // entity untouched.
                    Entity cent = ent.Clone() as Entity;
                    if (cent != null)
                    {
                        cent.Regen(_dDisplayTolerance);
                        Entity[] entSurfs = ((Brep)cent).ConvertToSurfaces();

                        if (entSurfs != null)
                        {
                            foreach (Entity b in entSurfs)
                            {
                                Surface surf = (Surface)b;

                                // Surfaces from ConvertToSurfaces belong to the clone, so they are
                                // transformed in place without another copy.
                                if (!fullTransformation.IsIdentity())
                                {
                                    surf.TransformBy(fullTransformation);
                                }

                                // A plain surface that cannot be promoted is split by
                                // CustomEntity.Simplify into several surfaces within dTol, not
                                // kept whole.
                                if (surf.GetType().Name.Equals("Surface"))
                                {
                                    Surface surfPromote = surf.Promote();
                                    if (surfPromote != null)
                                    {
                                        lOutEntities.Add(surfPromote);
                                    }
                                    else
                                    {
                                        List<Surface> lSurfaces = CustomEntity.Simplify(surf, dTol);
                                        lOutEntities.AddRange(lSurfaces);
                                    }
                                }
                                else
                                {
                                    lOutEntities.Add(surf);
                                }
                            }
                        }
                    }

                }
                else if (ent.GetType().Name.Equals("Surface"))
                {
                    // Exact type Surface only. Derived types such as PlanarSurface report a
                    // different name and reach the final branch instead.
                    Surface surf = ent as Surface;

                    // Cloning before transforming keeps the model's or block's entity unchanged.
                    if (!fullTransformation.IsIdentity())
                    {
                        surf = surf.Clone() as Surface;
                        surf.TransformBy(fullTransformation);
                    }

                    // Unlike the Brep branch, a failed promotion keeps the surface as it is rather
                    // than simplifying it.
                    Surface surfPromote = surf.Promote();
                    if (surfPromote != null)
                    {
                        lOutEntities.Add(surfPromote);
                    }
                    else
                    {
                        lOutEntities.Add(surf);
                    }
                }
                else if (ent.GetType().Name.Equals("TabulatedSurface"))
                {
                    TabulatedSurface tabulatedSurf = ent as TabulatedSurface;

                    if (!fullTransformation.IsIdentity())
                    {
                        tabulatedSurf = tabulatedSurf.Clone() as TabulatedSurface;
                        tabulatedSurf.TransformBy(fullTransformation);
                    }

                    PlanarSurface planSurf;
                    Surface cylSurf = null;
                    // Tries a planar form first, then a cylindrical one, and keeps the tabulated
                    // surface only when neither succeeds.
                    if (tabulatedSurf.TryGetPlanar(out planSurf))
                    {
                        lOutEntities.Add(planSurf);
                    }
                    else if (tabulatedSurf.TryGetCylindrical(ref cylSurf))
                    {
                        lOutEntities.Add(cylSurf);
                    }
                    else
                    {
                        lOutEntities.Add(tabulatedSurf);
                    }
                }
                else
                {
                    // Any other surface subtype is added as is or as a transformed copy.
                    // Non-surface entities are dropped here.
                    Surface surf = ent as Surface;
                    if (surf != null)
                    {
                        if (!fullTransformation.IsIdentity())
                        {
                            surf = surf.Clone() as Surface;
                            surf.TransformBy(fullTransformation);
                        }

                        lOutEntities.Add(surf);
                    }                   
                }
                _iComputedEntities++;
                base.UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
            }
            LogCustomManager.WriteLog("AddEntities(): End", true);

            if(sBlockName == null)
            {
                return "Solid#1";
            }
            else
            {
                return sBlockName;
            }
        }

        /// <summary>
        /// Nothing is done on completion; callers read the public lists directly.
        /// </summary>
        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)
        {
        }

        #endregion
    }

    /// <summary>
    /// A point paired with the surface it belongs to.
    /// </summary>
    public class RefVertex
    {
        devDept.Geometry.Point3D _pVertex = null;
        Surface _surf = null;

        public devDept.Geometry.Point3D Vertex
        {
            get { return _pVertex; }
            set { _pVertex = value; }
        }

        public Surface Surf
        {
            get { return _surf; }
            set { _surf = value; }
        }

        public RefVertex() 
        {
            _pVertex = null;
            _surf = null;
        }
        /// <summary>
        /// Expects a non-null surface, since its runtime type is read first. For a PlanarSurface
        /// the point is projected into the plane's 2D parameters and evaluated back, so the stored
        /// vertex lies on the plane even if the edge point was slightly off it.
        /// </summary>
        public RefVertex(devDept.Geometry.Point3D pVertex, Surface surf) 
        {
            if (surf.GetType().Name == "PlanarSurface")
            {
                PlanarSurface pSurf = surf as PlanarSurface;

                devDept.Geometry.Point2D pInSurfLocal;
                pSurf.Project(pVertex, out pInSurfLocal);

                _pVertex = pSurf.PointAt(pInSurfLocal);
                _surf = pSurf;
            }
            else
            {
                _pVertex = pVertex;
                _surf = surf;
            }
        }
    }

    /// <summary>
    /// Line whose drawing leaves the depth buffer unchanged.
    /// </summary>
    internal class MyLineOnTop : Line
    {
        public MyLineOnTop(Line another) : base(another) { }

        protected override void Draw(DrawParams data)
        {
            // Depth writes are turned off between a push and a pop, so this entity does not hide
            // geometry drawn after it. The pop restores the previous state for the rest of the
            // scene, so the two calls must stay paired.
            data.RenderContext.PushDepthStencilState();
            data.RenderContext.SetState(depthStencilStateType.WriteDepthOff);

            base.Draw(data);

            data.RenderContext.PopDepthStencilState();
        }
    }

    /// <summary>
    /// Linear dimension drawn with depth writes off, in the same way as MyLineOnTop.
    /// </summary>
    internal class MyLinearDimOnTop : LinearDim
    {
        public MyLinearDimOnTop(LinearDim another) : base(another) { }

        protected override void Draw(DrawParams data)
        {
            data.RenderContext.PushDepthStencilState();
            data.RenderContext.SetState(depthStencilStateType.WriteDepthOff);

            base.Draw(data);

            data.RenderContext.PopDepthStencilState();
        }
    }

    /// <summary>
    /// Text drawn with depth writes off. The state change is bracketed by push and pop so other
    /// entities draw with the state they expect.
    /// </summary>
    internal class MyTextOnTop : Text
    {
        public MyTextOnTop(Text another) : base(another) { }

        protected override void Draw(DrawParams data)
        {
            data.RenderContext.PushDepthStencilState();
            data.RenderContext.SetState(depthStencilStateType.WriteDepthOff);

            base.Draw(data);

            data.RenderContext.PopDepthStencilState();
        }
    }
}
