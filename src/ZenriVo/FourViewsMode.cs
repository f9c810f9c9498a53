/*
 * Lays out four views of a part in a 2x2 grid inside the unfold viewport and writes them to an
 * AutoCAD file, with their linear dimensions in a companion .mes text file. ExportViews first
 * stores the current unfold entities as an Unfold view. For every other slot it calls ExportView,
 * which orients the shared 3D layout viewport, runs a hidden-line projection to a temporary file
 * and reads the result back into the unfold viewport. Each view's entities go to SetEntities with
 * the vector from its box centre to the origin, and the grid offsets then work from box sizes
 * alone. The unfold viewport is cleared and refilled several times, so the steps must run in this
 * order.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using RalnefenUnfoldResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using UnfoldSettings;
using System.Drawing;
using UnfoldFileFormat;
using log4net;
using static devDept.Eyeshot.Translators.WriteAutodeskParams;
using ZenriVo;


namespace ZenriVo
{
    public static class FourViewsMode
    {
        #region ATTRIBUTES

        /// <summary>
        /// Logger named after the declaring type; only CreateMesFile writes to it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion ATTRIBUTES

        #region FUNCTIONS

        
        /// <summary>
        /// Create DXf Four Views
        /// </summary>
        /// <param name="unfoldViewport"></param>
        /// <param name="sExportFileName"></param>
        /// <returns></returns>
        public static int ExportViews(UCFUnfold uc, Model unfoldViewport, string sExportFileName, string sExportFourViewsFileName)
        {
            ViewportManager.InitLayers(unfoldViewport);

            // guardar la camara actual para recuperarla posteriormente
            Camera cAux = (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).ActiveViewport.Camera.Clone() as Camera;

            // Font size ratio from settings; it scales the gap between grid cells and is passed to
            // ValidMeasures.
            double ratio = SettingsManager.RatioSizeFont;

            // Slot order fixes grid position: index 0 top-left, 1 top-right, 2 bottom-left, 3
            // bottom-right.
            List<ViewProperties> lProperties = new List<ViewProperties>
            {
                new ViewProperties(ViewType.Front),
                new ViewProperties(SettingsManager.LayoutView2),
                new ViewProperties(SettingsManager.LayoutView3),
                new ViewProperties(ViewType.Perspective)
            };

            // Zoom and bounding box are reset so BoxMin and BoxMax below reflect the unfold
            // entities as they are now.
            unfoldViewport.ActiveViewport.Camera.ZoomFactor = 1.0;
            unfoldViewport.Entities.UpdateBoundingBox();
            ViewProperties finalView = new ViewProperties(ViewType.Unfold);

            // The vector from the box centre to the origin is what SetEntities receives for the
            // unfold view, matching the handling in ExportView.
            Point3D center = new Segment3D(unfoldViewport.Entities.BoxMin, unfoldViewport.Entities.BoxMax).MidPoint;
            Vector3D _Temp = new Vector3D(center, new Point3D());

            finalView.BoxWidth = Math.Abs(unfoldViewport.Entities.BoxMin.X - unfoldViewport.Entities.BoxMax.X);
            finalView.BoxHeight = Math.Abs(unfoldViewport.Entities.BoxMin.Y - unfoldViewport.Entities.BoxMax.Y);

            GetBoundingRectangleMeasures(unfoldViewport, finalView);

            // The unfold entities are handed over before the viewport is cleared, because
            // ExportView reuses the same viewport to read back each projection.
            finalView.SetEntities(unfoldViewport.Entities.ToList(), _Temp);

            unfoldViewport.Entities.Clear();
            unfoldViewport.Blocks.Clear();

            for (int counter = 0; counter < lProperties.Count; counter++)
            {
                // A slot whose ViewTypeUnfold is Unfold takes the captured unfold geometry instead
                // of a hidden-line projection.
                if (lProperties[counter].ViewTypeUnfold == ViewType.Unfold)
                {
                    lProperties[counter] = finalView;
                }
                else
                {
                    // sExportFileName serves as the temporary file for every projection, so each
                    // call overwrites the previous one.
                    ExportView(lProperties[counter], cAux, unfoldViewport, sExportFileName);
                }
            }
            
            unfoldViewport.Entities.Clear();

            // Width of the top row (slots 0 and 1) and of the bottom row (slots 2 and 3); the
            // larger becomes d0.
            double d01 = lProperties[0].BoxWidth + lProperties[1].BoxWidth;
            double d02 = lProperties[2].BoxWidth + lProperties[3].BoxWidth;

            // Height of the left column (slots 0 and 2) and of the right column (slots 1 and 3);
            // the larger becomes d1.
            double d11 = lProperties[0].BoxHeight + lProperties[2].BoxHeight;
            double d12 = lProperties[1].BoxHeight + lProperties[3].BoxHeight;

            double d0 = (d01 > d02) ? d01 : d02;
            double d1 = (d11 > d12) ? d11 : d12;

            // The gap d2 is three times a deviation proportional to the overall diagonal. Example:
            // ratio 1, d0 300, d1 400 gives diagonal 500, deviation about 0.588, gap about 1.76.
            double diagonalTotal = Math.Sqrt(d0 * d0 + d1 * d1);
            double deviation = (ratio * diagonalTotal) / (850);
            double d2 = 3 * deviation;

            #region Translate to viewport;
            Vector3D v;
            Vector3D v2;

            for (int counter = 0; counter < lProperties.Count; counter++)
            {
                // Even slots go left, odd slots right, with the outer edge on ±(d0+d2)/2. Example:
                // d0 100, d2 6, left width 40 puts the centre at -33 (span -53..-13); right width
                // 60 puts it at 23 (span -7..53), leaving a 6-unit gap.
                v = ((counter % 2) == 0) ? new Vector3D((-d0 - d2 + lProperties[counter].BoxWidth) / 2, 0, 0) : new Vector3D((d0 + d2 - lProperties[counter].BoxWidth) / 2, 0, 0);
                // Slots 0 and 1 go to the top row and slots 2 and 3 to the bottom, by the same
                // rule applied to heights and d1.
                v2 = (counter < 2) ? new Vector3D(0, (d1 + d2 - lProperties[counter].BoxHeight) / 2, 0) : new Vector3D(0, (-d1 - d2 + lProperties[counter].BoxHeight) / 2, 0);
                if (lProperties[counter].ViewTypeUnfold == ViewType.Unfold)
                {
                    // Unfold entities are cloned before translation and keep their own layers, so
                    // the list stored in finalView stays untouched.
                    foreach (Entity e in lProperties[counter].Entities)
                    {
                        Entity temp = e.Clone() as Entity;

                        temp.Translate(v + v2);
                        unfoldViewport.Entities.Add(temp, e.LayerName);
                    }
                }
                else
                {
                    string sLayerName = $"View{counter + 1}";

                    if(!unfoldViewport.Layers.Contains(sLayerName))
                        unfoldViewport.Layers.Add(sLayerName);

                    // Projected entities are moved in place, forced to black, and placed on a
                    // per-slot layer such as View2.
                    foreach (Entity e in lProperties[counter].Entities)
                    {
                        e.Color = Color.Black;
                        e.LineTypeMethod = colorMethodType.byLayer;
                        e.LineTypeName = null;


                        e.Translate(v + v2);

                        unfoldViewport.Entities.Add(e, sLayerName, Color.Black);
                    }
                }

                // The dimension points get the same offset as the geometry, then are checked
                // against the deviation.
                lProperties[counter].TranslateMeasures(v + v2);

                lProperties[counter].ValidMeasures(deviation);
            }

            

            // Clone is cast with as, so cAux can be null; the 3D camera is only restored when it
            // was captured.
            if (cAux != null)
            {
                (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).RestoreView(cAux);
                (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).Invalidate();
            }

            #endregion Translate to viewport;

            unfoldViewport.Invalidate();

            List<string> lExportMeasures = new List<string>();
            string sExportMeasure;
            for (int counter = 0; counter < lProperties.Count; counter++)
            {
                // A horizontal dimension is exported only when its start, end and reference points
                // are all set.
                if (lProperties[counter].MeasureHorStart != null && lProperties[counter].MeasureHorEnd != null && lProperties[counter].MeasureHorRef != null)
                {
                    // Each line reads LinearDim,startX,startY,endX,endY,refX,refY,"HORZ", with
                    // coordinates rounded to one decimal.
                    sExportMeasure = "LinearDim," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureHorStart.X, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureHorStart.Y, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureHorEnd.X, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureHorEnd.Y, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureHorRef.X, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureHorRef.Y, 1)) + ",\"HORZ\"";

                    lExportMeasures.Add(sExportMeasure);
                }

                if (lProperties[counter].MeasureVerStart != null && lProperties[counter].MeasureVerEnd != null && lProperties[counter].MeasureVerRef != null)
                {
                    // Same layout as the horizontal line, tagged "VERT".
                    sExportMeasure = "LinearDim," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureVerStart.X, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureVerStart.Y, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureVerEnd.X, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureVerEnd.Y, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureVerRef.X, 1)) + "," +
                    UnfoldSettings.StringProcess.GetString(Math.Round(lProperties[counter].MeasureVerRef.Y, 1)) + ",\"VERT\"";

                    lExportMeasures.Add(sExportMeasure);
                }
            }

            // The .mes file sits beside sExportFileName, with only the extension changed.
            string sMesFileName = UnfoldSettings.StringProcess.ChangeFileNameExtension(sExportFileName, ".mes");

            CreateMesFile(sMesFileName, lExportMeasures);

            // The whole assembled grid goes out as AutoCAD 2018, with curve tessellation tolerance
            // taken from UserMode.
            WriteAutodeskParams parameters = new WriteAutodeskParams(unfoldViewport)
            {
                AttributeReferenceVisibilityMode = attributeReferenceVisibilityType.Separate,
                Version = WriteAutodesk.versionType.AutoCAD2018,
                SelectedOnly = false,
                Deviation = UserMode._dTolerance
            };

            var write = new WriteAutodesk(parameters, sExportFourViewsFileName);

            //// call the write method with the parameters just set
            unfoldViewport.DoWork(write);

            // Returns 0 whatever happens in the steps above.
            return 0;
        }

        /// <summary>
        /// Renders one view from the 3D layout viewport and loads the hidden-line result into
        /// viewport. Returns -1 when viewProperties or its Entities list is null, -2 for
        /// CurrentView with no saved camera, and 0 otherwise.
        /// </summary>
        private static int ExportView(ViewProperties viewProperties, Camera currentCamera, Model viewport, string sTemporaryFileName)
        {
            if (viewProperties == null || viewProperties.Entities == null)
                return -1;

            // CurrentView restores the saved camera; any other type uses the library view mapped
            // by ViewTypeLib.
            if (viewProperties.ViewTypeUnfold == ViewType.CurrentView)
            {
                if (currentCamera == null)
                    return -2;

                (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).RestoreView(currentCamera);
            }
            else
            {
                (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).SetView(viewProperties.ViewTypeLib);
            }

            (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).ActiveViewport.Camera.ZoomFactor = 1.0;

            (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).Invalidate();

            // The target viewport must be empty so its bounding box below covers only this
            // projection.
            viewport.Entities.Clear();

            HiddenLinesViewSettings hiddenLinesViewSettings = new HiddenLinesViewSettings(ProcSurfaceObjectList.SingleViewportLayout)
            {
                KeepEntityColor = false,
                KeepEntityLineWeight = false,
                KeepHiddenSegments = false
            };

            // The hidden-line projection is written to the temporary file as AutoCAD 2010, without
            // hidden segments and without keeping entity colour or line weight.
            HiddenLinesView hiddenLinesView = new HiddenLinesViewOnFileAutodesk(hiddenLinesViewSettings, sTemporaryFileName, WriteAutodesk.versionType.AutoCAD2010, true);
            ProcSurfaceObjectList.SingleViewportLayout.DoWork(hiddenLinesView);

            // The projection is read back from the same file, which is why the file name is shared
            // with the caller.
            ReadAutodesk readAutodesk = new ReadAutodesk(sTemporaryFileName, null, false, true);
            viewport.DoWork(readAutodesk);

            if (readAutodesk.Entities != null)
                foreach (Entity item in readAutodesk.Entities)
                {
                    // Read entities go onto the main layer of the root block; ExportViews later
                    // moves them to their View layer.
                    item.LayerName = ViewportManager._sMainLayerName;
                    viewport.RootBlock.Entities.Add(item);
                }

            viewport.Entities.UpdateBoundingBox();

            // Bounding-box dimension points are only taken for views other than CurrentView and
            // Perspective.
            if (viewProperties.ViewTypeUnfold != ViewType.CurrentView && viewProperties.ViewTypeUnfold != ViewType.Perspective)
                GetBoundingRectangleMeasures(viewport, viewProperties);

            viewProperties.BoxWidth = Math.Abs(viewport.Entities.BoxMin.X - viewport.Entities.BoxMax.X);
            viewProperties.BoxHeight = Math.Abs(viewport.Entities.BoxMin.Y - viewport.Entities.BoxMax.Y);

            Point3D center = new Segment3D(viewport.Entities.BoxMin, viewport.Entities.BoxMax).MidPoint;
            Vector3D _Temp = new Vector3D(center, new Point3D());
            viewProperties.SetEntities(viewport.Entities.ToList(), _Temp);

            return 0;
        }

        /// <summary>
        /// Writes one dimension line per string to filename. The existing file is deleted first, so
        /// an empty or null list leaves no file and returns -1. Null entries are skipped, and a
        /// write error is logged but still returns 0.
        /// </summary>
        private static int CreateMesFile(string filename, List<string> lMeasures)
        {
            log.Debug("CreateMesFile - Open");

            UnfoldSettings.FileManagement.Delete(filename);

            if (lMeasures == null || lMeasures.Count == 0)
            {
                return -1;
            }
           

            try
            {
                using (StreamWriter w = new StreamWriter(filename))
                {
                    foreach (string s in lMeasures)
                    {
                        if (s == null)
                            continue;
                        w.WriteLine(s);
                    }

                    log.Debug("CreateMesFile - Close");

                    w.Close();

                    log.Debug("CreateMesFile - Closed");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error writing mes file", ex);
            }

            return 0;
        }

        /// <summary>
        /// Sets only the two end points, horizontal to BoxMin and vertical to BoxMax. Start and
        /// reference points are left as they were, and a dimension is exported only when all three
        /// are set.
        /// </summary>
        private static void GetBoundingRectangleMeasures(Model viewport, ViewProperties vp)
        {
            if (vp == null )
                return;

            vp.MeasureHorEnd = viewport.Entities.BoxMin;
            vp.MeasureVerEnd = viewport.Entities.BoxMax;
        }

        #endregion FUNCTIONS
    }
}
