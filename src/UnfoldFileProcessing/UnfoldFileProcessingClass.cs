using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileProcessing
{
    /// <summary>
    /// Export of the unfolded part for the PROfirst CAM: the flat pattern as a DXF file carrying the part attributes
    /// (QTY, MAT, MATTYP, THK, SYM... as DXF attributes, tag = key, hidden), and the four-views sheet with its
    /// dimensions and the same attributes.
    /// </summary>
    public static class UnfoldFileProcessingClass
    {
        #region Fields

        /// <summary>Off-screen model that rebuilds the four-views sheet (kept between exports).</summary>
        private static Model _fourViewsModel;

        #endregion

        #region Methods

        /// <summary>
        /// Writes the flat pattern shown by unfoldViewport, with the attributes, to sDestinationFile (sUnfoldFile and
        /// sFoldingFile are the unfold and folding files of the part, which the caller writes and copies itself). When a
        /// four-views sheet sFourViewsFile is given, it is written to sFourViewsDestinationFile with the dimensions of
        /// the measure file sMeasureFile (lines "LinearDim,x1,y1,x2,y2,xLine,yLine,"HORZ"|"VERT"") and the attributes.
        /// </summary>
        public static void UnfoldToPROfirst(string sUnfoldFile, string sFoldingFile, string sDestinationFile, Dictionary<string, string> attributes,
                                            string sFourViewsFile, string sMeasureFile, string sFourViewsDestinationFile, Model unfoldViewport)
        {
            List<Entity> lAdded = AddAttributes(unfoldViewport, attributes);
            Write(unfoldViewport, sDestinationFile);
            foreach (Entity e in lAdded)
            {
                unfoldViewport.Entities.Remove(e);
            }
            if (sFourViewsFile == null || sFourViewsDestinationFile == null || !File.Exists(sFourViewsFile))
            {
                return;
            }
            ReadAutodesk reader = new ReadAutodesk(sFourViewsFile);
            reader.DoWork();
            _fourViewsModel = _fourViewsModel ?? new Model();
            _fourViewsModel.Clear();
            reader.AddToScene(_fourViewsModel);
            if (sMeasureFile != null && File.Exists(sMeasureFile))
            {
                double dHeight = TextHeight(_fourViewsModel);
                foreach (string sLine in File.ReadAllLines(sMeasureFile))
                {
                    string[] values = sLine.Split(',');
                    if (values.Length == 8 && values[0] == "LinearDim")
                    {
                        double[] d = values.Skip(1).Take(6).Select(StringProcess.GetDouble).ToArray();
                        Plane plane = values[7].Contains("VERT") ? new Plane(Point3D.Origin, Vector3D.AxisY, -1 * Vector3D.AxisX) : Plane.XY;
                        _fourViewsModel.Entities.Add(new LinearDim(plane, new Point3D(d[0], d[1], 0), new Point3D(d[2], d[3], 0), new Point3D(d[4], d[5], 0), dHeight));
                    }
                }
            }
            AddAttributes(_fourViewsModel, attributes);
            Write(_fourViewsModel, sFourViewsDestinationFile);
        }

        /// <summary>Frees the off-screen model of the four-views sheet.</summary>
        public static void ReleaseResources()
        {
            if (_fourViewsModel != null)
            {
                _fourViewsModel.Dispose();
                _fourViewsModel = null;
            }
        }

        /// <summary>Adds the attributes, hidden, in a column to the right of the drawing; returns them.</summary>
        private static List<Entity> AddAttributes(Model model, Dictionary<string, string> attributes)
        {
            List<Entity> lAdded = new List<Entity>();
            double dHeight = TextHeight(model);
            Point3D pMin = model.Entities.BoxMin ?? Point3D.Origin;
            Point3D pMax = model.Entities.BoxMax ?? Point3D.Origin;
            foreach (KeyValuePair<string, string> kv in attributes ?? new Dictionary<string, string>())
            {
                Attribute attribute = new Attribute(pMax.X + dHeight, pMin.Y + 1.5 * dHeight * lAdded.Count, 0, kv.Key, kv.Value ?? "", dHeight) { Visible = false };
                model.Entities.Add(attribute);
                lAdded.Add(attribute);
            }
            return lAdded;
        }

        /// <summary>Text height of the drawing (1/170 of 1.5 times its diagonal, as the unfold attributes).</summary>
        private static double TextHeight(Model model)
        {
            model.Entities.UpdateBoundingBox();
            double dDiagonal = model.Entities.BoxSize != null ? model.Entities.BoxSize.Length : 0;
            return dDiagonal > 0 ? 1.5 * dDiagonal / 170.0 : 2.5;
        }

        /// <summary>Writes the model's drawing as a DXF file.</summary>
        private static void Write(Model model, string sFileName)
        {
            WriteAutodeskParams parameters = new WriteAutodeskParams(model)
            {
                AttributeReferenceVisibilityMode = attributeReferenceVisibilityType.Separate,
                Version = WriteAutodesk.versionType.R2018,
                SelectedOnly = false,
                Deviation = UserMode._dTolerance
            };
            new WriteAutodesk(parameters, sFileName).DoWork();
        }

        #endregion
    }
}
