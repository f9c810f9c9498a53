/*
 * Renders a 3D model to two bitmap icons by copying its blocks and entities into one hidden,
 * shared Eyeshot model that has a fixed camera. InitializeViewPortLayout must run first, because
 * it creates that model. CreateBitmapFiles only adds to whatever the model already holds, and
 * Reset clears it between parts. The two images are written to the unfold destination folder,
 * named after the imported file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using log4net;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    public static class PartIconGenerator
    {
        /// <summary>
        /// Single off-screen model shared by all three methods. It stays null until
        /// InitializeViewPortLayout runs, so calling CreateBitmapFiles before then throws a
        /// NullReferenceException, which its catch block does not handle.
        /// </summary>
        private static devDept.Eyeshot.Model _exportViewport = null;

        private static readonly ILog log = LogManager.GetLogger(typeof(PartIconGenerator));

        public static void InitializeViewPortLayout()
        {
            // The same width and height size both the model and its one viewport, so a render at
            // scale 1.0 yields a 640 by 640 image.
            int VIEWPORT_WIDTH = 640;
            int VIEWPORT_HEIGHT = 640;

            _exportViewport = new devDept.Eyeshot.Model();
            _exportViewport.Size = new System.Drawing.Size(VIEWPORT_WIDTH, VIEWPORT_HEIGHT);
            BackgroundSettings
                bTmp = new BackgroundSettings(backgroundStyleType.BottomHalfGradient, Color.FromArgb(245, 245, 245), Color.White,
                    Color.FromArgb(102, 163, 210), 0.75, null, colorThemeType.Auto, 0.3);

            devDept.Eyeshot.Camera cTmp = new devDept.Eyeshot.Camera(
                new devDept.Geometry.Point3D(-202.69967216157306, 351.0861308613995, -113.75043402991804), 100.0,
                new devDept.Geometry.Quaternion(0.12940952255126034, 0.2241438680420134, 0.4829629131445341,
                    0.8365163037378079), projectionType.Perspective, 50.0, 2.0, false, 0.001);

            Grid gTmp = new devDept.Eyeshot.Grid(new devDept.Geometry.Point2D(-100.0, -100.0),
                new devDept.Geometry.Point2D(100.0, 100.0), 10.0,
                new devDept.Geometry.Plane(new devDept.Geometry.Point3D(0.0, 0.0, 0.0), new devDept.Geometry.Vector3D(0.0, 0.0, 1.0)),
                Color.FromArgb(127, 128, 128, 128), Color.FromArgb(127, 90, 90, 90), Color.FromArgb(127, 90, 90, 90),
                true, true, false, false, 10, 100, 5, Color.FromArgb(127, 90, 90, 90), Color.Transparent, true);

            RotateSettings
                rotTmp = new RotateSettings(new MouseButton(mouseButtonsZPR.Middle, modifierKeys.None), 10.0, true, 1.0,
                    rotationType.Trackball, rotationCenterType.CursorLocation, new Point3D(0.0, 0.0, 0.0), false);

            ZoomSettings
                zoomTmp = new ZoomSettings(new MouseButton(mouseButtonsZPR.Middle, modifierKeys.Shift), 25,
                    true, zoomStyleType.AtCursorLocation, false, 1.0, Color.DeepSkyBlue,
                    devDept.Eyeshot.Camera.perspectiveFitType.Accurate, false, 10, true);

            PanSettings
                panTmp = new PanSettings(new MouseButton(mouseButtonsZPR.Middle, modifierKeys.Ctrl), 25, true);

            devDept.Eyeshot.NavigationSettings navTmp = new devDept.Eyeshot.NavigationSettings(
                    devDept.Eyeshot.Camera.navigationType.Examine, new MouseButton(mouseButtonsZPR.Left, modifierKeys.None),
                    new Point3D(-1000.0, -1000.0, -1000.0), new Point3D(1000.0, 1000.0, 1000.0), 8.0, 50.0,
                    50.0);

            devDept.Eyeshot.Viewport.SavedViewsManager smanTmp = new devDept.Eyeshot.Viewport.SavedViewsManager(8);
           
            // Passes an empty toolbar array and only the grid built above. The grid is hidden
            // again below, so rendered icons show only the part over the gradient background.
            Viewport viewportMain = new Viewport(new Point(0, 0), new Size(VIEWPORT_WIDTH, VIEWPORT_HEIGHT), bTmp, cTmp, new devDept.Eyeshot.ToolBar[] { }, displayType.Rendered, true, false, false, false,
                new devDept.Eyeshot.Grid[] { gTmp }, false, rotTmp, zoomTmp, panTmp, navTmp, smanTmp, viewType.Trimetric);

            // The model is unlocked with the configured license before any viewport or control
            // setup.
            _exportViewport.Unlock(SettingsManager.EyeShotLic);
            _exportViewport.CurrentBlock.Units = ViewportManager.Units;
            _exportViewport.Viewports.Add(viewportMain);
            // Creating the control here gives the model a window handle, so it can render to
            // bitmaps without ever being placed on a visible form.
            _exportViewport.CreateControl();

            _exportViewport.LayoutMode = devDept.Eyeshot.viewportLayoutType.SingleViewport;
            _exportViewport.ActiveViewport.Grid.Visible = false;
            _exportViewport.ActiveViewport.OriginSymbol.Visible = false;

            _exportViewport.ActiveViewport.CoordinateSystemIcon.Visible = false;

            _exportViewport.Layers.Add("main_layer");
            _exportViewport.ActiveViewport.DisplayMode = displayType.Rendered;
            _exportViewport.AntiAliasing = true;
        }

        public static void Reset()
        {
            if (_exportViewport != null)
            {
                // Clear empties the model, and then units and the main layer are set up again in
                // the same way as during initialization. The model is also invalidated so it
                // redraws.
                _exportViewport.Clear();
                _exportViewport.CurrentBlock.Units = ViewportManager.Units;
                _exportViewport.Layers.Add("main_layer");
                // Registers a dashed line type named fPattern from a repeating dash/gap length
                // pattern.
                _exportViewport.LineTypes.Add("fPattern", new float[] { 0.75f, -0.125f, 0.125f, -0.125f });
                _exportViewport.Invalidate();
            }
        }

        public static void CreateBitmapFiles(devDept.Eyeshot.Model orig)
        {
            if (orig == null) return;
            try
            {
                string sShortFileNameWithoutDirExt = ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension();

                LogCustomManager.WriteLog("QuotatioMode.CreateBitmapFiles() - sShortFileNameWithoutDirExt: " + sShortFileNameWithoutDirExt, true);

                // This setting is passed unchanged to both RenderToBitmap calls below.
                bool askForHW = SettingsManager.AskForHardwareAcceleration;

                BlockKeyedCollection blockCollection = new devDept.Eyeshot.BlockKeyedCollection();
                // When both models share a root block name, the existing export block with that
                // name is renamed to "temp" before the source's clone is added. This keeps the
                // keyed block collection from receiving two blocks under one name.
                if (_exportViewport.RootBlock.Name == orig.RootBlock.Name)
                {
                    foreach (Block b in orig.Blocks)
                    {
                        if (b.Name == _exportViewport.RootBlock.Name)
                        {
                            b.Clone();
                            _exportViewport.Blocks[b.Name].Name = "temp";
                            _exportViewport.Blocks.Add(b.Clone() as Block);
                        }
                        else _exportViewport.Blocks.Add(b.Clone() as Block);
                    }
                }
                else
                {
                    foreach (Block b in orig.Blocks)
                    {
                        _exportViewport.Blocks.Add(b.Clone() as Block);
                    }
                }

                // Clones are added, so the source model's entities are never shared with the
                // export model. ToList takes a snapshot before the loop runs.
                foreach (var item in orig.Entities.ToList())
                    _exportViewport.Entities.Add(item.Clone() as Entity);

                // Fits the camera to every entity now in the model. This includes entities left
                // over from an earlier call if Reset was not run.
                _exportViewport.ZoomFit();
                _exportViewport.Invalidate();

                {
                    String fileName = Path.Combine(ApplicationContext.UnfoldDestFolder, sShortFileNameWithoutDirExt + "_640x640.bmp");

                    // The first render at scale 1.0 is saved as the name prefix plus
                    // "_640x640.bmp".
                    Bitmap bitmap = _exportViewport.ActiveViewport.RenderToBitmap(1.0, false, askForHW);
                    bitmap.Save(fileName);

                    fileName = Path.Combine(ApplicationContext.UnfoldDestFolder, sShortFileNameWithoutDirExt + "_64x64.bmp");

                    // Scale 0.1 of the 640-pixel viewport gives 640 × 0.1 = 64 pixels per side,
                    // which matches the "_64x64.bmp" suffix.
                    bitmap = _exportViewport.ActiveViewport.RenderToBitmap(0.1, false, askForHW);
                    bitmap.Save(fileName);
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // Only IndexOutOfRangeException is caught and logged here. Any other exception,
                // such as a failed bitmap save, propagates to the caller.
                LogCustomManager.WriteLog("QuotatioMode.CreateBitmapFiles() error: ", true);
                LogCustomManager.WriteLog(ex.Message, true);
            }
        }
    }
}
