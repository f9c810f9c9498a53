using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using RalnefenUnfoldResources;
using UnfoldFileFormat;
using UnfoldSettings;
using ApplicationContext = UnfoldSettings.ApplicationContext;

namespace ZenriVo
{
    /// <summary>
    /// What the main window does as the host of the three screens: the wiring between them, the keys, the hole
    /// observer, the launch files of the command line and the toolbar actions that need more than one call.
    /// </summary>
    public partial class MainForm : IModeTaskObserver
    {
        #region Fields

        /// <summary>
        /// The folds last shown in the Fold box. Null until EditRadiusChanged first arrives.
        /// </summary>
        private List<EditRadius> _lEditRadius;

        /// <summary>An Escape passed to the Design screen, whose key-up is not passed on.</summary>
        private bool _bEscapePassed;

        /// <summary>
        /// The parameters the hole mode reads, given to it as it starts: the plain start values (a round hole, one hole,
        /// no copy), each replaced by what the user typed in the hole value field, kept for the next hole.
        /// </summary>
        private readonly Dictionary<HoleParameterType, object> _dHoleParameters = new Dictionary<HoleParameterType, object>
        {
            { HoleParameterType.HoleShapeType, HoleShapeType.Circle }, { HoleParameterType.ShapeDiameter, 0.0 },
            { HoleParameterType.ShapeRadius, 0.0 }, { HoleParameterType.ShapeWidth, 0.0 }, { HoleParameterType.ShapeHeight, 0.0 },
            { HoleParameterType.ShapeSides, 3 }, { HoleParameterType.ShapeRefAngle, 0.0 }, { HoleParameterType.ShapeSlotAngle, 0.0 },
            { HoleParameterType.HoleCopyType, HoleCopyType.Linear }, { HoleParameterType.Copies, 1 },
            { HoleParameterType.CopyDirection, 0.0 }, { HoleParameterType.CopyDistanceX, 0.0 }, { HoleParameterType.CopyDistanceY, 0.0 },
            { HoleParameterType.CopyHolesPerLine, 1 }, { HoleParameterType.CopyAngle, 0.0 }, { HoleParameterType.CopyCenterX, 0.0 },
            { HoleParameterType.CopyCenterY, 0.0 }
        };

        #endregion

        #region Wiring

