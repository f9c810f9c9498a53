/*
 * An Eyeshot model that shows unfolding results: it imports DWG/DXF drawings, exports a 2D DWG
 * projection and can stop its background work. Init registers the tag state and the shared line
 * patterns and sets the shared units. The constructor runs Init once, and Reset runs it again
 * after Clear, so a reset model gets the same line types back. Import reads the file through
 * DoWork before adding its entities to the scene, while the export is handed to
 * ViewportManager.StartWork.
 */
using System;
using System.Linq;
using WinControl = System.Windows.Forms.Control;
using Color = System.Drawing.Color;
using devDept.Eyeshot;
using UnfoldFileFormat;
using UnfoldSettings;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System.Threading;

namespace ZenriVo
{
    public class UnfoldViewport : Model
    {
        /// <summary>
        /// Starts at 0.001; it is only read and written through DTolerance.
        /// </summary>
        double dTolerance;

        public double DTolerance
        {
            get
            {
                return dTolerance;
            }
            set
            {
                dTolerance = value;
            }
        }
        public UnfoldViewport()
        {
            this.dTolerance = 0.001;

            Init();
        }
        ~UnfoldViewport() { }
        /// <summary>
        /// Blocks until the background worker stops. While the worker is busy the loop sleeps one
        /// second, calls CancelWork once on the first pass and then keeps polling every second. It
        /// returns at once, without cancelling, if nothing is running.
        /// </summary>
        public void WaitBckWorkEnd()
        {
            bool _bCancel = false;
            while (backgroundWorker.IsBusy)
            {
                System.Threading.Thread.Sleep(1000);
                if (!_bCancel)
                {
                    CancelWork();
                    _bCancel = true;
                }
            }
        }
        public void RenderView()
        {
            Entities.UpdateBoundingBox();
            Entities.Regen();
            Invalidate();
        }
        private void Init()
        {
            // Tags management
            UnfoldObject.Reset(this);
            // Patterns
            foreach (LinePattern pattern in LineTypesManager._lPatterns)
            {
                // Each pattern from LineTypesManager._lPatterns is registered as a line type under
                // its PatternName.
                this.LineTypes.Add(pattern.PatternName, pattern.Pattern);
            }
            this.CurrentBlock.Units = ViewportManager.Units;
        }
        public void Reset()
        {
            // Clear empties the model; the units and Init's tags and line types are then set up
            // again before repainting.
            this.Clear();
            this.CurrentBlock.Units = ViewportManager.Units;
            Init();
            Invalidate();
        }
        static string _sMainLayerName = "0";
        public void Import(String filename)
        {
            // A missing file returns silently and leaves the scene unchanged.
            if (!FileManagement.FileExists(filename))
            {
                return;
            }
            
            // reads all entities from the file
            ReadAutodesk read = new ReadAutodesk(filename, null, false, true);
            // DoWork runs the reader on this model before its Entities are inspected.
            DoWork(read);

            if (read.Entities != null)
            {
                foreach (Entity ent in read.Entities)
                {
                    if (ent != null)
                    {
                        // Only fully opaque pure white (A, R, G and B all 255) is turned black.
                        // Any other colour, including partly transparent white, is kept.
                        if (ent.Color.A == 255)
                        {
                            if (ent.Color.R == 255)
                            {
                                if (ent.Color.G == 255)
                                {
                                    if (ent.Color.B == 255)
                                    {
                                        ent.Color = System.Drawing.Color.Black;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // will import everything into our scene
            read.AddToScene(this);
        }
        // Export
        public int Export(String filename, int iFileType)
        {
            // Returns 0 after starting a DWG2D export and -1 for any other file type, in which
            // case nothing is done.
            int iErr = -1;
            if (iFileType == (int)FileType.DWG2D)
            {
                // Fits all entities into view before the projection settings are built from this
                // model; the selection is cleared afterwards.
                this.ZoomFit();
                WriteDWG2DProjection(filename);
                this.Entities.ClearSelection();
                Invalidate();
                iErr = 0;
            }
            return iErr;
        }
        private void WriteDWG2DProjection(string fileName)
        {
            // Builds a hidden-line projection written to fileName as a 2010-format DWG and passes
            // it to ViewportManager.StartWork with this model.
            devDept.Eyeshot.HiddenLinesViewOnFileAutodesk hlvw = new devDept.Eyeshot.HiddenLinesViewOnFileAutodesk(new devDept.Eyeshot.HiddenLinesViewSettings(this), fileName, devDept.Eyeshot.Translators.WriteAutodesk.versionType.v2010, true);
            ViewportManager.StartWork(this, hlvw);
        }
    }
}
