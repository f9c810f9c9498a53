/*
 * Builds one composite Eyeshot transformation from live translation, scaling and per-axis rotation
 * values, plus "saved" transformations that earlier values have been folded into. Setting any live
 * value, except Center, calls UpdatePreTransformation, which rebuilds the composite as rotations
 * times translation times scaling, so a point is scaled first, then translated, then rotated about
 * the transformed center. SaveTransformation merges the live values into the saved fields and
 * returns the live values to their neutral defaults, so editing can restart from zero while
 * earlier edits are kept. Reset, called by the constructor, must run before any other member,
 * because the saved fields are null until then.
 */
using System;

using devDept.Eyeshot;
using devDept.Geometry;
using UnfoldFileFormat;


namespace ZenriVo
{
    public class CustomTransformation
    {
        #region fields

        /// <summary>
        /// Accumulated transformations that SaveTransformation has merged into. Reset sets each to
        /// identity, and they are multiplied into every rebuilt PreTransformation.
        /// </summary>
        private Transformation _savedTranslation;
        private Transformation _savedScaling;
        private Transformation _savedRotationX;
        private Transformation _savedRotationY;
        private Transformation _savedRotationZ;
        /// <summary>
        /// The composite result, rebuilt by UpdatePreTransformation whenever a live value changes.
        /// </summary>
        private Transformation _preTransformation;
        private Transformation _postTransformation;

        /// <summary>
        /// Live values applied on top of the saved transformations. Their neutral values (0 for
        /// translation and rotation, 1 for scale) make their factor an identity.
        /// </summary>
        private double _dTranslationX;
        private double _dTranslationY;
        private double _dTranslationZ;

        /// <summary>
        /// Rotation pivot. While it is null, UpdatePreTransformation leaves out every rotation,
        /// including the saved ones.
        /// </summary>
        private Point3D _pCenter;
        /// <summary>
        /// Rotation angles in degrees; they are converted to radians when the Rotation objects are
        /// built.
        /// </summary>
        private double _dRotationX;
        private double _dRotationY;
        private double _dRotationZ;

        private double _dScaleX;
        private double _dScaleY;
        private double _dScaleZ;

        #endregion fields

        #region properties

        public double TranslationX
        {
            get
            {
                return _dTranslationX;
            }
            set
            {
                _dTranslationX = value;
                UpdatePreTransformation();
            }
        }

        public double TranslationY
        {
            get
            {
                return _dTranslationY;
            }
            set
            {
                _dTranslationY = value;
                UpdatePreTransformation();
            }
        }

        public double TranslationZ
        {
            get
            {
                return _dTranslationZ;
            }
            set
            {
                _dTranslationZ = value;
                UpdatePreTransformation();
            }
        }

        public double RotationX
        {
            get
            {
                return _dRotationX;
            }
            set
            {
                _dRotationX = value;
                UpdatePreTransformation();
            }
        }

        public double RotationY
        {
            get
            {
                return _dRotationY;
            }
            set
            {
                _dRotationY = value;
                UpdatePreTransformation();
            }
        }

        public double RotationZ
        {
            get
            {
                return _dRotationZ;
            }
            set
            {
                _dRotationZ = value;
                UpdatePreTransformation();
            }
        }

        /// <summary>
        /// Unlike the other setters, assigning Center does not rebuild PreTransformation. The new
        /// pivot is only used at the next rebuild or save.
        /// </summary>
        public Point3D Center
        {
            get
            {
                return _pCenter;
            }
            set
            {
                _pCenter = value;
            }
        }

        public double ScaleX
        {
            get
            {
                return _dScaleX;
            }
            set
            {
                _dScaleX = value;
                UpdatePreTransformation();
            }
        }

        public double ScaleY
        {
            get
            {
                return _dScaleY;
            }
            set
            {
                _dScaleY = value;
                UpdatePreTransformation();
            }
        }

        public double ScaleZ
        {
            get
            {
                return _dScaleZ;
            }
            set
            {
                _dScaleZ = value;
                UpdatePreTransformation();
            }
        }

        /// <summary>
        /// A value assigned here is replaced the next time any rebuilding setter or Set method
        /// runs.
        /// </summary>
        public Transformation PreTransformation
        {
            get
            {
                return _preTransformation;
            }
            set
            {
                _preTransformation = value;
                UpdateCoefficients();
            }
        }

        /// <summary>
        /// Only stored and returned here; UpdatePreTransformation does not include it.
        /// </summary>
        public Transformation PostTransformation
        {
            get
            {
                return _postTransformation;
            }

            set
            {
                _postTransformation = value;
                UpdateCoefficients();
            }
        }

        #endregion properties

        #region methods

        public void SetTranslation(double dTranslationX, double dTranslationY, double dTranslationZ)
        {
            _dTranslationX = dTranslationX;
            _dTranslationY = dTranslationY;
            _dTranslationZ = dTranslationZ;

            UpdatePreTransformation();
        }

        /// <summary>
        /// Stores the pivot unconditionally, so passing null also stops the rotations from being
        /// used. The angles are stored only when the pivot is non-null.
        /// </summary>
        public bool SetRotation(Point3D pCenter, double dAngleDegX, double dAngleDegY, double dAngleDegZ)
        {
            bool bChanged = false;

            _pCenter = pCenter;

            if (_pCenter != null)
            {
                if (_dRotationX != dAngleDegX)
                {
                    _dRotationX = dAngleDegX;
                }

                if (_dRotationY != dAngleDegY)
                {
                    _dRotationY = dAngleDegY;
                }

                if (_dRotationZ != dAngleDegZ)
                {
                    _dRotationZ = dAngleDegZ;
                }
            }

            UpdatePreTransformation();

            return bChanged;
        }

