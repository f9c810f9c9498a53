namespace ZenriVo
{
    #region Using Directives

    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;

    using System.Drawing;
    using RalnefenUnfoldResources;

    using devDept.Graphics;
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;

    using UnfoldFileFormat;
    using UnfoldSettings;
    using System.Linq;

    #endregion

    /// <summary>
    /// Fonctions du mode de mesure d'un objet maillé
    /// </summary>
    public class MeshMeasureMode
    {
        /// <summary>
        /// Set only when the constructor receives a non-null viewport; every other member
        /// dereferences it, and all layers and entities of this tool live in it.
        /// </summary>
        private Model _viewport;
        /// <summary>
        /// Candidate vertices: DrawMeshes searches it for the one nearest the cursor and indexes
        /// into it, and CheckCommonSurface scans it for coincident duplicates; each entry carries
        /// its point and owning surface.
        /// </summary>
        public List<RefVertex> _lSceneVertices;
        public List<Surface> _lSceneSurfaces;
        /// <summary>
        /// VertexSelection while points are being picked, MeasureTypeSelection once both distance
        /// points are set and the dimension follows the cursor until the next click.
        /// </summary>
        private UserStep _userStep;
        /// <summary>
        /// First picked point; in angle mode its surface defines the first plane.
        /// </summary>
        private RefVertex _pPoint1;
        /// <summary>
        /// Second picked point; CheckCommonSurface may replace both points with coincident entries
        /// from another surface.
        /// </summary>
        private RefVertex _pPoint2;
        /// <summary>
        /// Latest candidate under the cursor (nearest vertex, or a surface hit in angle mode),
        /// copied into point 1 or 2 on click.
        /// </summary>
        private RefVertex _pPointTemp;
        /// <summary>
        /// Last world position under the cursor, refreshed only when it moves more than the
        /// tolerance; it is the cursor point that dimension offsets and angle picks are based on.
        /// </summary>
        private Point3D _3DLocation;
        /// <summary>
        /// Last screen position of the mouse, used by DrawAngleSurfaces for hit-testing.
        /// </summary>
        private Point _location;
        /// <summary>
        /// Height used for dimension text and arrowheads, scaled to the scene size in the
        /// constructor.
        /// </summary>
        private double _dimTextHeight;
        /// <summary>
        /// Translucent green (alpha 128) used for highlighted surfaces and the angle sector.
        /// </summary>
        private Color _color;
        /// <summary>
        /// When set, the constructor keeps the viewport's current selection and passes the flag on
        /// to the vertex gathering work.
        /// </summary>
        private bool _bUseEntitySelection;

        private MeasureModeType _eMeasureModeType;
        /// <summary>
        /// Setting the mode also changes what the viewport lets the user pick, so the mode and the
        /// selection filter stay in step.
        /// </summary>
        public MeasureModeType MeasureModeType
        {
            get
            {
                return _eMeasureModeType;
            }
            set
            {
                _eMeasureModeType = value;
                // Angle mode needs faces rather than whole entities: whole surfaces when the model
                // has more than one block, face edges otherwise; any other mode selects whole
                // entities.
                if (this.MeasureModeType == MeasureModeType.Angle)
                {
                    _viewport.SelectionFilterMode = _viewport.Blocks.Count > 1 ? selectionFilterType.Surface : selectionFilterType.FaceEdges;
                }
                else
                {
                    _viewport.SelectionFilterMode = selectionFilterType.WholeEntity;
                }
            }
        }


        /// <summary>
        /// Constructeur
        /// </summary>
        public MeshMeasureMode(Model viewport, bool bKeepMeasuresAfterExit, bool bUseEntitySelection = false)
        {
            // With a null viewport nothing is initialised and the lists stay null.
            if (viewport != null)
            {
                _viewport = viewport;
                _bUseEntitySelection = bUseEntitySelection;

                // The preview layer always starts empty when the tool is created.
                ResetLayer("measure_tools_layer");

                // The committed measure layer survives a restart only when the keep setting for
                // this viewport type is on; otherwise it is emptied too.
                if (KeepMeasuresAfterExit())
                {
                    if (!_viewport.Layers.Contains("meshmeasure_layer"))
                    {
                        _viewport.Layers.Add("meshmeasure_layer");
                    }
                }
                else
                {
                    ResetLayer("meshmeasure_layer");
                }

                _lSceneVertices = new List<RefVertex>();
                _lSceneSurfaces = new List<Surface>();

                _pPoint1 = null;
                _pPoint2 = null;
                _pPointTemp = null;

                // The viewport kind is told apart by its runtime class name, and each kind has its
                // own stored mode; any non-zero value means angle mode, zero means distance.
                int iMeasureMode = _viewport.GetType().Name == "ObjectSelectionViewport" ? SettingsManager.MeshMeasureOSMode : SettingsManager.MeshMeasureDMode;
                // Going through the property also sets the matching selection filter.
                this.MeasureModeType = iMeasureMode != 0 ? MeasureModeType.Angle : MeasureModeType.DistanceProfil;

                // The viewport selection is cleared unless the caller asked to work from the
                // selected entities.
                if (!_bUseEntitySelection)
                {
                    _viewport.Entities.ClearSelection();
                }

                GetSceneVertices getSceneVertices = new GetSceneVertices(_viewport, null, bUseEntitySelection);

                // Starts the vertex gathering work on the viewport with the same entity-selection
                // flag.
                ViewportManager.StartWork(_viewport, getSceneVertices);

                _userStep = UserStep.VertexSelection;

                _location = new Point();

                _color = System.Drawing.Color.FromArgb(128, 0, 255, 0);

                _location.X = 0;
                _location.Y = 0;

                // Text height scales with the model: for example a ratio of 1 and a bounding box
                // diagonal of 1700 give 1 × 1700 / 850 = 2; without a bounding box it falls back
                // to 2.5.
                if (_viewport.Entities.BoxSize != null)
                {
                    // Size of the text of the Mesh
                    _dimTextHeight = UnfoldSettings.SettingsManager.RatioSizeFont * viewport.Entities.BoxSize.Diagonal / 850;
                }
                else
                {
                    _dimTextHeight = 2.5;
                }
            }
        }


        /// <summary>
        /// Reads the view from the two known viewport classes, matched by class name; any other
        /// viewport reports Trimetric, which makes the nearest-vertex search and the measurement
        /// plane work in full 3D.
        /// </summary>
        public viewType CurrentView
        {
            get {
                if (_viewport.GetType().Name == "ObjectSelectionViewport")
                {
                    ObjectSelectionViewport vp = _viewport as ObjectSelectionViewport;
                    return vp.CurrentView;
                }
                else if (_viewport.GetType().Name == "DesignViewport")
                {
                    DesignViewport vp = _viewport as DesignViewport;
                    return vp.CurrentView;
                }
                else return viewType.Trimetric;
            }
        }

        /// <summary>
        /// Drops the preview and both picked points but leaves the step and the committed measures
        /// unchanged; always returns 0.
        /// </summary>
        public int ResetCurrentCotation()
        {
            ResetLayer("measure_tools_layer");

            _pPoint1 = null;
            _pPoint2 = null;

            return 0;
        }

        /// <summary>
        /// Removes the named layer if present and adds it again under the same name, returning the
        /// index given by Add; callers invoke it before redrawing a layer so that it starts over.
        /// </summary>
        private int ResetLayer(string sLayerName)
        {
            if (_viewport.Layers.Contains(sLayerName))
            {
                _viewport.Layers.Remove(sLayerName);
            }

            return _viewport.Layers.Add(sLayerName);
        }

        /// <summary>
        /// Mode initial (premier pointage)
        /// </summary>
        public void ForceReset()
        {
            // Unlike Reset, it empties the committed measure layer whatever the keep setting says.
            ResetLayer("measure_tools_layer");
            ResetLayer("meshmeasure_layer");

            _pPoint1 = null;
            _pPoint2 = null;
            _lSceneVertices.Clear();
            _lSceneSurfaces.Clear();

            _userStep = UserStep.VertexSelection;
            // The property setter first picks WholeEntity for distance mode; the next line must
            // come after it to end up with FaceEdges.
            this.MeasureModeType = MeasureModeType.DistanceProfil;
            _viewport.SelectionFilterMode = selectionFilterType.FaceEdges;

            _viewport.Invalidate();
        }

        /// <summary>
        /// Mode initial (premier pointage)
        /// </summary>
        public void Reset()
        {
            // Returns to the first picking step; committed measures are kept when the keep setting
            // for this viewport type is on.
            ResetLayer("measure_tools_layer");

            if (!KeepMeasuresAfterExit())
            {
                ResetLayer("meshmeasure_layer");
            }

            _pPoint1 = null;
            _pPoint2 = null;
            _lSceneVertices.Clear();
            _lSceneSurfaces.Clear();

            _userStep = UserStep.VertexSelection;
            // Same order as in ForceReset: the explicit filter below overrides the one the setter
            // chose.
            this.MeasureModeType = MeasureModeType.DistanceProfil;
            _viewport.SelectionFilterMode = selectionFilterType.FaceEdges;

            _viewport.Invalidate();
        }

        public void ResetMeasures()
        {
            // Clears both drawing layers but keeps the picked points, the step and the mode.
            ResetLayer("measure_tools_layer");
            ResetLayer("meshmeasure_layer");

            _viewport.Invalidate();
        }

        /// <summary>
        /// Fonction kepp measure after exit
        /// </summary>
        private bool KeepMeasuresAfterExit()
        {
            // Picks the keep setting by viewport class name, the same way the constructor picks
            // the mode setting.
            if (_viewport.GetType().Name == "ObjectSelectionViewport")
            {
                return SettingsManager.MeshMeasureOSKeep;
            }
            else
            {
                return SettingsManager.MeshMeasureDKeep;
            }
        }

        /// <summary>
        /// Fonction appelée par le gestionnaire d'évènements du viewport
        /// </summary>
        public string MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            // Returns a resource key for the status message, or an empty string when the click
            // changes nothing worth reporting, such as a non-left button.
            string sMessageUserInfo = "";

            if (e.Button == MouseButtons.Left)
            {
                if (_userStep == UserStep.VertexSelection)
                {
                    if (this.MeasureModeType != MeasureModeType.Angle)
                    {
                        // If no vertex has been hovered yet, _pPointTemp is null, so point 1 stays
                        // null and the next click again fills point 1.
                        if (_pPoint1 == null)
                        {
                            _pPoint1 = _pPointTemp;
                            sMessageUserInfo = "UserInfoObjectSelectionMeasure1";
                        }
                        else
                        {
                            // Second click: the preview is cleared, the points are moved onto a
                            // shared surface when possible, and the dimension is drawn as a
                            // preview that MouseMove keeps redrawing.
                            ResetLayer("measure_tools_layer");
                            _pPoint2 = _pPointTemp;
                            CheckCommonSurface();
                            DrawMeasure("measure_tools_layer");
                            _userStep = UserStep.MeasureTypeSelection;
                            sMessageUserInfo = "UserInfoObjectSelectionMeasure2";
                        }
                    }
                    else
                    {
                        // Angle picks through clicks happen only in the design viewport; other
                        // viewport types get nothing from the click here.
                        if (_viewport.GetType().Name == "DesignViewport")
                        {
                            sMessageUserInfo = DrawAngleSurfaces(null);
                        }
                    }
                }
                else if (_userStep == UserStep.MeasureTypeSelection)
                {
                    // Third click commits the dimension to the persistent layer at the current
                    // cursor position and starts a new pair.
                    ResetLayer("measure_tools_layer");
                    DrawMeasure("meshmeasure_layer");
                    _userStep = UserStep.VertexSelection;
                    _pPoint1 = null;
                    _pPoint2 = null;
                    sMessageUserInfo = "UserInfoObjectSelectionMeasure1";
                }
            }

            return sMessageUserInfo;
        }

        public string ChangeMeasureMode(int iMode)
        {
            // Mode 0 selects distance and any other value selects angle; both picked points are
            // dropped so a pair never mixes modes.
            string sMessageUserInfo = "";

            ResetLayer("measure_tools_layer");
            _pPoint1 = null;
            _pPoint2 = null;
            if (iMode == 0)
            {
                this.MeasureModeType = MeasureModeType.DistanceProfil;
                sMessageUserInfo = "UserInfoObjectSelectionMeasure1";
            }
            else
            {
                this.MeasureModeType = MeasureModeType.Angle;
                sMessageUserInfo = "UserInfoObjectSelectionMeasureAngle1";
            }
            return sMessageUserInfo;
        }

        /// <summary>
        /// Distance points snap to mesh vertices, and a vertex shared by two faces can appear once
        /// per face; when the two picks come from different surfaces, coincident copies are looked
        /// for so the dimension can use one common surface. For example, point 1 on face A and
        /// point 2 on face B, where point 2 also exists on A, end up both on A. Returns 1 when both
        /// points were replaced, 0 otherwise.
        /// </summary>
        private int CheckCommonSurface()
        {
            // Si les vertices proviennent de deux sufaces différentes
            if (_pPoint1 != null && _pPoint2 != null && !_pPoint1.Surf.Equals(_pPoint2.Surf))
            {
                double dTol = UserMode._dTolerance;
                // On cherche les vertices qui sont proches des vertices pointés et traitées comme des duplicatas
                List<RefVertex> lVertex1 = new List<RefVertex>();
                List<RefVertex> lVertex2 = new List<RefVertex>();

                // Distances must be strictly below the tolerance; the picked entries themselves
                // are in the list, so each list normally contains at least its own point.
                foreach (RefVertex vertex in _lSceneVertices)
                {
                    if (vertex.Vertex.DistanceTo(_pPoint1.Vertex) < dTol)
                    {
                        lVertex1.Add(vertex);
                    }

                    if (vertex.Vertex.DistanceTo(_pPoint2.Vertex) < dTol)
                    {
                        lVertex2.Add(vertex);
                    }
                }

                // Si un des vertices des duplicatas appartient à une surface des vertices pointés, on le prend en compte
                foreach (RefVertex vertex1 in lVertex1)
                {
                    // The first pair sharing a surface, in list order, wins; with no common
                    // surface both points stay as picked.
                    foreach (RefVertex vertex2 in lVertex2)
                    {
                        if (vertex1.Surf.Equals(vertex2.Surf))
                        {
                            _pPoint1 = vertex1;
                            _pPoint2 = vertex2;
                            return 1;
                        }
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Dans le mode mesurage (première étape - dessin approximatif)
        /// </summary>
        public int MouseMove(MouseEventArgs e)
        {
            // Always returns 0; the work is the redraw done on the side.
            int iRetCode = 0;

            if (e == null)
            {
                return iRetCode;
            }

            // The same tolerance serves as a world distance for the move threshold below.
            double dPrecision = UserMode._dTolerance;

            _location = e.Location;

            devDept.Geometry.Point3D worldPoint;
            // Pick box in pixels used by the next world hit-test.
            _viewport.PickBoxSize = 10;
            worldPoint = _viewport.ScreenToWorld(_location);

            // Si on pointe un autre type d'entités (par exemple des courbes)
            if (worldPoint == null)
            {
                // When nothing under the cursor is hit, the cursor is projected onto the camera
                // near plane so a world point still exists.
                _viewport.ScreenToPlane(e.Location, _viewport.ActiveViewport.Camera.NearPlane, out worldPoint);
            }

            if (worldPoint != null)
            {
                // Redraws only when the cursor has moved more than the tolerance in world space,
                // so tiny moves do not rebuild the preview.
                if (_3DLocation == null ||
                    _3DLocation.DistanceTo(worldPoint) > dPrecision)
                {
                    _3DLocation = worldPoint.Clone() as Point3D;

                    // _3DLocation has already been updated when this early return is taken, so the
                    // next move is compared against the new position.
                    int iLabelUnderMouse = _viewport.GetLabelUnderMouseCursor(e.Location, true);

                    // Pas de mise à jour si info-bulle sous la souris
                    if (iLabelUnderMouse > -1)
                    {
                        return iRetCode;
                    }

                    // Première étape : On trace un repère autour de la surface courante
                    if (_userStep == UserStep.VertexSelection)
                    {
                        // Only distance mode shows a hover marker; angle mode highlights surfaces
                        // on click.
                        if (this.MeasureModeType != MeasureModeType.Angle)
                        {
                            DrawMeshes();
                        }
                    }
                    // Deuxième étape : On trace la mesure
                    else if (_userStep == UserStep.MeasureTypeSelection)
                    {
                        // Second step: the dimension is rebuilt so its offset follows the cursor.
                        ResetLayer("measure_tools_layer");
                        DrawMeasure("measure_tools_layer");
                    }
                }
            }

            return iRetCode;
        }

        /// <summary>
        /// Mesure en conservant la direction du plan
        /// </summary>
        private void DrawMeshes()
        {
            // Shows a marker on the vertex nearest the cursor, plus a yellow one on point 1 once
            // it is set, and stores the nearest vertex as the click candidate.
            ResetLayer("measure_tools_layer");

            int iNearIndex = 0;
            // Vertices 10000 or more away never beat the start value, but the index stays 0, so
            // with a non-empty list the first vertex is still chosen; for example if every vertex
            // is 20000 away, vertex 0 becomes the candidate.
            double dDist = 10000;

            if (this.CurrentView == viewType.Trimetric)
            {
                // Calcul du plus proche sommet par rapport au point pointé
                for (int i = 0; i < _lSceneVertices.Count(); i++)
                {
                    // In the trimetric view plain 3D distance is used, so depth counts as much as
                    // screen offset.
                    double dDistVertex = _3DLocation.DistanceTo(_lSceneVertices[i].Vertex);

                    if (dDistVertex < dDist)
                    {
                        dDist = dDistVertex;
                        iNearIndex = i;
                    }
                }
            }
            else
            {
                // Projection du parallélépipède de sélection dans le Z de la caméra
                _3DLocation = _viewport.ActiveViewport.Camera.NearPlane.PointAt(_viewport.ActiveViewport.Camera.NearPlane.Project(_3DLocation));

                // Calcul du plus proche sommet par rapport au point pointé
                for (int i = 0; i < _lSceneVertices.Count(); i++)
                {
                    // Ramène le vertex dans le plan border
                    Point3D vertexPBorder = _viewport.ActiveViewport.Camera.NearPlane.PointAt(_viewport.ActiveViewport.Camera.NearPlane.Project(_lSceneVertices[i].Vertex));

                    // In the other views both the cursor (overwritten above) and each vertex are
                    // projected onto the camera near plane, so depth is ignored and only the
                    // on-screen offset matters; the projected _3DLocation is also what DrawMeasure
                    // uses later.
                    double dDistVertex = _3DLocation.DistanceTo(vertexPBorder);

                    if (dDistVertex < dDist)
                    {
                        dDist = dDistVertex;
                        iNearIndex = i;
                    }
                }
            }

            // With an empty list nothing is drawn and _pPointTemp keeps its previous value.
            if (_lSceneVertices.Count() > 0)
            {
                _pPointTemp = _lSceneVertices[iNearIndex];


                ZoomInvariantMesh mesh;

                // S'il s'agit du premier point sélectionné on ajoute de suite une sphère au point le plus proche
                Mesh currentVertexMesh = Mesh.CreateSphere(9, 16, 16, Mesh.natureType.RichSmooth);
                // A sphere of radius 9 is built at the origin and moved to the vertex by the
                // vector from the origin.
                currentVertexMesh.Translate(new devDept.Geometry.Vector3D(new devDept.Geometry.Point3D(0, 0, 0), _pPointTemp.Vertex));
                Color xColor = System.Drawing.Color.FromArgb(128, 0, 255, 0);
                // The vertex index is stored on the marker mesh.
                currentVertexMesh.EntityData = iNearIndex;
                mesh = new ZoomInvariantMesh(currentVertexMesh);
                mesh.vp = _viewport;
                // Markers are not selectable so they are not picked in place of model geometry.
                mesh.Selectable = false;
                _viewport.Entities.Add(mesh, "measure_tools_layer", xColor);

                // While the second point is being chosen, point 1 keeps a yellow marker next to
                // the green hover marker.
                if (_pPoint1 != null)
                {
                    currentVertexMesh = Mesh.CreateSphere(9, 16, 16, Mesh.natureType.RichSmooth);
                    currentVertexMesh.Translate(new devDept.Geometry.Vector3D(new devDept.Geometry.Point3D(0, 0, 0), _pPoint1.Vertex));
                    xColor = System.Drawing.Color.Yellow;
                    currentVertexMesh.EntityData = iNearIndex;
                    mesh = new ZoomInvariantMesh(currentVertexMesh);
                    mesh.vp = _viewport;
                    mesh.Selectable = false;
                    _viewport.Entities.Add(mesh, "measure_tools_layer", xColor);
                }
            }

            _viewport.Invalidate();
        }

        /// <summary>
        /// Affichage de mesures d'angles
        /// </summary>
        public string DrawAngleSurfaces(Surface currentSurface)
        {
            // Returns the angle status key when a surface was taken in the picking step, otherwise
            // an empty string.
            string sMessageUserInfo = "";

            // The preview is cleared only at the start of a pair, so the first highlighted surface
            // stays visible while the second is picked.
            if (_pPoint1 == null)
            {
                // Tout effacer dans viewport quand on démarre
                ResetLayer("measure_tools_layer");
            }

            if (currentSurface == null)
            {
                // Without a given surface, only the first item under the last mouse position is
                // considered, and only when it is a PlanarSurface.
                devDept.Eyeshot.Environment.SelectedItem[] rect = _viewport.GetAllItemsUnderMouseCursor(_location, true);

                // Si l'endroit pointé nous retourne une surface plane
                if (rect != null && rect.Count() > 0)
                {
                    if (rect[0].Item.GetType().Name == "PlanarSurface")
                    {
                        currentSurface = rect[0].Item as PlanarSurface;
                    }
                }
            }

            if (currentSurface != null)
            {
                // The candidate pairs the last 3D cursor position with the surface, so the angle
                // drawing has a point on each plane.
                _pPointTemp = new RefVertex(_3DLocation, currentSurface);

                // Planar surfaces are highlighted through a wrapper; other surfaces through a
                // clone, so the model's own entity is not added twice.
                if (currentSurface.GetType().Name == "PlanarSurface")
                {
                    NoZFightPlanarSurface currentSurfaceRect = new NoZFightPlanarSurface(currentSurface as PlanarSurface);
                    currentSurfaceRect.Selectable = true;
                    _viewport.Entities.Add(currentSurfaceRect, "measure_tools_layer", _color);
                }
                else
                {
                    Surface currentSurfaceRect = currentSurface.Clone() as Surface;
                    currentSurfaceRect.Selectable = true;
                    _viewport.Entities.Add(currentSurfaceRect, "measure_tools_layer", _color);
                }

                // Première étape - sélection des deux surfaces
                if (_userStep == UserStep.VertexSelection)
                {
                    if (_pPoint1 == null)
                    {
                        _pPoint1 = _pPointTemp;
                    }
                    else
                    {
                        _pPoint2 = _pPointTemp;
                        DrawMeasure("measure_tools_layer");
                        
                        _pPoint1 = null;
                        _pPoint2 = null;
                    }

                    sMessageUserInfo = "UserInfoObjectSelectionMeasureAngle1";
                }
            }

            // The viewport is redrawn even when no surface was found.
            _viewport.Invalidate();

            return sMessageUserInfo;
        }

        private void TransformPointsToViewMode(ref Point3D currentPoint)
        {
            // Flattens the two points along the view's depth axis by giving both, and
            // currentPoint, the same coordinate, which changes the vertex objects themselves;
            // nothing happens without both points.
            if (_pPoint1 == null || _pPoint2 == null)
            {
                return;
            }

            // Front keeps the smaller X: with X values 3 and 7 both points and currentPoint get X
            // = 3; Back keeps the larger X.
            if (this.CurrentView == viewType.Front)
            {
                if (_pPoint1.Vertex.X < _pPoint2.Vertex.X)
                {
                    _pPoint2.Vertex.X = _pPoint1.Vertex.X;
                    currentPoint.X = _pPoint1.Vertex.X;
                }
                else
                {
                    _pPoint1.Vertex.X = _pPoint2.Vertex.X;
                    currentPoint.X = _pPoint2.Vertex.X;
                }
            }
            else if (this.CurrentView == viewType.Back)
            {
                if (_pPoint1.Vertex.X > _pPoint2.Vertex.X)
                {
                    _pPoint2.Vertex.X = _pPoint1.Vertex.X;
                    currentPoint.X = _pPoint1.Vertex.X;
                }
                else
                {
                    _pPoint1.Vertex.X = _pPoint2.Vertex.X;
                    currentPoint.X = _pPoint2.Vertex.X;
                }
            }
            else if (this.CurrentView == viewType.Left)
            {
                // Left keeps the larger Z and Right the smaller Z.
                if (_pPoint1.Vertex.Z > _pPoint2.Vertex.Z)
                {
                    _pPoint2.Vertex.Z = _pPoint1.Vertex.Z;
                    currentPoint.Z = _pPoint1.Vertex.Z;
                }
                else
                {
                    _pPoint1.Vertex.Z = _pPoint2.Vertex.Z;
                    currentPoint.Z = _pPoint2.Vertex.Z;
                }
            }
            else if (this.CurrentView == viewType.Right)
            {
                if (_pPoint1.Vertex.Z < _pPoint2.Vertex.Z)
                {
                    _pPoint2.Vertex.Z = _pPoint1.Vertex.Z;
                    currentPoint.Z = _pPoint1.Vertex.Z;
                }
                else
                {
                    _pPoint1.Vertex.Z = _pPoint2.Vertex.Z;
                    currentPoint.Z = _pPoint2.Vertex.Z;
                }
            }
            else if (this.CurrentView == viewType.Top)
            {
                // Top keeps the smaller Y and Bottom the larger Y; any other view leaves all
                // coordinates unchanged.
                if (_pPoint1.Vertex.Y < _pPoint2.Vertex.Y)
                {
                    _pPoint2.Vertex.Y = _pPoint1.Vertex.Y;
                    currentPoint.Y = _pPoint1.Vertex.Y;
                }
                else
                {
                    _pPoint1.Vertex.Y = _pPoint2.Vertex.Y;
                    currentPoint.Y = _pPoint2.Vertex.Y;
                }
            }
            else if (this.CurrentView == viewType.Bottom)
            {
                if (_pPoint1.Vertex.Y > _pPoint2.Vertex.Y)
                {
                    _pPoint2.Vertex.Y = _pPoint1.Vertex.Y;
                    currentPoint.Y = _pPoint1.Vertex.Y;
                }
                else
                {
                    _pPoint1.Vertex.Y = _pPoint2.Vertex.Y;
                    currentPoint.Y = _pPoint2.Vertex.Y;
                }

            }
        }


        /// <summary>
        /// Affichage de la mesure projetée dans le plan de référence
        /// </summary>
        public MeasureType DetectMeasureType(Plane planeRef, string sDrawingLayerName)
        {
            // Projects both points and the cursor onto planeRef and draws the dimension; it always
            // returns MeasureTypeUnknown and draws nothing for a null plane. Both picked points
            // must be set.
            MeasureType measureType = MeasureType.MeasureTypeUnknown;

            if (planeRef != null)
            {
                // Projection dans le plan courant et contrainte sur l'abcisse ou l'ordonnée du plan
                Point3D pProjStart = planeRef.PointAt(planeRef.Project(_pPoint1.Vertex));
                Point3D pProjEnd = planeRef.PointAt(planeRef.Project(_pPoint2.Vertex));
                Point3D pProjCurrent = planeRef.PointAt(planeRef.Project(_3DLocation));

                // Anticipation sur le changement de vue : on passe du mode 3D au mode 2D
                // On supprime l'axe dit virtuel
                Point3D pProjStart2D = _viewport.WorldToScreen(pProjStart);
                Point3D pProjEnd2D = _viewport.WorldToScreen(pProjEnd);

                if (pProjStart2D.X > pProjEnd2D.X + UserMode._dTolerance)
                {
                    Point3D swap = pProjStart.Clone() as Point3D;
                    pProjStart = pProjEnd.Clone() as Point3D;
                    pProjEnd = swap;
                }

                DrawMeasure(planeRef, pProjStart, pProjEnd, pProjCurrent, Color.Black, sDrawingLayerName);
            }

            return measureType;
        }



        /// <summary>
        /// Affichage de la mesure complète dans le viewport 3D
        /// </summary>
        private int DrawMeasure(Plane planeRef, Point3D pProjStart, Point3D pProjEnd, Point3D pProjCurrent, Color color, string sDrawingLayerName)
        {
            // Chooses between one aligned dimension and two axis-aligned dimensions by where the
            // cursor sits on screen relative to the two points; always returns 0.
            int ret_code = 0;
            double dPrecision = UserMode._dTolerance;

            // Axe dit virtuel (que l'on superpose aux segments rouges ou verts lorsque l'axe universel du plan est confondu avec celui de la vue)
            Point3D pProjStart2D = _viewport.WorldToScreen(pProjStart);
            Point3D pProjEnd2D = _viewport.WorldToScreen(pProjEnd);
            Point3D pProjCurrent2D = _viewport.WorldToScreen(pProjCurrent);

            // The flags say whether the cursor lies outside the screen rectangle spanned by start
            // and end. For example start (100, 200) and end (300, 100): bConditionY2 is true, so Y
            // outside means below 100 or above 200, and X outside means below 100 or above 300.
            bool bConditionX = pProjCurrent2D.X < pProjStart2D.X;
            bool bConditionX2 = pProjCurrent2D.X > pProjEnd2D.X;

            bool bConditionY2 = pProjStart2D.Y > pProjEnd2D.Y;
            bool bConditionY = bConditionY2 ? pProjCurrent2D.Y < pProjEnd2D.Y : pProjCurrent2D.Y < pProjStart2D.Y;
            bool bConditionY3 = bConditionY2 ? pProjCurrent2D.Y > pProjStart2D.Y : pProjCurrent2D.Y > pProjEnd2D.Y;

            // Outside that rectangle, the horizontal and vertical components are drawn as two
            // separate dimensions; inside it, a single dimension along the segment is drawn.
            if (bConditionY || bConditionY3 || bConditionX2 || bConditionX)
            {
                // The screen direction of the plane's X axis at the cursor decides which plane
                // axis counts as the horizontal one.
                Point3D pZeroRotatedProj2D = _viewport.WorldToScreen(pProjCurrent + planeRef.AxisX);

                Vector3D vCurrentProj2D = new Vector3D(pProjCurrent2D, pZeroRotatedProj2D);
                vCurrentProj2D.Normalize();

                Vector3D xAxeProj;
                Vector3D yAxeProj;

                // When plane X appears horizontal on screen (either way), it is used as the
                // horizontal projection axis; otherwise the two plane axes swap roles.
                if (CustomLib3D.DistanceTo(vCurrentProj2D, Vector3D.AxisX) < dPrecision || CustomLib3D.DistanceTo(vCurrentProj2D, -1 * Vector3D.AxisX) < dPrecision)
                {
                    xAxeProj = planeRef.AxisX;
                    yAxeProj = planeRef.AxisY;
                }
                else
                {
                    xAxeProj = planeRef.AxisY;
                    yAxeProj = planeRef.AxisX;
                }

                // Projéter les points dans l'axe X virtuel (en 3D)
                Segment3D segProjVirtualX = new Segment3D(pProjCurrent, pProjCurrent + xAxeProj);
                // Both points are projected onto a line through the cursor along the horizontal
                // axis, giving the ends of one dimension at the cursor's offset.
                Point3D pStartProjX = pProjStart.ProjectTo(segProjVirtualX);
                Point3D pEndProjX = pProjEnd.ProjectTo(segProjVirtualX);

                // Projéter les points dans l'axe Y virtuel (en 3D)
                Segment3D segProjVirtualY = new Segment3D(pProjCurrent, pProjCurrent + yAxeProj);
                // Same projection onto the line through the cursor along the vertical axis, for
                // the other dimension.
                Point3D pStartProjY = pProjStart.ProjectTo(segProjVirtualY);
                Point3D pEndProjY = pProjEnd.ProjectTo(segProjVirtualY);

                Point3D pMidProjX = new Segment3D(pStartProjX, pEndProjX).MidPoint;
                Point3D pMidProjY = new Segment3D(pStartProjY, pEndProjY).MidPoint;

                // Calcul du plan de la cotation {pStart, pEnd, pCurrent} qui reprend les coordonnées des projetés
                Vector3D vAxeProjX = new Vector3D(pStartProjY, pEndProjY);
                Vector3D vAxeProjY = new Vector3D(pStartProjX, pEndProjX);

                // When the points differ along only one axis a single dimension is enough, so the
                // straight dimension is drawn instead.
                if (vAxeProjX.IsZero || vAxeProjY.IsZero)
                {
                    // When the start lies more than the tolerance below the end in screen Y with
                    // nearly the same screen X, start and end are passed the other way round.
                    if (pProjStart2D.Y > pProjEnd2D.Y + dPrecision && System.Math.Abs(pProjStart2D.X - pProjEnd2D.X) < dPrecision)
                    {
                        MeshMeasureMode.DrawStandardCotation(pProjEnd, pProjStart, pProjCurrent,
                            planeRef, sDrawingLayerName, color, _viewport,
                            _dimTextHeight);
                    }
                    else
                    {
                        MeshMeasureMode.DrawStandardCotation(pProjStart, pProjEnd, pProjCurrent,
                            planeRef, sDrawingLayerName, color, _viewport,
                            _dimTextHeight);
                    }
                }
                else
                {
                    // The dimension plane normal flips with the orientation of the points on
                    // screen, so both dimensions face the same way.
                    Vector3D vNormalXType = bConditionY2 ? -1 * vAxeProjX : vAxeProjX;
                    Vector3D vTextNormalXType = vAxeProjY;

                    Plane cotPlaneZForX = new Plane(pStartProjX, vTextNormalXType, vNormalXType);

                    LinearDim lineardim45CotationX = new LinearDim(cotPlaneZForX, pStartProjX, pEndProjX, pMidProjX, _dimTextHeight);

                    // Ecrasement des composants de la cotation
                    MeshMeasureMode.DrawSubMeasure(lineardim45CotationX, pProjStart, pProjEnd, pStartProjX, pEndProjX, sDrawingLayerName, color, _viewport, _dimTextHeight);

                    Vector3D vTextNormalYType = bConditionY2 ? -1 * vAxeProjX : vAxeProjX;
                    vNormalXType = -1 * vAxeProjY;

                    Plane cotPlaneZForY = new Plane(pStartProjY, vTextNormalYType, vNormalXType);

                    // Each dimension is drawn with extension lines running from the original
                    // points to its own projected ends.
                    LinearDim lineardim45CotationY = new LinearDim(cotPlaneZForY, pStartProjY, pEndProjY, pMidProjY, _dimTextHeight);

                    // Ecrasement des composants de la cotation
                    MeshMeasureMode.DrawSubMeasure(lineardim45CotationY, pProjStart, pProjEnd, pStartProjY, pEndProjY, sDrawingLayerName, color, _viewport, _dimTextHeight);
                }
            }
            else
            {
                // Sinon dessin direct 
                if (pProjStart2D.Y > pProjEnd2D.Y + dPrecision && System.Math.Abs(pProjStart2D.X - pProjEnd2D.X) < dPrecision)
                {
                    MeshMeasureMode.DrawStandardCotation(pProjEnd, pProjStart, pProjCurrent,
                        planeRef, sDrawingLayerName, color, _viewport,
                        _dimTextHeight);
                }
                else
                {
                    MeshMeasureMode.DrawStandardCotation(pProjStart, pProjEnd, pProjCurrent,
                        planeRef, sDrawingLayerName, color, _viewport,
                        _dimTextHeight);
                }
            }


            return ret_code;
        }

        /// <summary>
        /// Affichage d'une mesure standard
        /// </summary>
        static public int DrawStandardCotation(Point3D pStart, Point3D pEnd, Point3D pCurrent,
                                                Plane planeRef, string sDrawingLayerName,
                                                Color color, Model viewport, double dimTextHeight)
        {
            // Builds the dimension plane from the start-to-end direction and its in-plane
            // perpendicular, the cross product of the reference plane normal with that direction.
            // Start and end must differ, or this direction is zero.
            Vector3D vDimNormalZ = new Vector3D(pStart, pEnd);
            Vector3D vDimNormalX = Vector3D.Cross(planeRef.AxisZ, vDimNormalZ);

            // Projecting both ends onto a line through the cursor parallel to the segment sets the
            // dimension line's offset. Example: start (0,0,0), end (10,0,0), cursor (5,3,0) in the
            // XY plane give ends (0,3,0) and (10,3,0), midpoint (5,3,0) and a measured length of
            // 10.
            Segment3D currentSeg3D = new Segment3D(pCurrent, pCurrent + vDimNormalZ);

            Point3D pStartProj = pStart.ProjectTo(currentSeg3D);
            Point3D pEndProj = pEnd.ProjectTo(currentSeg3D);

            Point3D pMidProj = new Segment3D(pStartProj, pEndProj).MidPoint;

            Plane cotPlaneZ = new Plane(pStartProj, vDimNormalZ, vDimNormalX);

            LinearDim lineardim45Cotation = new LinearDim(cotPlaneZ, pStartProj, pEndProj, pMidProj, dimTextHeight);

            // Ecrasement des composants de la cotation
            MeshMeasureMode.DrawSubMeasure(lineardim45Cotation, pStart, pEnd, pStartProj, pEndProj, sDrawingLayerName, color, viewport, dimTextHeight);

            // Always returns 0.
            return 0;
        }

        /// <summary>
        /// Ecrasement des composants de la mesure
        /// </summary>
        static public int DrawSubMeasure(LinearDim measure, Point3D pStart, Point3D pEnd, Point3D pEditStart, Point3D pEditEnd,
                                        string sDrawingLayerName, Color color, Model viewport, double dimTextHeight)
        {
            // On écrase les paramètres d'affichage de la cotation
            measure.ArrowheadSize = dimTextHeight;
            // Arrowheads and text use the same height, lines are 2 thick and values show 2
            // decimals.
            measure.LineWeight = 2;
            measure.LineWeightMethod = colorMethodType.byLayer;
            measure.Precision = 2;
            measure.Height = dimTextHeight;

            // The dimension is added through the MyLinearDimOnTop wrapper, in the given colour.
            MyLinearDimOnTop measureOnTop = new MyLinearDimOnTop(measure);

            viewport.Entities.Add(measureOnTop, sDrawingLayerName, color);

            // Creation lignes
            Line lineStart = new Line(pStart, pEditStart);
            lineStart.LineWeightMethod = colorMethodType.byLayer;
            lineStart.LineWeight = 1;

            lineStart.LineTypeMethod = colorMethodType.byLayer;
            lineStart.LineTypeName = "fPattern";

            MyLineOnTop myLineStart = new MyLineOnTop(lineStart);

            viewport.Entities.Add(myLineStart, sDrawingLayerName, color);

            // Creation lignes
            Line lineEnd = new Line(pEnd, pEditEnd);
            lineEnd.LineWeightMethod = colorMethodType.byLayer;
            lineEnd.LineWeight = 1;

            lineEnd.LineTypeMethod = colorMethodType.byLayer;
            lineEnd.LineTypeName = "fPattern";

            MyLineOnTop myLineEnd = new MyLineOnTop(lineEnd);

            viewport.Entities.Add(myLineEnd, sDrawingLayerName, color);

            return 0;
        }

        /// <summary>
        /// Création de la cotation entre les deux points sélectionnés
        /// </summary>
        public int DrawMeasure(string sDrawingLayerName)
        {
            // Draws nothing but still redraws the viewport unless both points are set and more
            // than the tolerance apart.
            double dTol = UserMode._dTolerance;

            if (_pPoint1 != null && _pPoint2 != null && _pPoint1.Vertex.DistanceTo(_pPoint2.Vertex) > dTol)
            {   
                if (this.MeasureModeType == MeasureModeType.Angle)
                {
                    // An angle is drawn only between two planar surfaces.
                    if (_pPoint1.Surf.GetType().Name == "PlanarSurface" &&
                        _pPoint2.Surf.GetType().Name == "PlanarSurface")
                    {
                        PlanarSurface ps1 = _pPoint1.Surf as PlanarSurface;
                        PlanarSurface ps2 = _pPoint2.Surf as PlanarSurface;

                        // Parallel planes give no intersection or one of zero length, and then
                        // nothing is drawn.
                        Plane.Intersection(ps1.Plane, ps2.Plane, out Segment3D axisIntersect);       

                        if (axisIntersect != null && axisIntersect.Length > 0)
                        {
                            Vector3D xAxis = new Vector3D(axisIntersect.P0, axisIntersect.P1);
                            xAxis.Normalize();

                            // Point 2 stays fixed; its distance to the intersection axis becomes
                            // the radius of the angle drawing.
                            Point3D permanentPoint = _pPoint2.Vertex.Clone() as Point3D;
                            Point3D permanentPointInter = permanentPoint.ProjectTo(axisIntersect);
                            Vector3D permanentVectorToProj = new Vector3D(permanentPointInter, permanentPoint);

                            double dAng1 = permanentVectorToProj.Length;
                            // Point 1's perpendicular offset from the axis is rescaled to the same
                            // radius and moved to point 2's foot on the axis. Example: axis along
                            // Z, point 2 at (4,0,0) gives foot (0,0,0) and radius 4; point 1 at
                            // (0,2,5) gives offset (0,2,0), scaled to (0,4,0), so the second arc
                            // end is (0,4,0).
                            Point3D editablePointProj = _pPoint1.Vertex.ProjectTo(axisIntersect);
                            Vector3D editableVectorToProj = new Vector3D(editablePointProj, _pPoint1.Vertex);
                            editableVectorToProj.Length = dAng1;
                            Point3D editableProj = permanentPointInter + editableVectorToProj;

                            // Surface normals are read at parameters (0, 0) and normalised.
                            Vector3D n1 = _pPoint1.Surf.Normal(0d, 0d);
                            Vector3D n2 = _pPoint2.Surf.Normal(0d, 0d);
                            n1.Normalize();
                            n2.Normalize();

                            // n3 points from the axis toward the middle of the chord between the
                            // two arc ends.
                            Vector3D n3 = new Vector3D(permanentPointInter, new Segment3D(permanentPoint, editableProj).MidPoint);
                            n3.Normalize();

                            // The flag is true when n3 is nearer -(n1 + n2); n3 is then reversed,
                            // so the arc's middle point always lies on the side of the axis nearer
                            // the sum of the two normals, at the same radius.
                            bool n1plusn2Closer = CustomLib3D.DistanceTo(n3, n1 + n2) > CustomLib3D.DistanceTo(n3, -1 * n1 - n2);
                            n3.Length = n1plusn2Closer ? -1 * dAng1 : dAng1;

                            Point3D DebutArcSix = permanentPointInter + n3;

                            // Three-point arc from the fixed end, through that middle point, to
                            // the moved end.
                            Arc sixCote = new Arc(permanentPoint, DebutArcSix, editableProj, false);

                            // Closed outline of the sector: axis foot to point 2, the arc, then
                            // back to the foot.
                            List<ICurve> lineArc = new List<ICurve>(new ICurve[3] {
                                new Line(permanentPointInter, permanentPoint),
                                sixCote,
                                new Line(editableProj, permanentPointInter)
                            });

                            CompositeCurve sixCompositeCote = CustomLib2D.CreateCompositeCurve(lineArc);

                            // Affichage des traits d'attache pour la mesure
                            Plane surfPlane = new Plane(permanentPointInter, xAxis);
                            Surface flatSurface = CustomLib3D.CreatePlanarSurface(sixCompositeCote, surfPlane);

                            // If no planar surface could be built, only the angle text is drawn.
                            if (flatSurface != null)
                            {
                                // Affichage de la surface 6 côté
                                _viewport.Entities.Add(flatSurface, sDrawingLayerName, _color);
                            }

                            // The label anchor points from the foot toward a spot one third along
                            // the chord from one end, chosen and reversed with the same flag as
                            // the arc, then placed at half the radius and nudged 0.1 along the
                            // axis.
                            Vector3D aditionalAnchorVector = new Vector3D(permanentPoint, editableProj);
                            Vector3D aditionalAnchorVectorToProj = new Vector3D(permanentPointInter, n1plusn2Closer ? permanentPoint - 0.33 * aditionalAnchorVector : editableProj - 0.33 * aditionalAnchorVector);
                            aditionalAnchorVectorToProj.Normalize();
                            aditionalAnchorVectorToProj.Length = n1plusn2Closer ? -1 * dAng1 : dAng1;
                            Point3D aditionalAnchorVectorToProjPoint = permanentPointInter + 0.5 * aditionalAnchorVectorToProj + 0.1 * xAxis;

                            // The arc's angle in degrees rounded to 2 decimals; the text height is
                            // a quarter of the radius, so a radius of 4 gives height 1.
                            double degrees = CustomLib2D.AngleInDegrees(sixCote);
                            degrees = System.Math.Round(degrees, 2);

                            Text sixCoteText = new Text(surfPlane, aditionalAnchorVectorToProjPoint, UnfoldSettings.StringProcess.GetString(degrees) + "°", dAng1 / 4);

                            _viewport.Entities.Add(sixCoteText, sDrawingLayerName, Color.Black);
                        }
                    }
                }
                else
                {
                    Plane planeRef = null;

                    // In non-trimetric views the camera near plane is moved to the depth of
                    // whichever point is closer to it, so the dimension is measured in a plane
                    // parallel to the screen.
                    if (CurrentView != viewType.Trimetric)
                    {
                        planeRef = _viewport.ActiveViewport.Camera.NearPlane.Clone() as Plane;
                        Vector3D v1ProjDiff = new Vector3D(planeRef.PointAt(planeRef.Project(_pPoint1.Vertex)), _pPoint1.Vertex);
                        Vector3D v2ProjDiff = new Vector3D(planeRef.PointAt(planeRef.Project(_pPoint2.Vertex)), _pPoint2.Vertex);

                        planeRef.Translate(v1ProjDiff.Length < v2ProjDiff.Length ? v1ProjDiff : v2ProjDiff);
                    }
                    else
                    {
                        // In the trimetric view two points on the same planar surface are measured
                        // in that surface's plane.
                        if (_pPoint1.Surf.Equals(_pPoint2.Surf) && _pPoint1.Surf.GetType().Name == "PlanarSurface")
                        {
                            planeRef = (_pPoint1.Surf as PlanarSurface).Plane;
                        }
                        else
                        {
                            // Otherwise the plane contains the segment and a direction
                            // perpendicular both to it and to the camera axis, so it faces the
                            // camera as much as the segment allows.
                            Vector3D barDir = new Vector3D(_pPoint1.Vertex, _pPoint2.Vertex);

                            if (!barDir.IsZero)
                            {
                                barDir.Normalize();

                                Vector3D barNormal = Vector3D.Cross(barDir, _viewport.ActiveViewport.Camera.NearPlane.AxisZ);

                                planeRef = new Plane(_pPoint1.Vertex + barDir, _pPoint1.Vertex, _pPoint1.Vertex + barNormal);
                            }
                        }
                    }

                    if (planeRef != null)
                    {
                        DetectMeasureType(planeRef, sDrawingLayerName);
                    }
                }
            }

            // Always redraws and returns 0, whether or not anything was drawn.
            _viewport.Invalidate();

            return 0;
        }
    }
}
