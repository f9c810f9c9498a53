/*
 * Holds the state of one drawing view: its bounding box size, its view direction, a list of
 * entities and two dimension lines, one horizontal and one vertical, each given by start, end and
 * reference points. The constructor maps the unfold view type onto the Eyeshot view type and
 * leaves all dimension points null. SetEntities replaces the entities with translated clones and
 * shifts the dimension points by the same vector, so both stay aligned. ValidMeasures rebuilds
 * both dimensions from their end points once both are set.
 */
using Common;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using System.Collections.Generic;
using UnfoldSettings;

namespace ZenriVo
{
    public class ViewProperties
    {
        #region Data Members
        private double _dBoxWidth;
        private double _dBoxHeight;
        private ViewType _viewTypeUnfold;
        private devDept.Eyeshot.viewType _viewTypeLib;
        private List<Entity> _entities;
        private Point3D _MeasureHorStart;
        private Point3D _MeasureHorEnd;
        private Point3D _MeasureHorRef;
        private Point3D _MeasureVerStart;
        private Point3D _MeasureVerEnd;
        private Point3D _MeasureVerRef;
        #endregion

        #region Properties
        public double BoxWidth
        {
            get { return _dBoxWidth; }
            set { _dBoxWidth = value; }
        }
        public double BoxHeight
        {
            get { return _dBoxHeight; }
            set { _dBoxHeight = value; }
        }
        public ViewType ViewTypeUnfold
        {
            get { return _viewTypeUnfold; }
            set { _viewTypeUnfold = value; }
        }
        public devDept.Eyeshot.viewType ViewTypeLib
        {
            get { return _viewTypeLib; }
            set { _viewTypeLib = value; }
        }
        public List<Entity> Entities
        {
            get { return _entities; }
            set { _entities = value; }
        }
        public Point3D MeasureHorStart
        {
            get { return _MeasureHorStart; }
            set { _MeasureHorStart = value; }
        }
        public Point3D MeasureHorEnd
        {
            get { return _MeasureHorEnd; }
            set { _MeasureHorEnd = value; }
        }
        public Point3D MeasureVerStart
        {
            get { return _MeasureVerStart; }
            set { _MeasureVerStart = value; }
        }
        public Point3D MeasureVerEnd
        {
            get { return _MeasureVerEnd; }
            set { _MeasureVerEnd = value; }
        }
        public Point3D MeasureHorRef
        {
            get { return _MeasureHorRef; }
            set { _MeasureHorRef = value; }
        }
        public Point3D MeasureVerRef
        {
            get { return _MeasureVerRef; }
            set { _MeasureVerRef = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Only the view type comes from the caller; the box size starts at zero and the entity
        /// list starts empty but not null.
        /// </summary>
        public ViewProperties(ViewType viewTypeUnfold)
        {
            _viewTypeUnfold = viewTypeUnfold;
            _dBoxWidth = 0;
            _dBoxHeight = 0;
            _entities = new List<Entity>();
            _MeasureHorStart = null;
            _MeasureHorEnd = null;
            _MeasureHorRef = null;
            _MeasureVerStart = null;
            _MeasureVerEnd = null;
            _MeasureVerRef = null;

            // Each unfold view type picks the matching Eyeshot view; Back maps to Rear, and any
            // value not listed falls to Other.
            switch (_viewTypeUnfold)
            {
                case ViewType.Left:
                    _viewTypeLib = devDept.Eyeshot.viewType.Left;
                    break;
                case ViewType.Top:
                    _viewTypeLib = devDept.Eyeshot.viewType.Top;
                    break;
                case ViewType.Front:
                    _viewTypeLib = devDept.Eyeshot.viewType.Front;
                    break;
                case ViewType.Bottom:
                    _viewTypeLib = devDept.Eyeshot.viewType.Bottom;
                    break;
                case ViewType.Right:
                    _viewTypeLib = devDept.Eyeshot.viewType.Right;
                    break;
                case ViewType.Back:
                    _viewTypeLib = devDept.Eyeshot.viewType.Rear;
                    break;
                case ViewType.Isometric:
                    _viewTypeLib = devDept.Eyeshot.viewType.Isometric;
                    break;
                default:
                    _viewTypeLib = devDept.Eyeshot.viewType.Other;
                    break;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Previous entities are dropped first, so a second call keeps only the second set rather
        /// than adding to the first.
        /// </summary>
        public void SetEntities(List<Entity> lEntities, Vector3D vTrans)
        {
            if (_entities == null)
            {
                _entities = new List<Entity>();
            }
            else if (_entities.Count > 0)
            {
                _entities.Clear();
            }

            Entity oEntity;
            foreach (Entity entity in lEntities)
            {
                // Each entity is cloned and the clone is translated, so the entities in lEntities
                // are not the ones moved or stored.
                oEntity = entity.Clone() as Entity;
                oEntity.Translate(vTrans);
                _entities.Add(oEntity);
            }

            // The dimension points move by the same vector as the entities so they keep marking
            // the same geometry.
            TranslateMeasures(vTrans);
        }
        /// <summary>
        /// Shifts each dimension point that is set by vTrans; null points stay null.
        /// </summary>
        public void TranslateMeasures(Vector3D vTrans)
        {
            if (_MeasureHorStart != null)
            {
                _MeasureHorStart += vTrans;
            }
            if (_MeasureHorEnd != null)
            {
                _MeasureHorEnd += vTrans;
            }
            if (_MeasureHorRef != null)
            {
                _MeasureHorRef += vTrans;
            }
            if (_MeasureVerStart != null)
            {
                _MeasureVerStart += vTrans;
            }
            if (_MeasureVerEnd != null)
            {
                _MeasureVerEnd += vTrans;
            }
            if (_MeasureVerRef != null)
            {
                _MeasureVerRef += vTrans;
            }
        }
        /// <summary>
        /// Rebuilds both dimensions as an L with a shared corner, then places each reference point
        /// 1.5 font heights from its line's midpoint.
        /// </summary>
        public void ValidMeasures(double dFontHeight)
        {
            // Nothing changes unless both end points are set; the current start and reference
            // points are not read.
            if (_MeasureHorEnd != null && _MeasureVerEnd != null)
            {
                // The shared corner takes the smaller X and the smaller Y of the two ends, with Z
                // forced to 0; for example HorEnd (10,2) and VerEnd (3,8) give a corner at (3,2).
                Point3D ptMeasureStart = new Point3D(_MeasureHorEnd.X < _MeasureVerEnd.X ? _MeasureHorEnd.X : _MeasureVerEnd.X,
                                                     _MeasureHorEnd.Y < _MeasureVerEnd.Y ? _MeasureHorEnd.Y : _MeasureVerEnd.Y,
                                                     0);
                // The horizontal end takes the larger X at the corner's Y, (10,2) in the example.
                Point3D ptMeasureHorEnd = new Point3D(_MeasureHorEnd.X < _MeasureVerEnd.X ? _MeasureVerEnd.X : _MeasureHorEnd.X,
                                                      ptMeasureStart.Y, 0);
                // The vertical end keeps the corner's X and takes the larger Y, (3,8) in the
                // example.
                Point3D ptMeasureVerEnd = new Point3D(ptMeasureStart.X,
                                                      _MeasureHorEnd.Y < _MeasureVerEnd.Y ? _MeasureVerEnd.Y : _MeasureHorEnd.Y,
                                                      0);

                _MeasureHorStart = ptMeasureStart;
                _MeasureHorEnd = ptMeasureHorEnd;
                _MeasureVerStart = ptMeasureStart;
                _MeasureVerEnd = ptMeasureVerEnd;

                Vector3D vMeasureHorRef = new Vector3D(ptMeasureStart, ptMeasureHorEnd);
                Vector3D vMeasureVerRef = new Vector3D(ptMeasureStart, ptMeasureVerEnd);

                // Both direction vectors are scaled to 1.5 times the font height, so a font height
                // of 2 gives offsets of 3 units.
                vMeasureHorRef.Length = 1.5 * dFontHeight;
                vMeasureVerRef.Length = 1.5 * dFontHeight;

                // The horizontal reference is the horizontal midpoint moved against the vertical
                // direction: (6.5,2) minus (0,3) gives (6.5,-1).
                _MeasureHorRef = new Segment3D(ptMeasureStart, ptMeasureHorEnd).MidPoint - vMeasureVerRef;
                // The vertical reference is the vertical midpoint moved against the horizontal
                // direction: (3,5) minus (3,0) gives (0,5).
                _MeasureVerRef = new Segment3D(ptMeasureStart, ptMeasureVerEnd).MidPoint - vMeasureHorRef;
            }
        }
        #endregion
    }
}
