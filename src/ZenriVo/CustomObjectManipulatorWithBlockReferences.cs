/*
 * Lets the user edit a cloned copy of the selected block reference by drawing three zoom-invariant
 * axis arrows on a dedicated "ControlDrawingLayer". UpdateSelection takes the first parent block
 * of the last selection and keeps two clones: one that marks a block as selected and one whose
 * bounding box and transformation are the reference for drawing. SetTranslation, SetRotation and
 * SetScale feed a shared CustomTransformation and then call DrawControl. DrawControl clears the
 * layer, centres the arrows on the original box centre moved by the transformation's
 * PreTransformation, orients them by the block transformation combined with it, and can raise a
 * static event guarded by a static flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Graphics;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;



namespace ZenriVo
{
	// Events
	public class EditEventArgs
	{
		public double edit0 {
			get;
			set;
		}
		public double edit1 {
			get;
			set;
		}
	}
	
	public class MeshEditEventArgs
	{
		// value en éditidion
		public double width  { get; set; }
		public double height { get; set; }
		public double depth  { get; set; }
	}
    public class CustomObjectManipulatorWithBlockReferences
    {
        #region Members

        private bool _bIsEnable;
        private Model _viewport;
        private ObjectManipulatorStep _step;
        private bool _bMagneticMode;
		/// <summary>
		/// Static, so every manipulator instance shares one flag; each constructor call sets it
		/// back to false.
		/// </summary>
		private static bool _bIsUpdatingTextBoxes;

        /// <summary>
        /// Clone kept as the reference for the bounding box and base transformation; null means
        /// DrawControl stops before drawing any arrows.
        /// </summary>
        private BlockReference _OrigBlockReference;
        /// <summary>
        /// Clone of the selected block's parent; while it is null, the Set* methods change nothing
        /// and draw nothing.
        /// </summary>
        private BlockReference _ModifiedBlockReference;

        /// <summary>
        /// Accumulates the translation, rotation and scale entered so far; Reset replaces it with a
        /// fresh instance.
        /// </summary>
        private CustomTransformation _currentTransformation;

        // event
		public static event ObjectTransformationCoeffEventHandler ObjectTransformationCoeffEH;
      
        /// <summary>
        /// Passed as the size of all three arrows; CreateArrow scales every arrow dimension from
        /// it.
        /// </summary>
        private int _iArrowSize = 72;
        
        #endregion 

        #region Properties

        public bool IsEnable
        {
            get
            {
                return _bIsEnable;
            }
            set
            {
                _bIsEnable = value;
                // Every assignment, even of the same value, calls Reset, which drops the original
                // block reference, the transformation and the drawn arrows.
                Reset();
             }
        }
        public bool MagneticMode
        {
            get
            {
                return _bMagneticMode;
            }
            set
            {
                _bMagneticMode = value;
            }
        }
        public ObjectManipulatorStep Step
        { 
            get
            {
                return _step;
            }
            set
            {
                _step = value;
            }
        }
		public static bool IsUpdatingTextBoxes
        {
            get
            {
                return _bIsUpdatingTextBoxes;
            }
            set
            {
                _bIsUpdatingTextBoxes = value;
            }
        }
        #endregion

        #region Public Methods

		public void UpdateTextBoxes()
		{
			// The flag blocks re-entry: if a handler updates text boxes and that leads back here,
			// the nested call does not raise the event again.
			if (!_bIsUpdatingTextBoxes)
			{
				if (ObjectTransformationCoeffEH != null)
				{
					// Raised only when someone has subscribed; the flag is set around the call so
					// nested calls see it set.
					_bIsUpdatingTextBoxes = true;
					ObjectTransformationCoeffEH( _currentTransformation );
					_bIsUpdatingTextBoxes = false;
				}
			}
		}
		
		
		#region Constructors

        public CustomObjectManipulatorWithBlockReferences(Model viewport)
        {
            _bIsEnable = false;
            _viewport = viewport;
            _bMagneticMode = false;
            _step = ObjectManipulatorStep.None;
			// Shared static flag, so creating a new manipulator also clears it for any other
			// instance.
			_bIsUpdatingTextBoxes = false;

            Reset();
        }

        #endregion

        #region Properties


        #endregion

        #region Methods
        public void Reset()
        {
            _OrigBlockReference = null;
            _currentTransformation = new CustomTransformation();
            // The layer must exist before DrawControl adds arrows to it, so it is emptied when
            // present and created otherwise.
            if (_viewport.Layers.Contains("ControlDrawingLayer"))
			{
                // Reset leaves _ModifiedBlockReference as it is, so later Set* calls still reach
                // DrawControl, which then stops at the null centre because the original reference
                // is cleared.
                _viewport.Layers.Empty("ControlDrawingLayer");
			}
            else
            {
                _viewport.Layers.Add("ControlDrawingLayer");
            }
        }
        public int MouseDown(object sender, MouseEventArgs e)
        {
            int iRes = 0;

            return iRes;
        }
        public int MouseUp(object sender, MouseEventArgs e)
        {
            int iRes = 0;

            return iRes;
        }
        public int MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int iRes = 0;

            return iRes;
        }
        public int MouseMove(object sender, MouseEventArgs e)
        {
            int iRes = 0;

            return iRes;
        }
        public void NextControlPoint()
        {
        }
        public void PrevControlPoint()
        {
        }
        public void SaveTransformation()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dTranslationX"></param>
        /// <param name="dTranslationY"></param>
        /// <param name="dTranslationZ"></param>
        public void SetTranslation(double dTranslationX, double dTranslationY, double dTranslationZ)
        {
            // Nothing happens until UpdateSelection has stored a block; false as the last argument
            // means the text boxes are not refreshed.
            if (_ModifiedBlockReference != null)
            {
                _currentTransformation.SetTranslation( dTranslationX, dTranslationY, dTranslationZ );

                DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, false);
            }
        }
        public void SetRotation(double dDegAngleX, double dDegAngleY, double dDegAngleZ)
        {
            if (_ModifiedBlockReference != null)
            {
                // The centre comes from the PreTransformation in place before this rotation is
                // applied.
                Point3D pCenter = ComputeBlockCenter();
                bool bRes = _currentTransformation.SetRotation(pCenter, dDegAngleX, dDegAngleY, dDegAngleZ);

                // Only rotation can raise the text-box event; the flag comes from
                // CustomTransformation.SetRotation, while translation and scale always pass false.
                DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, bRes);
            }
        }
		public void SetScale(double dScaleX, double dScaleY, double dScaleZ)
        {
			if (_ModifiedBlockReference != null)
            {
                // Like translation, scaling redraws the arrows without raising the text-box event.
                _currentTransformation.SetScale(dScaleX, dScaleY, dScaleZ);

                DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, false);
            }
        }
        /// <summary>
        /// !!!! WARNING !!!!
        /// This method can have theoritically more that one parent, but here we only take the first one.
        /// Caution !!! Only works with a single parent (block)
        /// </summary>
        public void UpdateSelection()
        {
            List<devDept.Eyeshot.Environment.SelectedItem> oSelectedItems = UnfoldFileFormat.ObjectSelection.GetLastSelectedItems();
            if ((oSelectedItems != null) && (oSelectedItems.Count > 0))
            {
				// Only the first selected item and the first of its parents are used; the modified
				// block is a clone of that parent and the original is a clone of that clone.
				if ( oSelectedItems[0].Parents != null )
				{
					// modified block reference
					_ModifiedBlockReference = oSelectedItems[0].Parents.First().Clone() as BlockReference;

					// original block reference
					_OrigBlockReference = _ModifiedBlockReference.Clone() as BlockReference;

					DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, false);
				}
            }
        }
        #endregion

        #region Private Methods

        private Transformation GetCurrentBlockTransformation()
        {
            // Callers need _OrigBlockReference to be non-null; DrawControl ensures this because it
            // returns earlier when the centre is null.
            return _OrigBlockReference.Transformation * _currentTransformation.PreTransformation;
        }
        private Point3D ComputeBlockCenter()
        {
            Point3D pCenter = null;
            if (_OrigBlockReference != null)
            {
                // A missing BoxMin means the bounding box has not been computed yet, so the block
                // is regenerated with the user tolerance first.
                if (_OrigBlockReference.BoxMin == null)
                {
                    _OrigBlockReference.Regen(new RegenParams(UnfoldSettings.UserMode._dTolerance, _viewport));
                }

                // Midpoint of the box diagonal, for example BoxMin (0,0,0) and BoxMax (10,20,4)
                // give (5,10,2).
                Point3D pBoxCenter = new Segment3D(_OrigBlockReference.BoxMin, _OrigBlockReference.BoxMax).MidPoint;

                // The centre is cloned so the transform below leaves the block's box corners
                // untouched.
                pCenter = pBoxCenter.Clone() as Point3D;

                pCenter.TransformBy(_currentTransformation.PreTransformation);
            }

            return pCenter;
        }
        private ZoomInvariantMesh CreateArrow(Point3D pCenter, Vector3D vDirection, int iSize)
        {
            // With size 72: shaft thickness 2.88, shaft height 36, head thickness 5.76, head
            // height 17.28, drawn with 16 slices.
            Mesh mArrow = Mesh.CreateArrow(pCenter, vDirection,
                0.04 * iSize,                       // iThickness,
                0.5 * iSize,                        // iHeight,
                0.08 * iSize,                      // iPyramidThickess,
                0.24 * iSize,                       // iPyramidHeight,
                16,         // iSlices,
                Mesh.natureType.Smooth, // enumNature,
                Mesh.edgeStyleType.FacetCurves);

            // add a custom class cz ZoomInvariantMesh, wich is Mesh child class:
            // constant perspective when zoom.
            ZoomInvariantMesh mi = new ZoomInvariantMesh(mArrow);
            mi.vp = _viewport;
            // The mesh is anchored at the arrow base so it keeps its on-screen size around that
            // point while zooming.
            mi.SetObjectReference(pCenter);
            
            return mi;
        }
        private void DrawControl( int iArrowSizeX, int iArrowSizeY, int iArrowSizeZ, bool bUpdateTextBoxes )
        {
            if (_viewport.Layers.Contains("ControlDrawingLayer"))
			{
                // The previous arrows are removed first, so each call leaves at most one set of
                // three arrows.
                _viewport.Layers.Empty("ControlDrawingLayer"); 
			}

            if (_ModifiedBlockReference == null)
            {
                return;
            }

            // Looks up the live block reference in the viewport by block name; the identity
            // transform leaves its geometry unchanged, and the block is made visible again.
            BlockReference BlockRef = UnfoldFileFormat.MathUtils.GetBlockReference(_ModifiedBlockReference.BlockName, _viewport.Entities.ToArray(), _viewport.Blocks );
            if (BlockRef != null)
            {
                Transformation transf = new Transformation();
                transf.Identity();
                BlockRef.TransformBy(transf);
                BlockRef.Visible = true;
            }
            Point3D pCenter = ComputeBlockCenter();
            // A null centre means no original block is stored, so no arrows are drawn and the
            // viewport is not refreshed.
            if (pCenter == null)
            {
                return;
            }

            Transformation localTransformation = GetCurrentBlockTransformation();

            Vector3D vX = Vector3D.AxisX;
            Vector3D vY = Vector3D.AxisY;
            Vector3D vZ = Vector3D.AxisZ;

            // The unit axes are carried by the block's transformation, so the arrows follow its
            // rotation and any scaling.
            vX.TransformBy( localTransformation );
            vY.TransformBy( localTransformation );
            vZ.TransformBy( localTransformation );

            ZoomInvariantMesh arrowMeshX = CreateArrow( pCenter, vX, iArrowSizeX );
            ZoomInvariantMesh arrowMeshY = CreateArrow( pCenter, vY, iArrowSizeY );
            ZoomInvariantMesh arrowMeshZ = CreateArrow( pCenter, vZ, iArrowSizeZ );

			// The tags tell the three arrows apart when one of them is picked.
			arrowMeshX.EntityData = "ArrowX";
			arrowMeshY.EntityData = "ArrowY";
			arrowMeshZ.EntityData = "ArrowZ";
			
			arrowMeshX.Selectable = true;
			arrowMeshY.Selectable = true;
			arrowMeshZ.Selectable = true;

            // X is blue, Y green and Z red; all go on the control layer so the next redraw or
            // Reset can clear them together.
            _viewport.Entities.Add( arrowMeshX, "ControlDrawingLayer", Color.Blue);
            _viewport.Entities.Add( arrowMeshY, "ControlDrawingLayer", Color.Green);
            _viewport.Entities.Add( arrowMeshZ, "ControlDrawingLayer", Color.Red);

			if (bUpdateTextBoxes)
			{
				// Mise à jour des TexboBoxes
				UpdateTextBoxes();
			}
			
            // Update is called before Invalidate, so the new arrows are drawn on the next repaint.
            _viewport.Update();
            _viewport.Invalidate();
        }
        #endregion
        #endregion
    }
}
