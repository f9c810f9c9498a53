/*
 * Handles settings changes, dimension text-box placement and keyboard entry for the design
 * control. Settings loaded or reread through SettingsManager are sent to the viewport and status
 * bar, then OnSettingsModified is raised. UpdateSettingsAdv exports the parameters of the last
 * processed-surface object to a text file in the user folder and to registry values. The KeyUp
 * handlers of the floating text boxes parse typed numbers with the invariant culture and send them
 * to whichever viewport mode is active (pull, profile, edit, hole creation or trim), checked in a
 * fixed order. They share SettingsManager._settings, the bCtrlKey flag and one statusBarArgs
 * object that every status-bar event reuses.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using RalnefenUnfoldResources;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    public partial class UCFDesign : UserControl
    {

        #region SetControlLocalization

        /// <summary>
        /// Loads the settings stored under iParameter and applies them to the viewport, the status
        /// bar and the dimension boxes, then raises OnSettingsModified. If the load returns null,
        /// nothing happens. The sheet thickness in the loaded settings may be replaced by the
        /// current one before they are applied.
        /// </summary>
        public void SettingsButton(int iParameter)
        {
            Settings pSettings = SettingsManager.LoadSettings(iParameter);

            if (pSettings != null)
            {
                // Thickness counts as changed only when the difference exceeds
                // UserMode._dTolerance. Example: current 2.0 and loaded 2.0 plus a difference
                // smaller than the tolerance are treated as equal, and no check follows.
                if (Math.Abs(SettingsManager._settings.Ep - pSettings.Ep) > UserMode._dTolerance)
                {

                    // The thickness is kept only when more than one processed-surface object
                    // exists. With zero or one object, the loaded thickness is accepted unchanged.
                    if (ProcSurfaceObjectList.getNbProcSurfObj() > 1)
                    {
                        MessageBox.Show(LocalizationResources.QuestionSheetThickness, LocalizationResources.Warning, MessageBoxButtons.OK);
                        // The loaded settings get the current thickness before they are written
                        // back. The stored profile then matches the part already built, and
                        // GetVESettings is refreshed with that same thickness.
                        pSettings.Ep = SettingsManager._settings.Ep;
                        SettingsManager.WriteSettings(pSettings, true);
                        SettingsManager.GetVESettings(true, pSettings.Ep, true);
                    }
                }
                // The viewport receives the settings after any thickness override, so it never
                // sees the rejected thickness.
                vDesignViewport.SetSettings(pSettings, false);
                UpdateStatusBarSettings("SMFolding", pSettings.Ep, pSettings.dInteriorRadius);
                UpdateCotation();

                OnSettingsModified();
            }
        }

        #endregion SetControlLocalization
        #region Update Cotation

        /// <summary>
        /// Asks the profile mode's pull mode to edit its current object. EditObject returns a
        /// visibility code and a world-space offset, and the code decides which dimension boxes
        /// show: 1 shows either the angle box or textBoxEdit1, depending on iCota_endFace0; 2 hides
        /// both; 3 shows only the angle box. Without a profile mode, pull mode or current object,
        /// no box changes, but the viewport is still invalidated.
        /// </summary>
        public void UpdateCotation()
        {
            // Stays null when the profile branches are skipped; the null checks below guard the
            // placement for that case.
            Point3D pOffset = null;

            if (vDesignViewport.ProfilMode != null && vDesignViewport.ProfilMode.PullMode != null)
            {
                if (vDesignViewport.ProfilMode.CurrentObject != null)
                {
                    int ivisible = vDesignViewport.ProfilMode.PullMode.EditObject(vDesignViewport.ProfilMode.CurrentObject, out pOffset);
                    // For code 2, no box is placed, so the offset is not converted to screen
                    // space.
                    if (ivisible != 2)
                    {
                        if (pOffset != null)
                            pOffset = vDesignViewport.WorldToScreen(pOffset);
                    }
                    {
                        if (ivisible == 1)
                        {
                            // textBoxEdit0 is hidden only while it holds focus; an unfocused
                            // textBoxEdit0 keeps its current visibility.
                            if (textBoxEdit0.Focused)
                                textBoxEdit0.Visible = false;

                            // iCota_endFace0 equal to 1 selects the angle box; any other value
                            // selects textBoxEdit1. Exactly one of the two is shown.
                            textBoxExtrusionAngle.Visible = (UnfoldSettings.SettingsManager._settings.iCota_endFace0 == 1) ? true : false;
                            textBoxEdit1.Visible = (UnfoldSettings.SettingsManager._settings.iCota_endFace0 == 1) ? false : true;
                            // The box is placed at the converted offset, with Y taken from the
                            // viewport height. Example: height 600 and screen Y 150 put the box
                            // top at 450.
                            if (textBoxExtrusionAngle.Visible && pOffset != null)
                                textBoxExtrusionAngle.Location = new Point((int)pOffset.X, vDesignViewport.Height - (int)pOffset.Y);
                        }
                        else if (ivisible == 2)
                        {
                            if (textBoxEdit0.Focused)
                                textBoxEdit0.Visible = false;

                            textBoxExtrusionAngle.Visible = false;
                            textBoxEdit1.Visible = false;
                        }
                        else if (ivisible == 3)
                        {
                            // Code 3 shows the angle box whatever iCota_endFace0 holds. Unlike
                            // code 1, it does not touch textBoxEdit0.
                            textBoxExtrusionAngle.Visible = true;
                            textBoxEdit1.Visible = false;
                            if (textBoxExtrusionAngle.Visible && pOffset != null)
                                textBoxExtrusionAngle.Location = new Point((int)pOffset.X, vDesignViewport.Height - (int)pOffset.Y);
                        }
                    }
                }
            }
            // Runs on every call, so the overlay is redrawn even when no box changed.
            vDesignViewport.Invalidate();
        }


        #endregion
        #region Update Settings

        /// <summary>
        /// Exports first and ignores that result, so with no processed-surface objects the -1 is
        /// dropped and the settings are still reread and applied. The reread settings go to
        /// MaterialUtilities and the status bar, then OnSettingsModified is raised.
        /// </summary>
        public void UpdateSettings()
        {
            UpdateSettingsAdv();
            Settings pSettings = SettingsManager.ReadSettings(true);
            if (pSettings != null)
            {
                MaterialUtilities.SetSettings(pSettings, true);
                UpdateStatusBarSettings("SMFolding", pSettings.Ep, pSettings.dInteriorRadius);

                OnSettingsModified();
            }
        }

        /// <summary>
        /// Exports the parameters of the last processed-surface object. Returns -1 without writing
        /// anything when the list is empty, and 0 otherwise. Each parameter is one line made of a
        /// fixed key followed by its value. The selector blocks are written both into the text file
        /// and as registry values.
        /// </summary>
        public static int UpdateSettingsAdv()
        {
            int iResult = 0;

            // Guards the Last() call below, which would throw on an empty list.
            if (ProcSurfaceObjectList.ProcSurfObj.Count < 1)
                return -1;

            string sPathUser = SettingsManager.GetPathUser();
            ProcSurfaceObject pLastObject = ProcSurfaceObjectList.ProcSurfObj.Last();
            // The folder must exist before StreamWriter opens the file. StreamWriter replaces any
            // file already there instead of appending.
            FileManagement.CheckDirectory(sPathUser, true);

            using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(sPathUser, "data179.txt")))
            {
                // Writes six fixed three-line blocks: a header from TAB1 to TAB6, a 0 line, then
                // an empty line.
                for (int iTab = 1; iTab <= 6; iTab++)
                {
                    sw.WriteLine("TAB" + iTab);
                    sw.WriteLine("0");
                    sw.WriteLine("");
                }

                // The corner-adjustment flag is written as 2 when set and 1 when not.
                sw.WriteLine(pLastObject.CornerAdjustment ? "paramWDA2" : "paramWDA1");
                // Invariant culture with ten decimals keeps a dot as the separator in any locale.
                // Example: an overlap of 1.5 gives paramWDB1.5000000000.
                sw.WriteLine("paramWDB" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000000}", pLastObject.Overlap));
                // The written value is twice the corner adjustment radius. Example: radius 0.75
                // gives 1.5000000000.
                sw.WriteLine("paramWDC" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000000}", pLastObject.CornerAdjustmentRadius * 2.0));
                // The notch folding type is written one-based. Example: type 0 gives paramWDD1.
                sw.WriteLine("paramWDD" + (pLastObject.NotchFoldingType + 1));
                sw.WriteLine("paramWDE" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000000}", pLastObject.NotchWidth));
                sw.WriteLine("paramWDF" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000000}", pLastObject.NotchDepth));
                // These two parameters are constant and do not depend on the object.
                sw.WriteLine("paramWDG2");
                sw.WriteLine("paramWDH2");
                sw.WriteLine("paramWDI" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000000}", pLastObject.Radius));
                sw.WriteLine("paramWDJ" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000000}", pLastObject.SheetThickness));

                // The K factor is computed from the material, thickness and radius of the last
                // object at export time, so it follows those three values.
                double dKFactor = MathUtils.ComputeKFactor(pLastObject.MaterialType, pLastObject.SheetThickness, pLastObject.Radius);
                sw.WriteLine("paramWDK" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000000}", dKFactor));

                LogCustomManager.WriteLog("RALNEFEN_ROOT = HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings\\PROFIRST", true);
                // Path.Combine joins with a backslash, so the result is a registry key path below
                // the logged root, not a file path.
                string sRegistryRoot = System.IO.Path.Combine("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings\\PROFIRST", "GenFen2");

                // For selectors 2 to 7, only the selector equal to Cota_startFace gets 1; every
                // other one gets -1, both in the registry and in the line. Tokens are separated by
                // semicolons, with none after the last. Example: Cota_startFace 4 gives
                // paramWDL-1;-1;1;-1;-1;-1. A value outside 2 to 7 makes all six tokens -1.
                string sParam = "paramWDL";
                for (int iSelector = 2; iSelector < 8; iSelector++)
                {
                    if (iSelector != pLastObject.Cota_startFace)
                    {
                        sParam += "-";
                        Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegistryRoot + "\\Sélecteur" + iSelector, "Val", "-1", false);
                    }
                    else
                    {
                        Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegistryRoot + "\\Sélecteur" + iSelector, "Val", "1", false);
                    }
                    // Every token ends in 1; the preceding minus sign alone encodes -1, and only
                    // selector 7 omits the trailing semicolon.
                    sParam += (iSelector != 7) ? "1;" : "1";
                }
                sw.WriteLine(sParam);

                // The switch is written as 1 to both the file and the registry every time.
                sw.WriteLine("paramWDM1");
                Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegistryRoot + "\\Interrupteur1", "Val", "1", false);

                // For selectors 8 to 19, only selector 8 is 1. The twelve tokens are therefore
                // always 1 followed by eleven -1 values, and the registry gets the same values.
                sParam = "paramWDN";
                for (int iSelector = 8; iSelector < 20; iSelector++)
                {
                    if (iSelector == 8)
                    {
                        Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegistryRoot + "\\Sélecteur" + iSelector, "Val", "1", false);
                    }
                    else
                    {
                        sParam += "-";
                        Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegistryRoot + "\\Sélecteur" + iSelector, "Val", "-1", false);
                    }
                    sParam += (iSelector != 19) ? "1;" : "1";
                }
                // Write instead of WriteLine, so the file ends without a trailing newline after
                // this last line.
                sw.Write(sParam);

                // The material type is stored as its ToString text in the registry only; the file
                // carries no separate material line.
                Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegistryRoot + "\\Material", "Val", pLastObject.MaterialType.ToString(), false);
                // Closing flushes the file before the log entry below; the using block's Dispose
                // then finds it already closed.
                sw.Close();
            }

            LogCustomManager.WriteLog("Update settings", true);
            return iResult;
        }

        #endregion
        #region Update Status Bar

        /// <summary>
        /// Rounds both values to one decimal and formats them as strings for the status message
        /// named by sMessageName. The two strings are sent in the order thickness, then radius.
        /// Example: 2.96 gives 3.0. ToString uses the current culture, so the decimal separator may
        /// be a comma.
        /// </summary>
        void UpdateStatusBarSettings(string sMessageName, double dSheetThickness, double dInteriorRadius)
        {
            string sSheetThickness, sInteriorRadius;
            double v = Math.Round(dSheetThickness, 1);
            sSheetThickness = v.ToString("0.0");
            double v1 = Math.Round(dInteriorRadius, 1);
            sInteriorRadius = v1.ToString("0.0");

            // statusBarArgs is a shared object, so the name and parameters set here replace
            // whatever an earlier status update left in it.
            statusBarArgs.MessageName = sMessageName;
            statusBarArgs.Parameters = new object[] { sSheetThickness, sInteriorRadius };
            OnStatusBarChange(statusBarArgs);

        }

        #endregion
        #region Update Quick Measure Type

        /// <summary>
        /// Toggles the quick-measure configuration held in the shared settings. With iCota_endFace0
        /// at 1, iCota_endFace1 swaps between 8 and 11. With iCota_endFace0 at 0, the pair
        /// (iCota_endFace1, iCota_endFace2) swaps between (14, 19) and (15, 16). Any other
        /// combination leaves everything unchanged, and no event is raised.
        /// </summary>
        void ChangeQuickMeasureType()
        {
            bool bChanged = false;
            // Settings is a reference type (it is null-checked in SettingsButton), so the
            // assignments below change SettingsManager._settings directly, before anything is
            // written.
            Settings pCurrentSettings = SettingsManager._settings;
            if (pCurrentSettings.iCota_endFace0 == 1 && pCurrentSettings.iCota_endFace1 == 8)
            {
                pCurrentSettings.iCota_endFace1 = 11;
                bChanged = true;
            }
            else if (pCurrentSettings.iCota_endFace0 == 1 && pCurrentSettings.iCota_endFace1 == 11)
            {
                pCurrentSettings.iCota_endFace1 = 8;
                bChanged = true;
            }
            else if (pCurrentSettings.iCota_endFace0 == 0 && pCurrentSettings.iCota_endFace1 == 14 && pCurrentSettings.iCota_endFace2 == 19)
            {
                pCurrentSettings.iCota_endFace1 = 15;
                pCurrentSettings.iCota_endFace2 = 16;
                bChanged = true;
            }
            else if (pCurrentSettings.iCota_endFace0 == 0 && pCurrentSettings.iCota_endFace1 == 15 && pCurrentSettings.iCota_endFace2 == 16)
            {
                pCurrentSettings.iCota_endFace1 = 14;
                pCurrentSettings.iCota_endFace2 = 19;
                bChanged = true;
            }

            // The dimension boxes are refreshed and listeners notified before the settings are
            // saved; the status bar then shows the profile info message with its position cleared.
            if (bChanged == true)
            {
                UpdateCotation();
                OnSettingsModified();
                SettingsManager.WriteSettings(pCurrentSettings, false);
                statusBarArgs.position = "";
                statusBarArgs.MessageName = "UserInfoProfil11";
                OnStatusBarChange(statusBarArgs);
            }
        }

        #endregion
        #region Update Status Change Reference Point

        /// <summary>
        /// Posts the reference-point hint to the status bar. It reads no settings value into the
        /// message.
        /// </summary>
        void UpdateStatusChangeReferencePoint()
        {
            Settings pCurrentSettings = SettingsManager._settings;

            statusBarArgs.MessageName = "SMPgUpDownReference";
            // Cleared because statusBarArgs is shared; this keeps parameters from an earlier
            // thickness message out of this one.
            statusBarArgs.Parameters = null;
            OnStatusBarChange(statusBarArgs);
        }


        #endregion
        #region CallBacks TextBox

        /// <summary>
        /// On Enter, applies the typed angle to the active mode. Control release clears bCtrlKey
        /// and Escape forwards to OnESCKey; other keys do nothing. Empty text and text ending in a
        /// dot are skipped. Example: a half-typed 12. is not applied.
        /// </summary>
        private void textBoxExtrusionAngle_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                string rString = textBoxExtrusionAngle.Text.Replace(sAngleUnit, "");

                if (!string.IsNullOrEmpty(rString) && !rString.EndsWith(@"."))
                {
                    try
                    {
                        double dInput = 0;

                        if (vDesignViewport.TrimMode != null)
                        {
                            // AllowDecimalPoint rejects a leading minus, so the sign is taken off
                            // first and applied afterwards. Example: -12.5 sets bDown, parses 12.5
                            // and rotates the plane by -12.5. Text that does not parse leaves
                            // dInput at 0.
                            bool bDown = rString.StartsWith("-");
                            rString = rString.Replace("-", "");
                            double.TryParse(rString, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dInput);
                            vDesignViewport.TrimMode.RotatePlane(bDown ? -dInput : dInput);
                        }
                        else
                        {
                            // Outside trim mode, parsing goes through StringProcess.GetDouble
                            // instead of TryParse.
                            dInput = UnfoldSettings.StringProcess.GetDouble(rString);


                            if (vDesignViewport.PullMode != null)
                            {
                                // Except at the sample and access-hole levels, the angle goes to
                                // the viewport and to every currently selected edge.
                                if (SettingsManager.LevelType != LType.ltSampleLevel && SettingsManager.LevelType != LType.ltAccessHoleLevel)
                                {
                                    vDesignViewport.SetExtrusionAngle(dInput);

                                    for (int iEdges = 0; iEdges < EdgeSelectionManager.NbEdgeSelected; iEdges++)
                                    {
                                        EdgeSelectionManager.GetSelectedEdge(iEdges)._dAngle = dInput;
                                    }

                                }

                                // Only with iCota_endFace0 at 1: iCota_endFace1 below 14 creates a
                                // new pulled object, and 14 or above edits the object before the
                                // last one.
                                if (SettingsManager._settings.iCota_endFace0 == 1)
                                {
                                    if (SettingsManager._settings.iCota_endFace1 < 14)
                                    {
                                        // After the new object is created, the offset, bound and
                                        // angle boxes are hidden, and the box extrusion is taken
                                        // from the viewport.
                                        vDesignViewport.PullMode.CreateNewObject(false);
                                        textBoxExtrusionOffset1.Visible = false;
                                        textBoxExtrusionOffset2.Visible = false;
                                        tbBoundMeasure.Visible = false;
                                        textBoxExtrusionAngle.Visible = false;
                                        Point2D npos = new Point2D();
                                        vDesignViewport.PullMode.SetBoxExtrusion(vDesignViewport.GetExtrusionValue());
                                        // The level box is moved to the screen midpoint of the
                                        // last selected edge only when it still sits at (0, 0). A
                                        // box already placed keeps its position.
                                        Point pLoc = textBoxExtrusionLevel.Location;
                                        if (pLoc.X == 0)
                                            if (textBoxExtrusionLevel.Location.Y == 0)
                                            {
                                                Segment3D s3d = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d.Clone() as Segment3D;
                                                Point3D p3d = vDesignViewport.WorldToScreen(s3d.MidPoint);
                                                textBoxExtrusionLevel.Location = new Point((int)p3d.X, (int)vDesignViewport.Height - (int)p3d.Y);
                                            }

                                        // Marks the scene as changed after the object is created
                                        // or edited.
                                        ViewportManager.BSceneChanges = true;
                                    }
                                    else //Buse
                                    {
                                        // Edits the second-to-last object with fixed values 0.1
                                        // and 0.0 and the typed angle, and passes 1 as the last
                                        // argument where the profile branch passes 0. With fewer
                                        // than two objects, the index is -1 or lower.
                                        vDesignViewport.PullMode.EditObject(ProcSurfaceObjectList.ProcSurfObj.Count() - 2, 0.1, 0.0, dInput, 1);
                                        textBoxExtrusionOffset1.Visible = false;
                                        textBoxExtrusionOffset2.Visible = false;
                                        tbBoundMeasure.Visible = false;
                                        textBoxExtrusionAngle.Visible = false;
                                        textBoxEdit0.Visible = false;
                                        ViewportManager.BSceneChanges = true;
                                    }
                                }
                                // Runs after every Enter in pull mode, whatever iCota_endFace0
                                // holds.
                                vDesignViewport.PullMode.ResetPullModeByKeys();
                            }
                            else if (vDesignViewport.ProfilMode != null)
                            {
                                // In profile mode a negative angle is ignored.
                                if (dInput < 0)
                                    return;

                                // Index of the current object, or -1 when at most one object
                                // exists. With -1, the edit below is skipped.
                                int iObjectType = ProcSurfaceObjectList.ProcSurfObj.Count() > 1 ? ProcSurfaceObjectList.getProcSurfObjIndex(vDesignViewport.ProfilMode.CurrentObject) : -1;
                                if (iObjectType == 0 && ProcSurfaceObjectList.ProcSurfObj.Count() > 2) // the first segment shows its fold's angle: the segment after the fold turns, as from that segment
                                {
                                    iObjectType = 1;
                                    // EditObject is called by name on the second object before
                                    // that object receives the new angle.
                                    vDesignViewport.ProfilMode.PullMode.EditObject(ProcSurfaceObjectList.ProcSurfObj[1].ObjectName, out Point3D pAngleBox);
                                }

                                double dEdit0;
                                // The length is taken from textBoxEdit0, so the angle edit also
                                // passes the current length. Commas are turned into dots, and text
                                // that does not parse gives 0.
                                rString = textBoxEdit0.Text.Replace(sMeasureUnit, "").Replace(",", ".");
                                double.TryParse(rString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dEdit0);

                                if (iObjectType > -1)
                                {
                                    if (SettingsManager.LevelType != LType.ltSampleLevel && SettingsManager.LevelType != LType.ltAccessHoleLevel)
                                    {
                                        vDesignViewport.SetExtrusionAngle(dInput);
                                        // The -1 and the final 0 are passed as literals; the typed
                                        // angle is the fourth argument.
                                        vDesignViewport.ProfilMode.PullMode.EditObject(iObjectType, dEdit0, -1, dInput, 0);
                                    }
                                }
                            }
                        }
                    }
                    catch (FormatException)
                    {
                        // TryParse never throws, so this catch only handles FormatException from
                        // the other calls in the block. The text is written to the console and the
                        // key is otherwise ignored.
                        Console.WriteLine("{0} is not a double", rString);
                    }
                }
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                // Pairs with OnKeyDown, which sets bCtrlKey when Control is pressed.
                bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                OnESCKey();
            }
        }

        /// <summary>
        /// On Enter, with iCota_endFace0 at 0, resets both dimensions to 10 and hides both offset
        /// boxes without reading the text. Otherwise the first offset is parsed and, if positive,
        /// applied through pull mode, and the box moves to the position it returns.
        /// </summary>
        private void textBoxExtrusionOffset1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
                    return;

                if (SettingsManager._settings.iCota_endFace0 == 0)
                {
                    vDesignViewport.PullMode.SetDim0Dim1(-1, 10.0, 10.0, 1);

                    textBoxExtrusionOffset1.Visible = false;
                    textBoxExtrusionOffset2.Visible = false;

                    return;
                }

                string rString = textBoxExtrusionOffset1.Text.Replace(sMeasureUnit, "");

                if (!string.IsNullOrEmpty(rString) && !rString.EndsWith(@"."))
                {
                    try
                    {
                        double dInput = 0;
                        // AllowDecimalPoint allows no sign, so -5 fails to parse and leaves 0,
                        // which the check below rejects, the same as zero.
                        double.TryParse(rString, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dInput);

                        if (dInput <= 0)
                            return;

                        if (vDesignViewport.PullMode != null)
                        {
                            // Keyboard drag is switched on before the offset is set.
                            vDesignViewport.PullMode.SetDragKeyboard(true);
                            Point3D vPosition = new Point3D();

                            // A result of -1 or lower leaves the box where it is.
                            if (vDesignViewport.PullMode.SetExtrusionOffset1(dInput, ref vPosition) > -1)
                            {
                                textBoxExtrusionOffset1.Location = new Point((int)vPosition.X, (int)vPosition.Y);
                            }
                        }

                    }
                    catch (FormatException)
                    {
                        Console.WriteLine("{0} is not a double", rString);
                    }
                }
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                OnESCKey();
            }
        }

        /// <summary>
        /// Same flow as the first offset handler, but for the second offset and its text box.
        /// iCota_endFace0 at 0 resets both dimensions and hides both boxes here too.
        /// </summary>
        private void textBoxExtrusionOffset2_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
                    return;

                if (SettingsManager._settings.iCota_endFace0 == 0)
                {
                    vDesignViewport.PullMode.SetDim0Dim1(-1, 10.0, 10.0, 1);

                    textBoxExtrusionOffset1.Visible = false;
                    textBoxExtrusionOffset2.Visible = false;

                    return;
                }

                string rString = textBoxExtrusionOffset2.Text.Replace(sMeasureUnit, "");

                if (!string.IsNullOrEmpty(rString) && !rString.EndsWith(@"."))
                {
                    try
                    {
                        double dInput = 0;
                        double.TryParse(rString, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dInput);

                        if (dInput <= 0)
                            return;

                        if (vDesignViewport.PullMode != null)
                        {
                            vDesignViewport.PullMode.SetDragKeyboard(true);
                            Point3D vPosition = new Point3D();

                            if (vDesignViewport.PullMode.SetExtrusionOffset2(dInput, ref vPosition) > -1)
                            {
                                textBoxExtrusionOffset2.Location = new Point((int)vPosition.X, (int)vPosition.Y);
                            }
                        }

                    }
                    catch (FormatException)
                    {
                        Console.WriteLine("{0} is not a double", rString);
                    }
                }
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                OnESCKey();
            }
        }

        /// <summary>
        /// The else-if chain filters keys. Control, Escape and Delete get their own actions.
        /// PageUp, PageDown, Tab and Shift are ignored. Enter with neither pull nor profile mode
        /// goes to OnENTERKey. When a pull mode is active, only Enter continues. With no pull mode,
        /// any other key falls through, so edit, hole and trim modes receive the value as it is
        /// typed.
        /// </summary>
        private void textBoxEdit0_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                OnESCKey();
            }
            else if (e.KeyCode == Keys.PageUp)
            {
                return;
            }
            else if (e.KeyCode == Keys.PageDown)
            {
                return;
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (vDesignViewport.EditMode != null)
                {
                    vDesignViewport.EditMode.ProcessDelete();
                }
                return;
            }
            else if ((vDesignViewport.PullMode == null && vDesignViewport.ProfilMode == null && e.KeyCode == Keys.Enter))
            {
                OnENTERKey();
                return;
            }
            else if (e.KeyCode == Keys.Tab || e.KeyCode == Keys.ShiftKey)
            {
                return;
            }
            else if (vDesignViewport.PullMode != null || vDesignViewport.ProfilMode != null && vDesignViewport.ProfilMode.PullMode != null)
            {
                if (e.KeyCode != Keys.Enter)
                    return;
            }

            string rString = textBoxEdit0.Text.Replace(sMeasureUnit, "");

            // Either decimal separator is accepted. Example: 12,5 becomes 12.5.
            rString = rString.Replace(",", ".");

            if (!string.IsNullOrEmpty(rString) && !rString.EndsWith(@"."))
            {
                try
                {
                    double dInput = 0;

                    if (vDesignViewport.PullMode != null || vDesignViewport.ProfilMode != null && vDesignViewport.ProfilMode.PullMode != null)
                    {
                        double otherInput = 0;

                        PullMode vpullmode;
                        int index;
                        // A direct pull mode uses index -1. The profile mode's pull mode uses the
                        // current object's index, or -1 when at most one object exists.
                        if (vDesignViewport.PullMode != null)
                        {
                            vpullmode = vDesignViewport.PullMode;
                            index = -1;
                        }
                        else
                        {
                            vpullmode = vDesignViewport.ProfilMode.PullMode;
                            index = ProcSurfaceObjectList.ProcSurfObj.Count() > 1 ? ProcSurfaceObjectList.getProcSurfObjIndex(vDesignViewport.ProfilMode.CurrentObject) : -1;

                            if (vDesignViewport.ProfilMode == null && textBoxExtrusionAngle.Visible == true && SettingsManager.LevelType != LType.ltSampleLevel && SettingsManager.LevelType != LType.ltAccessHoleLevel)
                            {
                                string sAngleValue = textBoxExtrusionAngle.Text.Replace(sAngleUnit, "");

                                double.TryParse(sAngleValue, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dInput);
                                if (index > -1 && Math.Abs(dInput - ProcSurfaceObjectList.ProcSurfObj[index].Angle) > 0.0099)
                                {
                                    ProcSurfaceObjectList.ProcSurfObj[index].Angle = dInput;
                                }
                            }
                        }

                        // Float allows a sign and an exponent, unlike the AllowDecimalPoint used
                        // for angles. Text that does not parse gives 0.
                        double.TryParse(rString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dInput);

                        // Both dimensions are passed together: this box's value is the first, and
                        // textBoxEdit1 supplies the second.
                        rString = textBoxEdit1.Text.Replace(sMeasureUnit, "").Replace(",", ".");
                        double.TryParse(rString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out otherInput);

                        double dAngle;
                        string sAngle = textBoxExtrusionAngle.Text.Replace(sAngleUnit, "");
                        double.TryParse(sAngle, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dAngle);

                        // The overlay is reset only when EditObject returns 1 and no profile mode
                        // is active.
                        if (vpullmode.EditObject(index, dInput, otherInput, dAngle, 0) == 1)
                        {
                            if (vDesignViewport.ProfilMode == null)
                                ResetOverlay();
                        }
                    }
                    else
                    {
                        // This branch has no pull mode. A leading minus cannot parse here, so it
                        // leaves 0, which passes the check.
                        double.TryParse(rString, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dInput);
                        if (dInput >= 0)
                        {

                            // Only the first mode that is set receives the value, in the order
                            // edit, hole creation, trim. Edit and trim set IsTyping first; hole
                            // creation resets its edit flags first.
                            if (vDesignViewport.EditMode != null)
                            {
                                vDesignViewport.EditMode.IsTyping = true;
                                vDesignViewport.EditMode.SetEdit0(dInput);
                            }
                            else if (vDesignViewport.HoleCreateMode != null)
                            {
                                vDesignViewport.HoleCreateMode.ResetEditFlags();
                                vDesignViewport.HoleCreateMode.SetEdit0(dInput);
                            }

                            else if (vDesignViewport.TrimMode != null)
                            {
                                vDesignViewport.TrimMode.IsTyping = true;
                                vDesignViewport.TrimMode.SetEdit0(dInput);
                            }

                        }
                    }
                }
                catch (FormatException)
                {
                    Console.WriteLine("{0} is not a double", rString);
                }
            }
        }

        /// <summary>
        /// Mirrors the textBoxEdit0 handler for the second dimension, but has no PageUp or PageDown
        /// branch. In pull mode those keys stop at the Enter-only test; otherwise they resend the
        /// current text like any other key.
        /// </summary>
        private void textBoxEdit1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                OnESCKey();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (vDesignViewport.EditMode != null)
                {
                    vDesignViewport.EditMode.ProcessDelete();
                }
                return;
            }
            else if ((vDesignViewport.PullMode == null && vDesignViewport.ProfilMode == null && e.KeyCode == Keys.Enter))
            {
                OnENTERKey();
                return;
            }
            else if (e.KeyCode == Keys.Tab || e.KeyCode == Keys.ShiftKey)
            {
                return;
            }
            else if (vDesignViewport.PullMode != null || vDesignViewport.ProfilMode != null && vDesignViewport.ProfilMode.PullMode != null)
            {
                if (e.KeyCode != Keys.Enter)
                    return;
            }

            string rString = textBoxEdit1.Text.Replace(sMeasureUnit, "");

            rString = rString.Replace(",", ".");

            if (!string.IsNullOrEmpty(rString) && !rString.EndsWith(@"."))
            {
                try
                {
                    double dInput = 0;

                    if (vDesignViewport.PullMode != null || vDesignViewport.ProfilMode != null && vDesignViewport.ProfilMode.PullMode != null)
                    {
                        double otherInput = 0;

                        PullMode vpullmode;
                        int index;
                        if (vDesignViewport.PullMode != null)
                        {
                            vpullmode = vDesignViewport.PullMode;
                            index = -1;
                        }
                        else
                        {
                            vpullmode = vDesignViewport.ProfilMode.PullMode;
                            index = ProcSurfaceObjectList.ProcSurfObj.Count() > 1 ? ProcSurfaceObjectList.getProcSurfObjIndex(vDesignViewport.ProfilMode.CurrentObject) : -1;

                        }

                        double.TryParse(rString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dInput);

                        // The first dimension is read from textBoxEdit0, so both values reach
                        // EditObject together.
                        rString = textBoxEdit0.Text.Replace(sMeasureUnit, "").Replace(",", ".");
                        double.TryParse(rString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out otherInput);

                        double dAngle;
                        string sAngle = textBoxExtrusionAngle.Text.Replace(sAngleUnit, "");
                        double.TryParse(sAngle, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dAngle);

                        // The arguments are swapped so that EditObject always gets textBoxEdit0's
                        // value first and textBoxEdit1's second. The overlay is reset on 1 without
                        // the profile-mode test the other handler makes.
                        if (vpullmode.EditObject(index, otherInput, dInput, dAngle, 0) == 1)
                        {
                            ResetOverlay();
                        }

                    }
                    else
                    {
                        double.TryParse(rString, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dInput);
                        if (dInput >= 0)
                        {
                            if (vDesignViewport.EditMode != null)
                            {
                                vDesignViewport.EditMode.IsTyping = true;
                                vDesignViewport.EditMode.SetEdit1(dInput);
                            }
                            else if (vDesignViewport.HoleCreateMode != null)
                            {
                                vDesignViewport.HoleCreateMode.ResetEditFlags();
                                vDesignViewport.HoleCreateMode.SetEdit1(dInput);
                            }
                            else if (vDesignViewport.TrimMode != null)
                            {
                                vDesignViewport.TrimMode.IsTyping = true;
                                vDesignViewport.TrimMode.SetEdit1(dInput);
                            }
                        }
                    }
                }
                catch (FormatException)
                {
                    Console.WriteLine("{0} is not a double", rString);
                }
            }
        }

        #endregion CallBacks TextBox
        #region OnUser Interface Key Pressed

        /// <summary>
        /// Control sets bCtrlKey. PageUp and PageDown move to the previous or next reference point
        /// in the first active mode among edit, hole creation and trim; face-selection mode flips
        /// its points for both keys. Insert and Delete act only in edit mode.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                bCtrlKey = true;
            }
            else if (e.KeyCode == Keys.PageUp)
            {
                if (vDesignViewport.EditMode != null)
                {
                    vDesignViewport.EditMode.GetPrevRefPoint();
                }
                else if (vDesignViewport.HoleCreateMode != null)
                {
                    vDesignViewport.HoleCreateMode.GetPrevRefPoint();
                }
                else if (vDesignViewport.TrimMode != null)
                {
                    vDesignViewport.TrimMode.GetPrevRefPoint();
                }
                else if (vDesignViewport.HoleFaceSelectionMode != null)
                {
                    vDesignViewport.HoleFaceSelectionMode.FlipPoints();
                }
                return;
            }
            else if (e.KeyCode == Keys.PageDown)
            {
                if (vDesignViewport.EditMode != null)
                {
                    vDesignViewport.EditMode.GetNextRefPoint();
                }
                else if (vDesignViewport.HoleCreateMode != null)
                {
                    vDesignViewport.HoleCreateMode.GetNextRefPoint();
                }
                else if (vDesignViewport.TrimMode != null)
                {
                    vDesignViewport.TrimMode.GetNextRefPoint();
                }
                else if (vDesignViewport.HoleFaceSelectionMode != null)
                {
                    vDesignViewport.HoleFaceSelectionMode.FlipPoints();
                }
                return;
            }
            else if (e.KeyCode == Keys.Insert)
            {
                if (vDesignViewport.EditMode != null)
                {
                    vDesignViewport.EditMode.ProcessInsert();

                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (vDesignViewport.EditMode != null)
                {
                    vDesignViewport.EditMode.ProcessDelete();
                }
            }
        }
        #endregion OnUser Interface Key Pressed
        #region UI Key Up

        /// <summary>
        /// Control release clears bCtrlKey. For Escape and Enter, the refresh stopwatch is stopped
        /// and zeroed only when it is not running; a running stopwatch is left alone. Escape
        /// reaches OnESCKey only outside profile mode, while Enter always goes to OnENTERKey.
        /// </summary>
        void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                if (!swTextBoxRefresh.IsRunning)
                {
                    swTextBoxRefresh.Stop();
                    swTextBoxRefresh.Reset();
                }
                if (vDesignViewport.ProfilMode == null)
                    OnESCKey();
            }
            else if (e.KeyCode == Keys.Enter)
            {
                if (!swTextBoxRefresh.IsRunning)
                {
                    swTextBoxRefresh.Stop();
                    swTextBoxRefresh.Reset();
                }
                OnENTERKey();
            }
        }

        #endregion
    }
}
