// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// Reads a DXF file, or a DWG path holding the same ASCII DXF text (this stand-in writes DWG that way).
    /// </summary>
    public partial class ReadAutodesk : ReadFileAsync
    {
        /// <summary>Creates the reader of a DXF/DWG file.</summary>
        public ReadAutodesk(string fileName) : base(fileName)
        {
        }

        /// <summary>Creates the reader of a DXF/DWG file; the stand-in has no use for the other arguments.</summary>
        public ReadAutodesk(string fileName, object options, bool flag1, bool flag2) : base(fileName)
        {
        }

        /// <summary>Releases what the readers hold at application exit: this stand-in holds nothing.</summary>
        public static void OnApplicationExit(object sender, EventArgs e)
        {
        }

        internal override void Read(StreamReader reader, BackgroundWorker worker)
        {
            linearUnitsType units;
            if (!new DxfReader(this).Read(reader, out units))
            {
                Log = FileName + " is not an ASCII DXF file (binary DWG files cannot be read).";
            }
            Units = units;
        }
    }

    /// <summary>
    /// Writes the parameters' drawing as an ASCII DXF file (also under a .dwg name).
    /// </summary>
    public partial class WriteAutodesk : WriteFileAsync
    {
        /// <summary>File format version.</summary>
        public enum versionType
        {
            /// <summary>AutoCAD 2010 (AC1024).</summary>
            AutoCAD2010,
            /// <summary>AutoCAD 2010 (AC1024).</summary>
            v2010 = AutoCAD2010,
            /// <summary>AutoCAD 2018 (AC1032).</summary>
            AutoCAD2018,
            /// <summary>AutoCAD 2018 (AC1032).</summary>
            R2018 = AutoCAD2018
        }

        /// <summary>Creates the writer of the given file.</summary>
        public WriteAutodesk(WriteAutodeskParams writeParams, string fileName) : base(writeParams, fileName)
        {
        }

        /// <summary>$ACADVER value of a version.</summary>
        internal static string AcadVersion(versionType version)
        {
            return version == versionType.AutoCAD2010 ? "AC1024" : "AC1032";
        }

        internal override void Write(StreamWriter writer)
        {
            WriteAutodeskParams p = (WriteAutodeskParams)Params;
            DxfWriter dxf = new DxfWriter(writer)
            {
                Blocks = p.Blocks,
                Model = p.Model,
                AttributesAlwaysVisible = p.AttributeReferenceVisibilityMode == attributeReferenceVisibilityType.AlwaysVisible
            };
            List<KeyValuePair<string, float[]>> lineTypes = new List<KeyValuePair<string, float[]>>();
            if (p.LineTypes != null)
            {
                foreach (LineType lt in p.LineTypes)
                {
                    lineTypes.Add(new KeyValuePair<string, float[]>(lt.Name, lt.Pattern));
                }
            }
            dxf.WriteFile(AcadVersion(p.Version), p.Units, p.Layers, lineTypes, p.GetEntities());
        }
    }

    /// <summary>
    /// What <see cref="WriteAutodesk"/> writes: a model's drawing with the DXF version and attribute options.
    /// </summary>
    public partial class WriteAutodeskParams : WriteParamsWithUnits
    {
        /// <summary>Takes the model's entities, layers, blocks, line types and unit.</summary>
        public WriteAutodeskParams(Model model) : base(model, false)
        {
        }

        /// <summary>How attributes are written.</summary>
        public attributeReferenceVisibilityType AttributeReferenceVisibilityMode { get; set; } = attributeReferenceVisibilityType.Separate;

        /// <summary>DXF version written.</summary>
        public WriteAutodesk.versionType Version { get; set; } = WriteAutodesk.versionType.AutoCAD2018;

        /// <summary>Chord tolerance; the DXF entities written are exact, so it is not used.</summary>
        public double Deviation { get; set; }
    }
}
