namespace ZenriVo
{
    partial class UCFObjectSelection
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ObjectSelectionViewport vObjectSelectionViewport;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            devDept.Graphics.BackgroundSettings backgroundSettings1 = new devDept.Graphics.BackgroundSettings(devDept.Graphics.backgroundStyleType.LinearGradient, System.Drawing.Color.FromArgb(245, 245, 245), System.Drawing.Color.White, System.Drawing.Color.FromArgb(102, 163, 210), 0.75D, null, devDept.Graphics.colorThemeType.Auto, 0.3D);
            devDept.Eyeshot.Camera camera1 = new devDept.Eyeshot.Camera(new devDept.Geometry.Point3D(-202.69967216157306D, 351.0861308613995D, -113.75043402991804D), 100D, new devDept.Geometry.Quaternion(0.12940952255126034D, 0.2241438680420134D, 0.4829629131445341D, 0.8365163037378079D), devDept.Graphics.projectionType.Perspective, 50D, 2D, false, 0.001D);
            devDept.Eyeshot.ToolBar toolBar1 = InteractionsWithGUI.CreateToolBar(this);
            devDept.Eyeshot.Grid grid1 = new devDept.Eyeshot.Grid(new devDept.Geometry.Point2D(-100D, -100D), new devDept.Geometry.Point2D(100D, 100D), 10D, new devDept.Geometry.Plane(new devDept.Geometry.Point3D(0D, 0D, 0D), new devDept.Geometry.Vector3D(0D, 0D, 1D)), System.Drawing.Color.FromArgb(127, 128, 128, 128), System.Drawing.Color.FromArgb(127, 90, 90, 90), System.Drawing.Color.FromArgb(127, 90, 90, 90), true, true, false, false, 10, 100, 5, System.Drawing.Color.FromArgb(127, 90, 90, 90), System.Drawing.Color.Transparent, true);
            devDept.Eyeshot.RotateSettings rotateSettings1 = new devDept.Eyeshot.RotateSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.None), 10D, true, 1D, devDept.Eyeshot.rotationType.Trackball, devDept.Eyeshot.rotationCenterType.ViewportCenter, new devDept.Geometry.Point3D(0D, 0D, 0D), false);
            devDept.Eyeshot.ZoomSettings zoomSettings1 = new devDept.Eyeshot.ZoomSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.Shift), 25, true, devDept.Eyeshot.zoomStyleType.ViewportCenter, UnfoldSettings.SettingsManager.AskForReverseMouseWheel, 1D, System.Drawing.Color.DeepSkyBlue, devDept.Eyeshot.Camera.perspectiveFitType.Quick, false, 10, true);
            devDept.Eyeshot.PanSettings panSettings1 = new devDept.Eyeshot.PanSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.Ctrl), 25, true);
            devDept.Eyeshot.NavigationSettings navigationSettings1 = new devDept.Eyeshot.NavigationSettings(devDept.Eyeshot.Camera.navigationType.Examine, new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Left, devDept.Eyeshot.modifierKeys.None), new devDept.Geometry.Point3D(-1000D, -1000D, -1000D), new devDept.Geometry.Point3D(1000D, 1000D, 1000D), 8D, 50D, 50D);
            devDept.Eyeshot.Viewport.SavedViewsManager savedViewsManager1 = new devDept.Eyeshot.Viewport.SavedViewsManager(8);
            devDept.Eyeshot.Viewport viewport1 = new devDept.Eyeshot.Viewport(new System.Drawing.Point(0, 0), new System.Drawing.Size(UnfoldSettings.SettingsManager._iViewportWidth, UnfoldSettings.SettingsManager._iViewportHeight), backgroundSettings1, camera1, new devDept.Eyeshot.ToolBar[] { toolBar1 }, devDept.Eyeshot.displayType.Rendered, true, false, false, false, new devDept.Eyeshot.Grid[] { grid1 }, false, rotateSettings1, zoomSettings1, panSettings1, navigationSettings1, savedViewsManager1, devDept.Eyeshot.viewType.Trimetric);
            devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon1 = new devDept.Eyeshot.CoordinateSystemIcon(System.Drawing.Color.Black, System.Drawing.Color.FromArgb(80, 80, 80), System.Drawing.Color.FromArgb(80, 80, 80), System.Drawing.Color.OrangeRed, "Origin", "X", "Y", "Z", true, devDept.Eyeshot.coordinateSystemPositionType.BottomLeft, 37, null);
            devDept.Eyeshot.OriginSymbol originSymbol1 = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, "Origin", "X", "Y", "Z", false);
            devDept.Eyeshot.ViewCubeIcon viewCubeIcon1 = InteractionsWithGUI.CreateViewCube();
            this.vObjectSelectionViewport = new ObjectSelectionViewport();
            ((System.ComponentModel.ISupportInitialize)(this.vObjectSelectionViewport)).BeginInit();
            this.SuspendLayout();
            // 
            // vObjectSelectionViewport
            // 
            this.vObjectSelectionViewport.AllowDrop = true;
            this.vObjectSelectionViewport.AskForAntiAliasing = UnfoldSettings.SettingsManager.AskForAntiAliasing;
            this.vObjectSelectionViewport.AskForDirect3DLevel9_3 = UnfoldSettings.SettingsManager.AskForDirect3DLevel9_3;
            this.vObjectSelectionViewport.AskForHardwareAcceleration = UnfoldSettings.SettingsManager.AskForHardwareAcceleration;
            this.vObjectSelectionViewport.CurrentView = ObjectSelectionDefaultView;
            this.vObjectSelectionViewport.Cursor = System.Windows.Forms.Cursors.Default;
            this.vObjectSelectionViewport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vObjectSelectionViewport.DTolerance = 0.001D;
            this.vObjectSelectionViewport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vObjectSelectionViewport.ForeColor = System.Drawing.SystemColors.ControlText;
            this.vObjectSelectionViewport.Location = new System.Drawing.Point(0, 0);
            this.vObjectSelectionViewport.Margin = new System.Windows.Forms.Padding(4);
            this.vObjectSelectionViewport.Name = "vObjectSelectionViewport";
            this.vObjectSelectionViewport.Size = new System.Drawing.Size(UnfoldSettings.SettingsManager._iViewportWidth, UnfoldSettings.SettingsManager._iViewportHeight);
            this.vObjectSelectionViewport.TabIndex = 0;
            this.vObjectSelectionViewport.Text = "vObjectSelectionViewport";
            this.vObjectSelectionViewport.TextInformation = "";
            this.vObjectSelectionViewport.CurrentBlock.Units = UnfoldFileFormat.ViewportManager.Units;
            coordinateSystemIcon1.LabelFont = new System.Drawing.Font("Tahoma", 8.25F);
            viewport1.CoordinateSystemIcon = coordinateSystemIcon1;
            viewport1.Legends = new devDept.Eyeshot.Legend[0];
            originSymbol1.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            viewport1.OriginSymbols[0] = originSymbol1;
            viewCubeIcon1.Font = null;
            viewCubeIcon1.InitialRotation = new devDept.Geometry.Quaternion(0D, 0D, 0D, 1D);
            viewport1.ViewCubeIcon = viewCubeIcon1;
            this.vObjectSelectionViewport.Viewports.Add(viewport1);
            this.vObjectSelectionViewport.DragDrop += new System.Windows.Forms.DragEventHandler(this.DragDrop);
            this.vObjectSelectionViewport.DragEnter += new System.Windows.Forms.DragEventHandler(this.DragEnter);
            this.vObjectSelectionViewport.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.vObjectSelectionViewport_MouseDoubleClick);
            this.vObjectSelectionViewport.MouseDown += new System.Windows.Forms.MouseEventHandler(this.vObjectSelectionViewport_MouseDown);
            this.vObjectSelectionViewport.MouseMove += new System.Windows.Forms.MouseEventHandler(this.vObjectSelectionViewport_MouseMove);
            this.vObjectSelectionViewport.MouseUp += new System.Windows.Forms.MouseEventHandler(this.vObjectSelectionViewport_MouseUp);
            this.vObjectSelectionViewport.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.vObjectSelectionViewport.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
            // 
            // UCFObjectSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vObjectSelectionViewport);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UCFObjectSelection";
            this.Size = new System.Drawing.Size(UnfoldSettings.SettingsManager._iViewportWidth, UnfoldSettings.SettingsManager._iViewportHeight);
            ((System.ComponentModel.ISupportInitialize)(this.vObjectSelectionViewport)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