        public void SetScale(double dScaleX, double dScaleY, double dScaleZ)
        {
            _dScaleX = dScaleX;
            _dScaleY = dScaleY;
            _dScaleZ = dScaleZ;

            UpdatePreTransformation();
        }

        /// <summary>
        /// To be used as pre-processing before applying eval transformations, default factors don't affect the transformation when evaluated
        /// </summary>
        public bool SaveTransformation()
        {
            bool bChanged = false;

            // Each live part is merged only when it is not identity. Merging multiplies it into
            // its saved field and resets the live values to neutral, so the translation and
            // scaling part of the composite keeps its value. For example, saved translation x=5
            // plus live x=3 gives saved x=8 and live x=0.
            Transformation transformationTranslation = new Translation(_dTranslationX, _dTranslationY, _dTranslationZ);

            if(transformationTranslation.IsIdentity() == false)
            {
                _savedTranslation *= transformationTranslation;

                _dTranslationX = 0;
                _dTranslationY = 0;
                _dTranslationZ = 0;

                bChanged = true;
            }

            Transformation transformationScale = new Scaling(_dScaleX, _dScaleY, _dScaleZ);

            if (transformationScale.IsIdentity() == false)
            {
                _savedScaling *= transformationScale;

                _dScaleX = 1;
                _dScaleY = 1;
                _dScaleZ = 1;

                bChanged = true;
            }

            // Rotations are merged only when a pivot exists, which matches
            // UpdatePreTransformation. Angles stay live when the pivot is null.
            if (_pCenter != null)
            {
                Point3D tmpCenter = _pCenter.Clone() as Point3D;
                // The pivot is moved by the already merged translation and scaling, so it is
                // rotated about the same point the rebuild uses.
                tmpCenter.TransformBy(_savedTranslation * _savedScaling);

                if (_dRotationX != 0)
                {
                    // Degrees are converted to radians, for example 90 becomes π/2.
                    Transformation transformationRotationX = new Rotation((_dRotationX * Math.PI / 180), Vector3D.AxisX, tmpCenter);
                    _savedRotationX *= transformationRotationX;

                    _dRotationX = 0;

                    bChanged = true;
                }

                if (_dRotationY != 0)
                {
                    Transformation transformationRotationY = new Rotation((_dRotationY * Math.PI / 180), Vector3D.AxisY, tmpCenter);
                    _savedRotationY *= transformationRotationY;

                    _dRotationY = 0;

                    bChanged = true;
                }

                if (_dRotationZ != 0)
                {
                    Transformation transformationRotationZ = new Rotation((_dRotationZ * Math.PI / 180), Vector3D.AxisZ, tmpCenter);
                    _savedRotationZ *= transformationRotationZ;

                    _dRotationZ = 0;

                    bChanged = true;
                }
            }

            return bChanged;
        }

        /// <summary>
        /// Rebuilds the composite from the saved and live parts. It does not touch
        /// PostTransformation.
        /// </summary>
        private void UpdatePreTransformation()
        {
            Transformation transformationTranslation = new Translation(_dTranslationX, _dTranslationY, _dTranslationZ);
            Transformation transformationScale = new Scaling(_dScaleX, _dScaleY, _dScaleZ);

            // This translation and scaling product is the final result when there is no pivot.
            _preTransformation = _savedTranslation * transformationTranslation * _savedScaling * transformationScale;

            if (_pCenter != null)
            {
                Point3D tmpCenter = _pCenter.Clone() as Point3D;
                // The pivot is taken through the translation and scaling first, so rotations turn
                // about where the center ends up after those steps, not about its original
                // position.
                tmpCenter.TransformBy(_preTransformation);

                Transformation transformationRotationX = new Rotation((_dRotationX * Math.PI / 180), Vector3D.AxisX, tmpCenter);
                Transformation transformationRotationY = new Rotation((_dRotationY * Math.PI / 180), Vector3D.AxisY, tmpCenter);
                Transformation transformationRotationZ = new Rotation((_dRotationZ * Math.PI / 180), Vector3D.AxisZ, tmpCenter);

                // The rightmost factor applies first. The order is scale, translate, then live
                // rotations X, Y, Z, then saved X, Y, Z.
                _preTransformation = _savedRotationZ * _savedRotationY * _savedRotationX * transformationRotationZ * transformationRotationY * transformationRotationX
                    * _savedTranslation * transformationTranslation * _savedScaling * transformationScale;
            }
        }

        #endregion methods

        public CustomTransformation()
        {
            Reset();
        }

        /// <summary>
        /// Restores every saved and live value to neutral and clears the pivot, so
        /// PreTransformation and PostTransformation are identity afterwards.
        /// </summary>
        public void Reset()
        {
            _savedScaling = new Scaling(1, 1, 1);
            _savedTranslation = new Translation(0, 0, 0);
            // Each rotation is built about a zero vector, then forced to identity by the calls
            // below.
            _savedRotationX = new Rotation(0, new Vector3D());
            _savedRotationY = new Rotation(0, new Vector3D());
            _savedRotationZ = new Rotation(0, new Vector3D());
            _savedRotationX.Identity();
            _savedRotationY.Identity();
            _savedRotationZ.Identity();

            _preTransformation = new Transformation();
            _preTransformation.Identity();
            _postTransformation = new Transformation();
            _postTransformation.Identity();

            _dTranslationX = 0;
            _dTranslationY = 0;
            _dTranslationZ = 0;

            _pCenter = null;
            _dRotationX = 0;
            _dRotationY = 0;
            _dRotationZ = 0;

            _dScaleX = 1;
            _dScaleY = 1;
            _dScaleZ = 1;
        }

        private void UpdateCoefficients()
        {
        }
    }
}