        private void WireScreens()
        {
            UCFObjectSelection os = this.ucfObjectSelection;
            UCFDesign d = this.ucfDesign;

            os.statusBar += OnStatusBar;
            d.statusBar += OnStatusBar;
            this.ucfUnfold.statusBar += OnStatusBar;
            BatchMode._MainStatusBarEH += OnStatusBar;
            CustomMessageBox.Answered += d.AutoSaveAnswer;
            CustomObjectManipulatorWithSurfaces.ObjectTransformationCoeffEH += ShowTransformation;
            // The static events would otherwise keep a reference to the closed form and keep
            // calling it.
            this.FormClosed += (s, e) =>
            {
                BatchMode._MainStatusBarEH -= OnStatusBar;
                CustomObjectManipulatorWithSurfaces.ObjectTransformationCoeffEH -= ShowTransformation;
                CustomMessageBox.Answered -= d.AutoSaveAnswer;
            };

            d.Import3DFileChanged += e =>
            {
                this.tabControlMain.SelectedTab = this.tabPageObjectSelection;
                os.Import3DFile(e._sValue, true);
            };
            d.Import3DFileListChanged += e =>
            {
                this.tabControlMain.SelectedTab = this.tabPageObjectSelection;
                // The batch is set up before the list is imported into it.
                BatchMode.Init(os, true);
                BatchMode.ImportMultiFiles(e._sValue, d);
            };
            d.Import3DProfilesChanged += () =>
            {
                this.tabControlMain.SelectedTab = this.tabPageObjectSelection;
                os.Import3DProfiles();
            };
            os.FoldProcess += e => this.tabControlMain.SelectedTab = this.tabPageDesign;
            d.ProcessUnfold += () => this.ucfUnfold.Unfold();
            this.ucfUnfold.UnfoldEnd += e =>
            {
                if (ApplicationContext.ShutDownAfterUnfold)
                {
                    ExitProgram();
                }
            };
            os.TabEnable += e =>
            {
                this.tabPageDesign.Enabled = e.value;
                this.tabPageUnfold.Enabled = e.value;
            };
            // A disabled tab can't be chosen by click or key. TabPage is null when there is no tab
            // to move to.
            this.tabControlMain.Selecting += (s, e) => e.Cancel = e.TabPage != null && !e.TabPage.Enabled;
            this.tabControlMain.SelectedIndexChanged += (s, e) => UserMode.IsUnfoldTabVisible = this.tabControlMain.SelectedTab == this.tabPageUnfold;
            // SelectedIndexChanged fires only on a change, so the tab shown at wiring time is
            // stored once here.
            UserMode.IsUnfoldTabVisible = this.tabControlMain.SelectedTab == this.tabPageUnfold;

            d._ButtonChanged += SetButtonChecked;
            os._ButtonChanged += SetButtonChecked;
            os.DisplaySelectedEntityOnlyChanged += e => SetButtonChecked("SelectedOnly", e.value);
            d.LTRStartModeVisibilityChanged += e => SetGroupVisible("D.Start", e.visibility);
            d.LTRToolBarVisibilityChanged += e => SetGroupVisible("D.Tools", e.visibility);
            d.LTRProfilModeVisibilityChanged += e => SetGroupVisible("D.Profile", e.visibility);
            d.LTREditModeVisibilityChanged += e =>
            {
                SetGroupVisible("D.Edit", e.visibility);
                // Any change of the edit group's visibility leaves the EditGeometry button
                // unchecked.
                SetButtonChecked("EditGeometry", false);
            };
            d.LTRTrimModeVisibilityChanged += e => SetGroupVisible("D.Trim", e.visibility);
            d.LTRDesignModeVisibilityChanged += e => SetGroupVisible("D.Settings", e.visibility);
            os.LTRObjectSelectionVisibilityChanged += e => SetGroupVisible("OS.Model", e.visibility);
            os._BatchModeVisibilityChanged += e => SetGroupVisible("OS.Batch", e.visibility);
            os._Multi3DFilesVisibilityChanged += e => SetGroupVisible("OS.Quotation", e.visibility);
            d.LTRObjectWidthChanged += e => _dFields["Width"].Text = e.width;

            d.EditRadiusChanged += e => ShowFolds(e._value);
            d.EditRadiusItemChanged += e => ((ToolStripComboBox)_dFields["Fold"]).SelectedItem = e._sValue;
            d.ComputeEditRadiusSuggestedChanged += () => ApplySuggestedRadii();
            d.ParametersCompatibilityChanged += e => this.toolStripStatusLabelPosition.Text = e.bAreParametersCompatible ? "" : LocalizationResources.GetString("ParametersNotCompatible");
            d.WarningBordMiniChanged += e =>
            {
                if (!string.IsNullOrEmpty(e._sValue))
                {
                    MessageBox.Show(this, e._sValue, LocalizationResources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };

            // Shown fires once, after the window first appears, so the start runs only once.
            this.Shown += (s, e) => StartDesignScreen();
        }

        #endregion

        #region Keys

        /// <summary>
        /// Passes the keys of the active tab to its screen (unless a toolbar field is being typed in): on the Design
        /// tab Ctrl+letter to CommandKeyPressed, Tab to TabPressed, the arrows to ArrowKey and Escape to
        /// EscapePressed; on the Object Selection tab Escape to EscapePressed.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys eKey = keyData & Keys.KeyCode;
            Keys eModifiers = keyData & Keys.Modifiers;
            // A key typed into a field hosted in the toolbar stays with that field and is never
            // taken as a screen command.
            bool bInToolbar = Control.FromHandle(msg.HWnd)?.Parent is ToolStrip;
            bool bHandled = false;
            if (!bInToolbar && this.tabControlMain.SelectedTab == this.tabPageDesign)
            {
                // Only Ctrl+A to Ctrl+Z is passed on, as the letter's name with "CTRL", e.g. "N".
                if (eModifiers == Keys.Control && eKey >= Keys.A && eKey <= Keys.Z)
                {
                    bHandled = this.ucfDesign.CommandKeyPressed(eKey.ToString(), "CTRL");
                }
                else if (eKey == Keys.Tab && (eModifiers == Keys.None || eModifiers == Keys.Shift) && this.ucfDesign.ContainsFocus)
                {
                    // True for Tab, false for Shift+Tab.
                    bHandled = this.ucfDesign.TabPressed(eModifiers == Keys.None);
                }
                else if (eModifiers == Keys.None && (eKey == Keys.Up || eKey == Keys.Down || eKey == Keys.Left || eKey == Keys.Right))
                {
                    bHandled = this.ucfDesign.ArrowKey((int)eKey);
                }
                else if (keyData == Keys.Escape)
                {
                    // Set on every Escape, so an Escape the Design screen refuses clears the flag
                    // and its key-up reaches the controls as usual.
                    bHandled = _bEscapePassed = this.ucfDesign.EscapePressed();
                }
            }
            else if (!bInToolbar && this.tabControlMain.SelectedTab == this.tabPageObjectSelection && keyData == Keys.Escape)
            {
                bHandled = this.ucfObjectSelection.EscapePressed();
            }
            // A key a screen took goes no further. Any other key is left to the form's usual
            // handling.
            return bHandled || base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Keeps the key-up of an Escape passed to the Design screen from its view and boxes, whose own key-up
        /// handlers would take it a second time (OnESCKey after EscapePressed).
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message msg)
        {
            // 0x0101 is the Win32 key-up message. Only the key-up that follows an Escape the
            // Design screen took is swallowed, and the flag is cleared so the next Escape goes
            // through normally.
            if (msg.Msg == 0x0101 && ((Keys)(int)msg.WParam & Keys.KeyCode) == Keys.Escape && _bEscapePassed)
            {
                _bEscapePassed = false;
                return true;
            }
            return base.ProcessKeyPreview(ref msg);
        }

        #endregion

        #region Hole observer

        /// <summary>
        /// Message of the hole modes: when a face is picked ("HOLE_FACE_SELECTED" with the object name, the click
        /// point and the face points), starts the hole creation on it and gives it the hole parameters.
        /// </summary>
        public void SendMessage(string sMessage, object[] aArgs)
        {
            if (sMessage == "HOLE_FACE_SELECTED")
            {
                // The hole is started first, and the kept parameters are applied to it afterwards.
                this.ucfDesign.HoleCreate(aArgs, this);
                foreach (KeyValuePair<HoleParameterType, object> parameter in _dHoleParameters)
                {
                    this.ucfDesign.SetHoleParameter(parameter.Key, parameter.Value);
                }
            }
        }

        #endregion

        #region Launch files

        /// <summary>
        /// The start: shows and paints the Design tab, so that its first paint (the autosave question, or the start mode)
        /// is over before a launch file or a conversion reaches it; then opens the launch files, once the question is answered.
        /// </summary>
        private void StartDesignScreen()
        {
            this.tabControlMain.SelectedTab = this.tabPageDesign;
            // Refresh paints at once rather than queuing a paint, so the first paint is over
            // before the next lines run. Single throws unless the Design screen holds exactly one
            // DesignViewport.
            this.ucfDesign.Controls.OfType<DesignViewport>().Single().Refresh();
            if (UserMode.EDesignMode == ModeType.mtDIALOG)
            {
                // Declared before the lambda is assigned so the lambda can remove itself. The
                // launch files then open on the first answer only, and later answers to the
                // message box reopen nothing.
                Action<DialogResult> aAnswered = null;
                aAnswered = r =>
                {
                    CustomMessageBox.Answered -= aAnswered;
                    OpenLaunchFiles();
                };
                CustomMessageBox.Answered += aAnswered;
            }
            else
            {
                OpenLaunchFiles();
            }
        }

        /// <summary>
        /// Opens the files of the command line as the launch mode implies: the quotation and batch-block modes run the
        /// list (a .qlf or the files) file after file through the batch; PartOnly/PartModified and the *_FROM_QLU modes
        /// open a .qlf as the Quotation... button does; the batch, report and test modes give the files (a .qlf, a .tuf or
        /// 3D files) to the batch import; any other mode opens them in the Design screen, which passes 3D files on to
        /// Object Selection.
        /// </summary>
        private void OpenLaunchFiles()
        {
            // With no launch files, the start ends with the Design screen shown.
            if (_asFiles == null || _asFiles.Length == 0)
            {
                return;
            }
            List<string> lsFiles = _asFiles.ToList();
            // Only the first file decides whether the list is a quotation list.
            bool bQlf = lsFiles[0].EndsWith(".qlf", StringComparison.OrdinalIgnoreCase);
            LufMode eMode = SettingsManager._eLufMode;
            if (eMode == LufMode.LTRQuotationMode || eMode == LufMode.LTRDesignQuotationMode || eMode == LufMode.LTRQuotationList
                || eMode == LufMode.LTRQuotationAllList || eMode == LufMode.LTRBatchBlockMode)
            {
                this.tabControlMain.SelectedTab = this.tabPageObjectSelection;
                BatchMode.Init(this.ucfObjectSelection, true);
                if (bQlf)
                {
                    QuotationMode.Init(lsFiles[0], this.ucfDesign, this.ucfObjectSelection);
                    // A quotation list is replaced by the file names it holds, and those become
                    // the batch list.
                    lsFiles = QuotationMode._lFileNames;
                }
                BatchMode._lsFilesToImport = lsFiles;
                BatchMode.NextFileOrExit();
            }
            else if (bQlf && eMode >= LufMode.PartOnly && eMode <= LufMode.BACKUP_FROM_QLU)
            {
                this.tabControlMain.SelectedTab = this.tabPageDesign;
                OpenQuotation(lsFiles[0]);
            }
            else if (eMode == LufMode.QLU_Generation_unfold_log_file || eMode == LufMode.QLU_Generation_unfold_log_file_welding
                || eMode == LufMode.Importation_of_QLU_only_and_generation_of_unfold_report || eMode == LufMode.Test_file
                || eMode == LufMode.Test_folder)
            {
                this.tabControlMain.SelectedTab = this.tabPageObjectSelection;
                BatchMode.Init(this.ucfObjectSelection, true);
                BatchMode.ImportMultiFiles(lsFiles, this.ucfDesign);
            }
            else
            {
                this.tabControlMain.SelectedTab = this.tabPageDesign;
                this.ucfDesign.LauchImportFromFileType(lsFiles, false, false, false, false);
            }
        }

        #endregion

        #region Toolbar actions

        /// <summary>
        /// New scene, as Ctrl+N does: asks to save the changes, resets the three views and shows the start mode.
        /// </summary>
        private void NewScene()
        {
            this.ucfDesign.SaveViewport();
            this.ucfDesign.ResetViewport();
            this.ucfDesign.StartModeButton();
        }

        /// <summary>Save as, refused with the licence message for a 3D import at the demo level as Save refuses it.</summary>
        private void SaveDesignAs()
        {
            if (ProcSurfaceObjectList.IsInImport3D_DEMO())
            {
                MessageBox.Show(LocalizationResources.LicenseInfo0, LocalizationResources.Warning, MessageBoxButtons.OK);
                return;
            }
            this.ucfDesign.SaveAs();
        }

        private void ImportFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "3D files (*.stp;*.step;*.igs;*.iges;*.stl;*.dwg;*.3d162)|*.stp;*.step;*.igs;*.iges;*.stl;*.dwg;*.3d162";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.ucfDesign.LauchImportFromFileType(new List<string> { dialog.FileName }, false, false, true, false);
                }
            }
        }

        private void StartBatch()
        {
            // Set before the batch starts so the run goes through the full cycle.
            UCFObjectSelection.FullCycle = true;
            BatchMode.Init(this.ucfObjectSelection, false);
            BatchMode.Process(this.ucfObjectSelection);
        }

        private void OpenQuotation()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Quotation lists (*.qlf)|*.qlf";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenQuotation(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Opens a quotation list: QuotationMode reads it and keeps it for the .qlu that ExitButton writes beside it,
        /// the Previous/Next group shows and the first file is loaded.
        /// </summary>
        private void OpenQuotation(string sQlf)
        {
            QuotationMode.Init(sQlf, this.ucfDesign, this.ucfObjectSelection);
            SetGroupVisible("OS.Quotation", true);
            LoadQuotationFile(QuotationMode.LoadFirstFile);
        }

        /// <summary>
        /// Loads the quotation file that aLoad (QuotationMode.LoadFirstFile, LoadPreviousFile or LoadNextFile) makes the
        /// current one: QuotationMode imports it itself in the PartOnly/PartModified modes only, in the others the host
        /// imports it in Object Selection.
        /// </summary>
        private void LoadQuotationFile(Func<int> aLoad)
        {
            int iIndex = QuotationMode._iCurrentFileIndex;
            aLoad();
            LufMode eMode = SettingsManager._eLufMode;
            // Nothing is imported when the call leaves the index where it was. In PartOnly and
            // PartModified, QuotationMode has already imported the file itself.
            if (QuotationMode._iCurrentFileIndex != iIndex && eMode != LufMode.PartOnly && eMode != LufMode.PartModified)
            {
                this.tabControlMain.SelectedTab = this.tabPageObjectSelection;
                this.ucfObjectSelection.Import3DFile(QuotationMode._lFileNames[QuotationMode._iCurrentFileIndex], true);
            }
        }

        private void ValidateOneSide()
        {
            this.ucfObjectSelection.OneSideModeValidateSelection(out double dThickness);
            // Invariant culture keeps the point as decimal sign whatever the user's locale.
            _dFields["Thickness"].Text = dThickness.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Answer to ObjectTransformationCoeffEH: the move fields show the translation, rotation and scale of the part
        /// being moved.
        /// </summary>
        private void ShowTransformation(CustomTransformation transformation)
        {
            // Each value is rounded to 3 places with a point as decimal sign, e.g. (1.23456, 0, 2)
            // gives "1.235;0;2".
            Func<double, double, double, string> fXyz = (x, y, z) => string.Join(";", new[] { x, y, z }.Select(d => Math.Round(d, 3).ToString(CultureInfo.InvariantCulture)));
            _dFields["Move x;y;z"].Text = fXyz(transformation.TranslationX, transformation.TranslationY, transformation.TranslationZ);
            _dFields["Rotate x;y;z"].Text = fXyz(transformation.RotationX, transformation.RotationY, transformation.RotationZ);
            _dFields["Scale x;y;z"].Text = fXyz(transformation.ScaleX, transformation.ScaleY, transformation.ScaleZ);
        }

        private void ExportPartsList()
        {
            if (ObjectSelection._PartDetection != null)
            {
                ViewportFileName fileName = ViewportManager._viewportImport3D_FileName;
                this.ucfObjectSelection.ExportListOfParts(new List<List<PartDetectionTreeItem>> { ObjectSelection._PartDetection._lPartDetectionRoot },
                    fileName.GetDirectory(), fileName.GetFilenameWithoutDirectoryAndExtension() ?? "");
            }
        }

        private void ExportDesign()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "IGES (*.igs)|*.igs|STEP (*.stp)|*.stp|DWG 2D (*.dwg)|*.dwg|STL (*.stl)|*.stl";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The extension picks the type, and % 4 folds the long forms onto the short
                    // ones: ".iges" is index 4, so type 0, and ".step" is index 5, so type 1. An
                    // unknown extension gives -1, and -1 % 4 stays -1 in C#, so the filter the
                    // user chose decides instead (FilterIndex is 1-based, hence the - 1).
                    int iType = Array.IndexOf(new[] { ".igs", ".stp", ".dwg", ".stl", ".iges", ".step" }, System.IO.Path.GetExtension(dialog.FileName).ToLowerInvariant()) % 4;
                    this.ucfDesign.Export(dialog.FileName, iType >= 0 ? iType : dialog.FilterIndex - 1);
                }
            }
        }

        private void ExitProgram()
        {
            // The settings are written before the screens are asked to exit.
            Program.WriteSettings();
            this.ucfDesign.ExitButton(this.ucfObjectSelection, this.ucfDesign, this.ucfUnfold);
        }

        private void SetHoleParameter(string sText)
        {
            // Expects "Name=value", e.g. "ShapeDiameter=12.5" gives a double of 12.5. A missing
            // "=", an unknown name or an unreadable value is ignored with no message.
            string[] asParts = sText.Split('=');
            if (asParts.Length != 2 || !Enum.TryParse(asParts[0].Trim(), true, out HoleParameterType eType))
            {
                return;
            }
            string sValue = asParts[1].Trim();
            object oValue = null;
            if (eType == HoleParameterType.HoleShapeType)
            {
                oValue = Enum.TryParse(sValue, true, out HoleShapeType eShape) ? (object)eShape : null;
            }
            else if (eType == HoleParameterType.HoleCopyType)
            {
                oValue = Enum.TryParse(sValue, true, out HoleCopyType eCopy) ? (object)eCopy : null;
            }
            else if (eType == HoleParameterType.Copies || eType == HoleParameterType.ShapeSides || eType == HoleParameterType.CopyHolesPerLine)
            {
                oValue = TryInt(sValue, out int iValue) ? (object)iValue : null;
            }
            else if (TryDouble(sValue, out double dValue))
            {
                oValue = dValue;
            }
            if (oValue != null)
            {
                // Only the parameters listed in the dictionary are remembered for the next hole.
                // Any other is given to the current hole only.
                if (_dHoleParameters.ContainsKey(eType))
                {
                    _dHoleParameters[eType] = oValue;
                }
                this.ucfDesign.SetHoleParameter(eType, oValue);
            }
        }

        private void ShowFolds(List<EditRadius> lEditRadius)
        {
            // Kept so that SetFoldRadius and ApplySuggestedRadii change these same objects and
            // pass the whole list back to be computed.
            _lEditRadius = lEditRadius;
            ToolStripComboBox comboBox = (ToolStripComboBox)_dFields["Fold"];
            comboBox.Items.Clear();
            comboBox.Items.AddRange(lEditRadius.Select(r => (object)r.SRadiusName).ToArray());
        }

        private void SetFoldRadius(string sRadius)
        {
            string sFold = ((ToolStripComboBox)_dFields["Fold"]).SelectedItem as string;
            // Nothing happens when no fold is selected or no fold has that name.
            EditRadius editRadius = _lEditRadius?.FirstOrDefault(r => r.SRadiusName == sFold);
            if (editRadius != null)
            {
                editRadius.SRadiusValue = sRadius;
                this.ucfDesign.ComputeEditRadiusButton(_lEditRadius);
            }
        }

        /// <summary>
        /// Answer to ComputeEditRadiusSuggestedChanged: gives every fold its suggested radius and recomputes them.
        /// </summary>
        private void ApplySuggestedRadii()
        {
            if (_lEditRadius != null)
            {
                foreach (EditRadius editRadius in _lEditRadius.Where(r => r.SelectedSuggestedRadius != null))
                {
                    editRadius.SRadiusValue = editRadius.SelectedSuggestedRadius.SSuggestedRadius;
                }
                this.ucfDesign.ComputeEditRadiusButton(_lEditRadius);
            }
        }

        private void SplitFold(string sText)
        {
            string sFold = ((ToolStripComboBox)_dFields["Fold"]).SelectedItem as string;
            string[] asParts = sText.Split(';');
            // Expects "radius;parts", e.g. "2.5;3" splits the selected fold with radius 2.5 into 3
            // parts. Both values must read, and a fold must be selected.
            if (sFold != null && asParts.Length == 2 && TryDouble(asParts[0], out double dRadius) && TryInt(asParts[1].Trim(), out int iParts))
            {
                this.ucfDesign.ComputeSplitRadius(sFold, dRadius, iParts, this.ucfObjectSelection);
            }
        }

        #endregion
    }
}
