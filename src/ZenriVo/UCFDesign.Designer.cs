namespace ZenriVo
{
    partial class UCFDesign
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            devDept.Graphics.BackgroundSettings backgroundSettings1 = new devDept.Graphics.BackgroundSettings(devDept.Graphics.backgroundStyleType.LinearGradient, System.Drawing.Color.FromArgb(245, 245, 245), System.Drawing.Color.White, System.Drawing.Color.FromArgb(102, 163, 210), 0.75D, null, devDept.Graphics.colorThemeType.Auto, 0.3D);
            devDept.Eyeshot.Camera camera1 = new devDept.Eyeshot.Camera(new devDept.Geometry.Point3D(0D, 0D, 0D), 500D, new devDept.Geometry.Quaternion(0.12940952255126034D, 0.2241438680420134D, 0.4829629131445341D, 0.8365163037378079D), devDept.Graphics.projectionType.Perspective, 50D, 1D, false, 0.001D);
            devDept.Eyeshot.ToolBar toolBar1 = InteractionsWithGUI.CreateToolBar(this);
            devDept.Eyeshot.Grid grid1 = new devDept.Eyeshot.Grid(new devDept.Geometry.Point2D(-100D, -100D), new devDept.Geometry.Point2D(100D, 100D), 10D, new devDept.Geometry.Plane(new devDept.Geometry.Point3D(0D, 0D, 0D), new devDept.Geometry.Vector3D(0D, 0D, 1D)), System.Drawing.Color.FromArgb(127, 128, 128, 128), System.Drawing.Color.FromArgb(127, 90, 90, 90), System.Drawing.Color.FromArgb(127, 90, 90, 90), true, true, false, false, 10, 100, 5, System.Drawing.Color.FromArgb(127, 90, 90, 90), System.Drawing.Color.Transparent, true);
            devDept.Eyeshot.RotateSettings rotateSettings1 = new devDept.Eyeshot.RotateSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.None), 10D, true, 1D, devDept.Eyeshot.rotationType.Trackball, devDept.Eyeshot.rotationCenterType.ViewportCenter, new devDept.Geometry.Point3D(0D, 0D, 0D), false);
            devDept.Eyeshot.ZoomSettings zoomSettings1 = new devDept.Eyeshot.ZoomSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.Shift), 25, true, devDept.Eyeshot.zoomStyleType.ViewportCenter, UnfoldSettings.SettingsManager.AskForReverseMouseWheel, 1D, System.Drawing.Color.DeepSkyBlue, devDept.Eyeshot.Camera.perspectiveFitType.Quick, false, 10, true);
            devDept.Eyeshot.PanSettings panSettings1 = new devDept.Eyeshot.PanSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.Ctrl), 25, true);
            devDept.Eyeshot.NavigationSettings navigationSettings1 = new devDept.Eyeshot.NavigationSettings(devDept.Eyeshot.Camera.navigationType.Examine, new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Left, devDept.Eyeshot.modifierKeys.None), new devDept.Geometry.Point3D(-1000D, -1000D, -1000D), new devDept.Geometry.Point3D(1000D, 1000D, 1000D), 8D, 50D, 50D);
            devDept.Eyeshot.Viewport.SavedViewsManager savedViewsManager1 = new devDept.Eyeshot.Viewport.SavedViewsManager(8);
            devDept.Eyeshot.Viewport viewport1 = new devDept.Eyeshot.Viewport(new System.Drawing.Point(0, 0), new System.Drawing.Size(UnfoldSettings.SettingsManager._iViewportWidth, UnfoldSettings.SettingsManager._iViewportHeight), backgroundSettings1, camera1, new devDept.Eyeshot.ToolBar[] { toolBar1 }, devDept.Eyeshot.displayType.Shaded, true, false, false, false, new devDept.Eyeshot.Grid[] { grid1 }, false, rotateSettings1, zoomSettings1, panSettings1, navigationSettings1, savedViewsManager1, devDept.Eyeshot.viewType.Trimetric);
            devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon1 = new devDept.Eyeshot.CoordinateSystemIcon(System.Drawing.Color.Black, System.Drawing.Color.FromArgb(80, 80, 80), System.Drawing.Color.FromArgb(80, 80, 80), System.Drawing.Color.OrangeRed, "Origin", "X", "Y", "Z", true, devDept.Eyeshot.coordinateSystemPositionType.BottomLeft, 37, null);
            devDept.Eyeshot.OriginSymbol originSymbol1 = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, "Origin", "X", "Y", "Z", false);
            devDept.Eyeshot.ViewCubeIcon viewCubeIcon1 = InteractionsWithGUI.CreateViewCube();
            this.vDesignViewport = new DesignViewport();
            this.textBoxExtrusionLevel = new System.Windows.Forms.TextBox();
            this.textBoxExtrusionAngle = new System.Windows.Forms.TextBox();
            this.textBoxExtrusionOffset1 = new System.Windows.Forms.TextBox();
            this.textBoxExtrusionOffset2 = new System.Windows.Forms.TextBox();
            this.textBoxCreationWidth = new System.Windows.Forms.TextBox();
            this.textBoxCreationHeight = new System.Windows.Forms.TextBox();
            this.tbBoundMeasure = new System.Windows.Forms.TextBox();
            this.textBoxEdit0 = new System.Windows.Forms.TextBox();
            this.textBoxEdit1 = new System.Windows.Forms.TextBox();
            this.textBoxSmoothCornerRadius = new CustomTextBox(this.vDesignViewport);
            this.textBoxChamfer0 = new CustomTextBox(this.vDesignViewport);
            this.textBoxChamfer1 = new CustomTextBox(this.vDesignViewport);
            this.textBoxGrugeage0 = new CustomTextBox(this.vDesignViewport);
            this.textBoxGrugeage1 = new CustomTextBox(this.vDesignViewport);
            this.textBoxNotch0 = new CustomTextBox(this.vDesignViewport);
            this.textBoxNotch1 = new CustomTextBox(this.vDesignViewport);
            this.textBoxNotch2 = new CustomTextBox(this.vDesignViewport);
            ((System.ComponentModel.ISupportInitialize)(this.vDesignViewport)).BeginInit();
            this.SuspendLayout();
            // 
            // vDesignViewport
            // 
            this.vDesignViewport.AllowDrop = true;
            this.vDesignViewport.AskForAntiAliasing = UnfoldSettings.SettingsManager.AskForAntiAliasing;
            this.vDesignViewport.AskForDirect3DLevel9_3 = UnfoldSettings.SettingsManager.AskForDirect3DLevel9_3;
            this.vDesignViewport.AskForHardwareAcceleration = UnfoldSettings.SettingsManager.AskForHardwareAcceleration;
            this.vDesignViewport.Cursor = System.Windows.Forms.Cursors.Default;
            this.vDesignViewport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vDesignViewport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vDesignViewport.ForeColor = System.Drawing.SystemColors.ControlText;
            this.vDesignViewport.Location = new System.Drawing.Point(0, 0);
            this.vDesignViewport.Margin = new System.Windows.Forms.Padding(4);
            this.vDesignViewport.Name = "vDesignViewport";
            this.vDesignViewport.Size = new System.Drawing.Size(UnfoldSettings.SettingsManager._iViewportWidth, UnfoldSettings.SettingsManager._iViewportHeight);
            this.vDesignViewport.TabIndex = 0;
            this.vDesignViewport.Text = "vDesignViewport";
            coordinateSystemIcon1.LabelFont = new System.Drawing.Font("Tahoma", 8.25F);
            viewport1.CoordinateSystemIcon = coordinateSystemIcon1;
            viewport1.Legends = new devDept.Eyeshot.Legend[0];
            originSymbol1.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            viewport1.OriginSymbols[0] = originSymbol1;
            viewCubeIcon1.Font = null;
            viewCubeIcon1.InitialRotation = new devDept.Geometry.Quaternion(0D, 0D, 0D, 1D);
            viewport1.ViewCubeIcon = viewCubeIcon1;
            this.vDesignViewport.Viewports.Add(viewport1);
            this.vDesignViewport.DragDrop += new System.Windows.Forms.DragEventHandler(this.vDesignViewport_DragDrop);
            this.vDesignViewport.DragEnter += new System.Windows.Forms.DragEventHandler(this.vDesignViewport_DragEnter);
            this.vDesignViewport.DoubleClick += new System.EventHandler(this.DesignViewport_DoubleClick);
            this.vDesignViewport.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.vDesignViewport_DoubleClick);
            this.vDesignViewport.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DesignViewport_MouseDown);
            this.vDesignViewport.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DesignViewport_MouseMove);
            this.vDesignViewport.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DesignViewport_MouseUp);
            this.vDesignViewport.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.vDesignViewport.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
            this.vDesignViewport.SizeChanged += new System.EventHandler(this.vDesignViewport_SizeChanged);
            // 
            // textBoxExtrusionLevel
            // 
            this.InitOverlayTextBox(this.textBoxExtrusionLevel, "textBoxExtrusionLevel", 1);
            this.textBoxExtrusionLevel.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxExtrusionLevel_KeyUp);
            // 
            // textBoxExtrusionAngle
            // 
            this.InitOverlayTextBox(this.textBoxExtrusionAngle, "textBoxExtrusionAngle", 2);
            this.textBoxExtrusionAngle.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxExtrusionAngle_KeyUp);
            // 
            // textBoxExtrusionOffset1
            // 
            this.InitOverlayTextBox(this.textBoxExtrusionOffset1, "textBoxExtrusionOffset1", 3);
            this.textBoxExtrusionOffset1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxExtrusionOffset1_KeyUp);
            // 
            // textBoxExtrusionOffset2
            // 
            this.InitOverlayTextBox(this.textBoxExtrusionOffset2, "textBoxExtrusionOffset2", 4);
            this.textBoxExtrusionOffset2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxExtrusionOffset2_KeyUp);
            // 
            // textBoxCreationWidth
            // 
            this.InitOverlayTextBox(this.textBoxCreationWidth, "textBoxCreationWidth", 5);
            this.textBoxCreationWidth.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxWidth_KeyUp);
            this.textBoxCreationWidth.LostFocus += (s, e) => { if (this.vDesignViewport.CreateMode != null) this.textBoxCreationWidth_LostFocus(s, e); };
            // 
            // textBoxCreationHeight
            // 
            this.InitOverlayTextBox(this.textBoxCreationHeight, "textBoxCreationHeight", 6);
            this.textBoxCreationHeight.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxHeight_KeyUp);
            this.textBoxCreationHeight.LostFocus += (s, e) => { if (this.vDesignViewport.CreateMode != null) this.textBoxCreationHeight_LostFocus(s, e); };
            // 
            // tbBoundMeasure
            // 
            this.InitOverlayTextBox(this.tbBoundMeasure, "tbBoundMeasure", 7);
            // 
            // textBoxEdit0
            // 
            this.InitOverlayTextBox(this.textBoxEdit0, "textBoxEdit0", 8);
            this.InitEditTextBox(this.textBoxEdit0, this.textBoxEdit0_KeyUp);
            // 
            // textBoxEdit1
            // 
            this.InitOverlayTextBox(this.textBoxEdit1, "textBoxEdit1", 9);
            this.InitEditTextBox(this.textBoxEdit1, this.textBoxEdit1_KeyUp);
            // 
            // corner tool boxes (they handle their own keys)
            // 
            this.InitOverlayTextBox(this.textBoxSmoothCornerRadius, "textBoxSmoothCornerRadius", 10);
            this.InitOverlayTextBox(this.textBoxChamfer0, "textBoxChamfer0", 11);
            this.InitOverlayTextBox(this.textBoxChamfer1, "textBoxChamfer1", 12);
            this.InitOverlayTextBox(this.textBoxGrugeage0, "textBoxGrugeage0", 13);
            this.InitOverlayTextBox(this.textBoxGrugeage1, "textBoxGrugeage1", 14);
            this.InitOverlayTextBox(this.textBoxNotch0, "textBoxNotch0", 15);
            this.InitOverlayTextBox(this.textBoxNotch1, "textBoxNotch1", 16);
            this.InitOverlayTextBox(this.textBoxNotch2, "textBoxNotch2", 17);
            // 
            // UCFDesign
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vDesignViewport);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UCFDesign";
            this.Size = new System.Drawing.Size(UnfoldSettings.SettingsManager._iViewportWidth, UnfoldSettings.SettingsManager._iViewportHeight);
            this.Load += new System.EventHandler(this.UCFDesign_Load);
            ((System.ComponentModel.ISupportInitialize)(this.vDesignViewport)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Sets up an overlay text box (hidden until a measure places it) and puts it above the view.
        /// </summary>
        private void InitOverlayTextBox(System.Windows.Forms.TextBox textBox, string sName, int iTabIndex)
        {
            textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            textBox.Location = new System.Drawing.Point(0, 0);
            textBox.Name = sName;
            textBox.Size = new System.Drawing.Size(this.MinTbWidth, 22);
            textBox.TabIndex = iTabIndex;
            textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            textBox.Visible = false;
            this.Controls.Add(textBox);
        }

        /// <summary>
        /// Wires an edit box: its key-down goes to the view's key handler (Ctrl, PgUp/PgDn, Insert; the box takes Delete on
        /// its key-up); its key-up goes to hKeyUp, twice for a key that types the value, as the modes' SetEdit0/SetEdit1
        /// take one of each pair of calls.
        /// </summary>
        private void InitEditTextBox(System.Windows.Forms.TextBox textBox, System.Windows.Forms.KeyEventHandler hKeyUp)
        {
            textBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode != System.Windows.Forms.Keys.Delete)
                {
                    this.OnKeyDown(s, e);
                }
            };
            textBox.KeyUp += (s, e) =>
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Insert)
                {
                    return; // the view's key handler took it on its key-down: no value is typed (the edit mode's point keeps following the mouse)
                }
                hKeyUp(s, e);
                if (e.KeyCode != System.Windows.Forms.Keys.Enter && e.KeyCode != System.Windows.Forms.Keys.Delete && e.KeyCode != System.Windows.Forms.Keys.Escape)
                {
                    hKeyUp(s, e);
                }
            };
        }

        #endregion
    }
}
