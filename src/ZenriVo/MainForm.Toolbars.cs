/*
 * Turns tables of ToolItem entries into one wrapping ToolStrip per tab page. CreateToolbars lists
 * the entries through the small factory methods, and BuildToolStrip turns each entry into a
 * button, a check button, a labelled text box or a labelled combo box whose event calls the
 * entry's delegate. While building, three dictionaries record the items of each group, the buttons
 * sharing a key and the input controls by their text. SetGroupVisible and SetButtonChecked work
 * only through these dictionaries, so they need CreateToolbars to have run first. Typed inputs are
 * parsed with the invariant culture, with a comma accepted as the decimal point, and text that
 * does not parse is dropped without any message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    /// <summary>
    /// Toolbars of the main window: one per tab, built from a table of (text, action) entries, one entry for each
    /// public method a host calls for a job. Entries after a group marker belong to that group, whose visibility
    /// follows the screen's LTR...VisibilityChanged events.
    /// </summary>
    public partial class MainForm
    {
        #region Fields

        /// <summary>
        /// Maps a group name to every item added after its marker, up to the next marker on the
        /// same strip, including the marker's own separator.
        /// </summary>
        private readonly Dictionary<string, List<ToolStripItem>> _dGroups = new Dictionary<string, List<ToolStripItem>>();
        /// <summary>
        /// Maps a key to a list of buttons, because several entries can share one key, as the three
        /// "CornersEditing" buttons do.
        /// </summary>
        private readonly Dictionary<string, List<ToolStripButton>> _dButtons = new Dictionary<string, List<ToolStripButton>>();
        /// <summary>
        /// Maps an entry's text to its text box or combo box. A later entry with the same text
        /// replaces the earlier one, so "Measure mode" ends up holding the Design tab's box,
        /// because that table is built after the Object Selection one.
        /// </summary>
        private readonly Dictionary<string, ToolStripItem> _dFields = new Dictionary<string, ToolStripItem>();

        #endregion

        #region Table entries

        /// <summary>One entry of a toolbar table.</summary>
        private sealed class ToolItem
        {
            /// <summary>
            /// Used as the button caption, or as both the label and the tooltip of an input, and as
            /// the key into _dFields.
            /// </summary>
            public string sText;
            /// <summary>
            /// When set, the entry is a group marker and BuildToolStrip ignores every other field.
            /// </summary>
            public string sGroup;
            public string sKey;
            /// <summary>
            /// Stored in the button's Tag and compared with UserMode.EDesignMode in
            /// SetButtonChecked. It is null for buttons that do not depend on a mode.
            /// </summary>
            public ModeType? eMode;
            public Action aClick;
            /// <summary>
            /// When set, the button toggles on click and this delegate receives the new state.
            /// aClick is then never called.
            /// </summary>
            public Action<bool> aCheck;
            /// <summary>
            /// Only the control's starting state; aCheck is not called at build time.
            /// </summary>
            public bool bChecked;
            public Action<string> aInput;
            public object[] aoValues;
            public Action<object> aSelect;
        }

        /// <summary>
        /// The marker becomes a separator that is itself the first member of the group, so hiding
        /// the group also hides its separator.
        /// </summary>
        private static ToolItem Group(string sGroup)
        {
            return new ToolItem { sGroup = sGroup };
        }

        private static ToolItem Button(string sText, Action aClick, string sKey = null, ModeType? eMode = null)
        {
            return new ToolItem { sText = sText, aClick = aClick, sKey = sKey, eMode = eMode };
        }

        /// <summary>
        /// sKey lets SetButtonChecked later set this button's state from outside.
        /// </summary>
        private static ToolItem Check(string sText, Action<bool> aCheck, string sKey = null, bool bChecked = false)
        {
            return new ToolItem { sText = sText, aCheck = aCheck, sKey = sKey, bChecked = bChecked };
        }

        /// <summary>
        /// aInput receives the trimmed text each time Enter is pressed in the box. Nothing is sent
        /// while the user is typing.
        /// </summary>
        private static ToolItem Input(string sText, Action<string> aInput)
        {
            return new ToolItem { sText = sText, aInput = aInput };
        }

        /// <summary>
        /// For example, "12" calls aValue(12), while "12.5", "" or "abc" call nothing.
        /// </summary>
        private static ToolItem InputInt(string sText, Action<int> aValue)
        {
            return Input(sText, s =>
            {
                if (TryInt(s, out int iValue))
                {
                    aValue(iValue);
                }
            });
        }

        /// <summary>
        /// For example, "2,5" and "2.5" both call aValue(2.5), because TryDouble turns the comma
        /// into a point.
        /// </summary>
        private static ToolItem InputDouble(string sText, Action<double> aValue)
        {
            return Input(sText, s =>
            {
                if (TryDouble(s, out double dValue))
                {
                    aValue(dValue);
                }
            });
        }

        private static ToolItem InputXyz(string sText, Action<double, double, double> aValue)
        {
            return Input(sText, s =>
            {
                // Each part that fails to parse becomes NaN. For example, "10; 0,5;-3" gives [10,
                // 0.5, -3], and "10;x;3" gives [10, NaN, 3].
                double[] adValues = s.Split(';').Select(sValue => TryDouble(sValue.Trim(), out double dValue) ? dValue : double.NaN).ToArray();
                // Only exactly three valid numbers go through; "1;2" or "1;2;3;4" is ignored.
                if (adValues.Length == 3 && !adValues.Any(double.IsNaN))
                {
                    aValue(adValues[0], adValues[1], adValues[2]);
                }
            });
        }

        /// <summary>
        /// aoValues is added to the combo box as given, so an empty array gives an empty list.
        /// aSelect receives the selected object, which the handler casts back itself.
        /// </summary>
        private static ToolItem Choice(string sText, object[] aoValues, Action<object> aSelect)
        {
            return new ToolItem { sText = sText, aoValues = aoValues, aSelect = aSelect };
        }

        #endregion

        #region Tables

        /// <summary>
        /// The lambdas capture the three screens through these locals. The screens must already
        /// exist, which the MainForm constructor ensures by calling CreateScreens first.
        /// </summary>
        private void CreateToolbars()
        {
            UCFObjectSelection os = this.ucfObjectSelection;
            UCFDesign d = this.ucfDesign;
            UCFUnfold u = this.ucfUnfold;

            // Entries before the first Group marker belong to no group, so SetGroupVisible never
            // hides them.
            BuildToolStrip(this.tabPageObjectSelection, new[]
            {
                Button("Import...", () => ImportFile()),
                Button("Insert...", () => os.InsertFile()),
                Button("Load settings", () => os.DisplaySettings()),
                Check("Reverse wheel", b => os.SetZoomMouseWheel(b)),
                Check("All objects", b => UCFObjectSelection.ProcessAllObjects = b),
                Check("Full cycle", b => UCFObjectSelection.FullCycle = b),
                Button("Batch", () => StartBatch()),
                Button("Quotation...", () => OpenQuotation()),
                Group("OS.Batch"),
                Button("Abort batch", () => BatchMode.AbortProcess()),
                Group("OS.Quotation"),
                Button("Previous file", () => LoadQuotationFile(QuotationMode.LoadPreviousFile)),
                Button("Next file", () => LoadQuotationFile(QuotationMode.LoadNextFile)),
                Button("Process from here", () => QuotationMode.ProcessCurrentAndNextFile()),
                Check("Pause", b => QuotationMode.Pause(b)),
                Group("OS.Model"),
                Button("Convert", () => os.ConvertButton()),
                Button("Part detection", () => os.OSDisplayModeButton(), "PartDetection"),
                Check("Selected only", b => os.SetDisplaySelectedEntityOnly(b), "SelectedOnly"),
                Check("Selected product only", b => os.SetDisplaySelectedProductOnly(b)),
                Button("Delete selected", () => os.DeleteSelectedBlocks()),
                Check("Colors", b => os.LaunchColorization(b)),
                Button("Clip plane", () => os.ClipPlaneButton()),
                Check("Bounding box", b => os.ShowBoundingBox(b)),
                Check("Normals", b => os.DisplayNormals(b)),
                Button("Grid", () => os.ToggleGridVisibility()),
                Button("Align to face", () => os.AlignToFaceToolbarButtonClick(null, EventArgs.Empty)),
                Button("Display mode", () => os.DisplayModeToolbarButtonClick(null, EventArgs.Empty)),
                Button("Explode to surfaces", () => os.EditSelectedObjects(EditingType.eSurfaces, EntityLevelType.eTriangles)),
                Button("Explode to objects", () => os.EditSelectedObjects(EditingType.eSurfaces, EntityLevelType.Block)),
                Button("Repair", () => os.EditSelectedObjects(EditingType.eFix, EntityLevelType.Block)),
                Button("Join surfaces", () => os.EditSelectedObjects(EditingType.Explode, EntityLevelType.Block)),
                Check("Move parts", b => os.EditGeometryMode = b),
                Check("Magnetic", b => os.MagneticModeChecked(b)),
                Button("Keep move", () => os.SaveTransformation()),
                InputXyz("Move x;y;z", (x, y, z) => os._ObjectManipulator.SetTranslation(x, y, z)),
                InputXyz("Rotate x;y;z", (x, y, z) => os._ObjectManipulator.SetRotation(x, y, z)),
                InputXyz("Scale x;y;z", (x, y, z) => os._ObjectManipulator.SetScale(x, y, z)),
                Button("One side", () => os.OneSideModeButton(), "OneSide"),
                Button("Validate side", () => ValidateOneSide()),
                InputDouble("Thickness", dValue => os.SetSheetThickness(dValue)),
                Button("Invert normals", () => os.InvertNormalsOnSelection()),
                Check("Fold location", b => os.ButtonOneSideEditFoldLocation(b)),
                Button("Edit fold", () => os.OneSideEditFold(true)),
                Button("Update", () => os.UpdateObject()),
                Button("Convert one side", () => os.OneSideModeConvert()),
                Button("Protective film", () => os.ProtectiveFilmButton(), "ProtectiveFilm_UCOS"),
                Button("Welding", () => os.WeldingModeButton(), "WeldingMode"),
                Button("Measure", () => os.MeasureModeButton(), "UCOSMeshMeasure"),
                InputInt("Measure mode", i => os.ChangeMeshMeasureMode(i)),
                Button("Reset measures", () => os.ResetMeasures()),
                Button("Export...", () => os.Export()),
                Button("Export parts to STEP", () => os.ExportPartsToStepFiles()),
                Button("Parts list...", () => ExportPartsList()),
                Button("Print", () => os.InitPrint(true, ViewTitle(ViewportManager._viewportImport3D_FileName), true, false, os.ClientSize)),
                Button("Save picture", () => os.InitPrint(false, ViewTitle(ViewportManager._viewportImport3D_FileName), false, true, os.ClientSize)),
            });

            // The three corner entries share the key "CornersEditing" and each carries its own
            // ModeType, so SetButtonChecked can check only the one that matches the current mode.
            BuildToolStrip(this.tabPageDesign, new[]
            {
                Button("New", () => NewScene()),
                Button("Open...", () => d.OpenButton(-1, false)),
                InputInt("Recent file", i =>
                {
                    // The numbers are 1-based positions in the recent file list. For example, with
                    // 4 recent files, 0 or 5 is ignored.
                    if (i >= 1 && i <= RecentFiles.SRecentFiles.Count)
                    {
                        d.Open(i, false);
                    }
                }),
                Button("Save", () => d.SaveButton()),
                Button("Save as...", SaveDesignAs),
                Button("Export...", () => ExportDesign()),
                Button("Print", () => d.InitPrint(true, ViewTitle(ViewportManager._viewportDesign_FileName), true, false, d.ClientSize)),
                Button("Save picture", () => d.InitPrint(false, ViewTitle(ViewportManager._viewportDesign_FileName), false, true, d.ClientSize)),
                Button("Undo", () => d.UndoButton()),
                Button("Redo", () => d.RedoButton()),
                Button("Zoom fit", () => d.ZoomFit()),
                Button("Display mode", () => d.DisplayModeToolbarButtonClick(null, EventArgs.Empty)),
                Button("Previous view", () => d.PreviousViewToolbarButtonClick(null, EventArgs.Empty)),
                Button("Next view", () => d.NextViewToolbarButtonClick(null, EventArgs.Empty)),
                Button("Align to face", () => d.AlignToFaceToolbarButtonClick(null, EventArgs.Empty)),
                Button("Rotate left", () => d.RotateViewLeft()),
                Button("Rotate right", () => d.RotateViewRight()),
                Button("Flip X", () => d.SymViewX()),
                Button("Flip Y", () => d.SymViewY()),
                Button("Grid", () => d.ToggleGridVisibility()),
                Check("Bounding box", b => d.ShowBoundingBox(b)),
                Check("Reverse wheel", b => d.SetZoomMouseWheel(b)),
                Button("About", () => d.AboutButton()),
                Button("Exit", () => ExitProgram()),
                Group("D.Start"),
                Button("Create", () => d.CreateModeButton()),
                Button("Profile", () => d.ProfilModeButton()),
                Group("D.Tools"),
                Button("Pull", () => d.PullModeButton(), "Pull"),
                Button("Edit", () => d.EditModeButton(), "Edit"),
                Button("Delete", () => d.DeleteModeButton(), "Delete"),
                Button("Hole", () => d.HoleButton(this), "Hole"),
                Input("Hole value (name=value)", s => SetHoleParameter(s)),
                Button("Lock mouse", () => d.HoleLockMouse()),
                Button("Add holes", () => d.AddHolesButton()),
                Button("Smooth corner", () => d.SmoothCornerModeButton(), "CornersEditing", ModeType.SmoothCorner),
                Button("Chamfer", () => d.ChamferModeButton(), "CornersEditing", ModeType.Chamfer),
                Button("Grugeage", () => d.GrugeageModeButton(), "CornersEditing", ModeType.Grugeage),
                Button("Notch", () => d.NotchModeButton(), "Notch"),
                Button("Reset values", () => d.ResetParameters()),
                Button("Trim", () => d.TrimModeButton(), "Trim"),
                Button("Measure", () => d.MeasureModeButton(), "UCDMeshMeasure"),
                InputInt("Measure mode", i => d.ChangeMeshMeasureMode(i)),
                Button("Reset measures", () => d.ResetMeasures()),
                Button("Protective film", () => d.ProtectiveFilmButton(), "ProtectiveFilm_UCD"),
                Check("Magnetic", b => d.MagneticModeChecked(b)),
                Group("D.Profile"),
                Input("Width", s => d.SetObjectWidth(s, false)),
                Input("Length", s => d.SetProfilRectangleLength(s)),
                InputInt("Pattern", i => d.SetProfilBasePattern(i)),
                Check("Adapt", b => d.AdaptationModeChecked(b)),
                Button("Draw pattern", () => d.DrawProfilPattern()),
                Button("Exit profile", () => d.ExitProfileModeButton()),
                Group("D.Edit"),
                Choice("Fold", new object[0], o => d.EditRadiusObjectSelected(o as string)),
                Input("Radius", s => SetFoldRadius(s)),
                Button("Suggested radii", () => d.ComputeEditRadiusSuggested()),
                Input("Split (radius;parts)", s => SplitFold(s)),
                Check("Edit geometry", b => d.EditGeometry(b), "EditGeometry"),
                Group("D.Trim"),
                Check("Trim by plane", b => TrimMode.SetTrimMode(b), null, true),
                Check("Trim scene", b => TrimMode.SetTrimSceneMode(b), null, true),
                Group("D.Settings"),
                InputInt("Settings preset", i => d.SettingsButton(i)),
                Choice("Dimensions", Enum.GetValues(typeof(QuickMeasureType)).Cast<object>().ToArray(), o => d.SetCotation((QuickMeasureType)o)),
                InputInt("Grid step", i => d.OnGridStepChange(i)),
                Button("Reload settings", () => { SettingsManager.ReadSettings(false); d.UpdateSettings(); }),
                Button("Reset settings", () => d.ResetUserSettings()),
            });

            // This table has no Group marker, so none of the Unfold items can be hidden through
            // SetGroupVisible.
            BuildToolStrip(this.tabPageUnfold, new[]
            {
                Button("Unfold", () => u.Unfold()),
                Button("Export DWG...", () => u.Export()),
                Button("Four views", () => u.Export4views()),
                Check("Reverse wheel", b => u.SetZoomMouseWheel(b)),
            });

            // Hides these groups at start. D.Start, D.Tools and D.Settings stay visible. This must
            // run after every BuildToolStrip call, because SetGroupVisible throws for a group name
            // not yet in _dGroups.
            foreach (string sGroup in new[] { "OS.Batch", "OS.Quotation", "OS.Model", "D.Profile", "D.Edit", "D.Trim" })
            {
                SetGroupVisible(sGroup, false);
            }
        }

        #endregion

        #region Building

        /// <summary>
        /// Walks the entries in order and keeps a current group, so every item after a marker joins
        /// that group until the next marker. The strip is added to the page only after all its
        /// items exist.
        /// </summary>
        private void BuildToolStrip(TabPage page, ToolItem[] aItems)
        {
            // Flow layout wraps the items onto several rows instead of hiding them in an overflow
            // menu.
            ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top, LayoutStyle = ToolStripLayoutStyle.Flow, GripStyle = ToolStripGripStyle.Hidden };
            // Local to each call, so a group never carries over from one tab's table into the
            // next.
            string sGroup = null;
            foreach (ToolItem item in aItems)
            {
                // One entry can give two items, a label and its control, and both must go to the
                // strip and to the current group.
                List<ToolStripItem> lItems = new List<ToolStripItem>();
                if (item.sGroup != null)
                {
                    sGroup = item.sGroup;
                    // A new list is assigned, so a repeated group name replaces the items that
                    // were recorded before.
                    _dGroups[sGroup] = new List<ToolStripItem>();
                    lItems.Add(new ToolStripSeparator());
                }
                else if (item.aInput != null)
                {
                    // With AutoSize off, the box keeps a fixed width of 60. The entry's text is
                    // also shown in the label added next to it.
                    ToolStripTextBox textBox = new ToolStripTextBox { AutoSize = false, Width = 60, BorderStyle = BorderStyle.FixedSingle, ToolTipText = item.sText };
                    textBox.KeyDown += (s, e) =>
                    {
                        if (e.KeyCode == Keys.Enter)
                        {
                            // Stops the Enter keystroke from being processed further by the text
                            // box once the value has been sent. The text stays in the box, so
                            // pressing Enter again sends it again.
                            e.SuppressKeyPress = true;
                            item.aInput(textBox.Text.Trim());
                        }
                    };
                    lItems.Add(new ToolStripLabel(item.sText));
                    lItems.Add(textBox);
                    _dFields[item.sText] = textBox;
                }
                else if (item.aSelect != null)
                {
                    // DropDownList allows only the listed values, so aSelect only ever receives
                    // one of aoValues or null.
                    ToolStripComboBox comboBox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, ToolTipText = item.sText };
                    comboBox.Items.AddRange(item.aoValues);
                    // SelectedIndexChanged also fires when the index is changed from code, not
                    // only when the user picks a value.
                    comboBox.SelectedIndexChanged += (s, e) => item.aSelect(comboBox.SelectedItem);
                    lItems.Add(new ToolStripLabel(item.sText));
                    lItems.Add(comboBox);
                    _dFields[item.sText] = comboBox;
                }
                else
                {
                    // CheckOnClick is on only for check entries. Tag is null unless the entry was
                    // given a ModeType.
                    ToolStripButton button = new ToolStripButton(item.sText) { CheckOnClick = item.aCheck != null, Checked = item.bChecked, Tag = item.eMode };
                    button.Click += (s, e) =>
                    {
                        if (item.aCheck != null)
                        {
                            // By the time Click is raised, CheckOnClick has already toggled
                            // Checked, so the delegate receives the new state.
                            item.aCheck(button.Checked);
                        }
                        else
                        {
                            item.aClick();
                        }
                    };
                    if (item.sKey != null)
                    {
                        // The list for a key is created the first time the key is seen, and later
                        // buttons with the same key are added to it.
                        if (!_dButtons.ContainsKey(item.sKey))
                        {
                            _dButtons[item.sKey] = new List<ToolStripButton>();
                        }
                        _dButtons[item.sKey].Add(button);
                    }
                    lItems.Add(button);
                }
                foreach (ToolStripItem toolStripItem in lItems)
                {
                    toolStrip.Items.Add(toolStripItem);
                    // Only items that follow a marker are recorded, and the separator is recorded
                    // too because it is in lItems.
                    if (sGroup != null)
                    {
                        _dGroups[sGroup].Add(toolStripItem);
                    }
                }
            }
            page.Controls.Add(toolStrip);
        }

        /// <summary>
        /// Shows or hides a toolbar group.
        /// </summary>
        private void SetGroupVisible(string sGroup, bool bVisible)
        {
            // Uses the dictionary indexer, so an unknown group name throws KeyNotFoundException
            // instead of being ignored.
            foreach (ToolStripItem item in _dGroups[sGroup])
            {
                item.Visible = bVisible;
            }
        }

        /// <summary>
        /// Sets the checked state of the toolbar buttons a screen names in its _ButtonChanged event. The three corner
        /// buttons share the name "CornersEditing": the one of the current design mode is checked.
        /// </summary>
        private void SetButtonChecked(string sButtonName, bool bState)
        {
            // A name that no button was registered under is ignored.
            if (_dButtons.TryGetValue(sButtonName, out List<ToolStripButton> lButtons))
            {
                foreach (ToolStripButton button in lButtons)
                {
                    // For example, with bState true and EDesignMode equal to ModeType.Chamfer,
                    // Chamfer is checked while Smooth corner and Grugeage are unchecked. With
                    // bState false, every button under the name is unchecked, whatever its Tag.
                    button.Checked = bState && (button.Tag == null || (ModeType)button.Tag == UserMode.EDesignMode);
                }
            }
        }

        private static bool TryDouble(string sText, out double dValue)
        {
            // The comma is replaced before parsing, so "2,5e3" gives 2500. Float allows a sign,
            // surrounding spaces, a decimal point and an exponent, but no thousands separators, so
            // "1,234.5" becomes "1.234.5" and fails.
            return double.TryParse(sText.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
        }

        private static bool TryInt(string sText, out int iValue)
        {
            // Integer allows only a sign and surrounding spaces, so "1.0" and "1e3" fail.
            return int.TryParse(sText, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
        }

        private string ViewTitle(ViewportFileName fileName)
        {
            // Falls back to the window's caption when there is no file name object or when its
            // short name is null.
            return fileName?.ShortFileName ?? this.Text;
        }

        #endregion
    }
}
