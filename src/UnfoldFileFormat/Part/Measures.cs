using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Kind and ends of a dimension.
    /// </summary>
    public class MeasureCustom
    {
        /// <summary>Where the dimension starts.</summary>
        public MeasurePoint Start { get; set; }

        /// <summary>Where the dimension ends.</summary>
        public MeasurePoint End { get; set; }

        /// <summary>Kind of dimension.</summary>
        public MeasureType Measure { get; set; }

        /// <summary>Dimension of kind eMeasure from eStart to eEnd.</summary>
        public MeasureCustom(MeasureType eMeasure, MeasurePoint eStart, MeasurePoint eEnd)
        {
            Measure = eMeasure;
            Start = eStart;
            End = eEnd;
        }

        /// <summary>Copy.</summary>
        public MeasureCustom(MeasureCustom other) : this(other.Measure, other.Start, other.End)
        {
        }
    }

    /// <summary>
    /// Dimension of a flange after a fold, kept while the profil/pull modes change the part. The dimensioning codes
    /// (settings iCota_*) index a table of (kind, start, end).
    /// </summary>
    public class MeasureChange
    {
        #region Fields

        private static readonly MeasureCustom[] _aCodes =
        {
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Interieur, MeasurePoint.Interieur),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Exterieur, MeasurePoint.Exterieur),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.MilieuInterieur, MeasurePoint.MilieuInterieur),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.MilieuExterieur, MeasurePoint.MilieuExterieur),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Interieur, MeasurePoint.Exterieur),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Exterieur, MeasurePoint.Interieur),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Tangent, MeasurePoint.Tangent),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Legende, MeasurePoint.Legende),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Exterieur, MeasurePoint.Exterieur),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Start, MeasurePoint.End),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.StartCenter, MeasurePoint.StartCenter),
            new MeasureCustom(MeasureType.Vertical, MeasurePoint.Interieur, MeasurePoint.Interieur),
            new MeasureCustom(MeasureType.Angulaire, MeasurePoint.Exterieur, MeasurePoint.Exterieur),
            new MeasureCustom(MeasureType.Angulaire, MeasurePoint.Interieur, MeasurePoint.Interieur),
            new MeasureCustom(MeasureType.AngularACota, MeasurePoint.Start, MeasurePoint.End)
        };

        /// <summary>Name of the flange the dimension belongs to.</summary>
        public string _sExtrudeObjName;

        /// <summary>Dimensioning code.</summary>
        public int _iMeasureType;

        /// <summary>Start of the fold (P1 side).</summary>
        public Point3D _pFoldingStartEpure;

        /// <summary>Start of the fold (P2 side).</summary>
        public Point3D _pFoldingStartP2;

        /// <summary>End of the flange.</summary>
        public Point3D _pExtrudedEndEpure;

        /// <summary>True when the fold before the flange turns towards the material side of its parent.</summary>
        public bool _bInteriorParent;

        #endregion

        #region Methods

        /// <summary>Dimension for object iObjectIndex of the code iCotaEndFace (the object's start code is a side selector, not a code of this table).</summary>
        public static MeasureCustom GetMeasureCustom(int iObjectIndex, int iCotaEndFace)
        {
            return new MeasureCustom(_aCodes[Clamp(iCotaEndFace)]);
        }

        /// <summary>Dimensioning code of a dimension (the last code with the same kind and end, an end code before a start code; -1 when none).</summary>
        public static int GetCotaEndFace(MeasureCustom mc)
        {
            for (int i = _aCodes.Length - 1; i >= 0; i--)
            {
                if (_aCodes[i].Measure == mc.Measure && _aCodes[i].End == mc.End && _aCodes[i].Start == mc.Start)
                {
                    return i;
                }
            }
            for (int i = _aCodes.Length - 1; i >= 0; i--)
            {
                if (_aCodes[i].Measure == mc.Measure && _aCodes[i].End == mc.End)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The point on the other face (inside/outside, start/end).</summary>
        public static MeasurePoint Invert(MeasurePoint ePoint)
        {
            switch (ePoint)
            {
                case MeasurePoint.Interieur: return MeasurePoint.Exterieur;
                case MeasurePoint.Exterieur: return MeasurePoint.Interieur;
                case MeasurePoint.MilieuInterieur: return MeasurePoint.MilieuExterieur;
                case MeasurePoint.MilieuExterieur: return MeasurePoint.MilieuInterieur;
                case MeasurePoint.Start: return MeasurePoint.End;
                case MeasurePoint.End: return MeasurePoint.Start;
                default: return ePoint;
            }
        }

        private static int Clamp(int i)
        {
            return i < 0 ? 0 : (i >= _aCodes.Length ? _aCodes.Length - 1 : i);
        }

        #endregion
    }

    /// <summary>
    /// The dimension records of the flanges of the part.
    /// </summary>
    public static class MeasureChangeList
    {
        private static readonly List<MeasureChange> _lChanges = new List<MeasureChange>();

        /// <summary>Record of flange sName, or null.</summary>
        public static MeasureChange GetMeasureByExtrudeObjName(string sName)
        {
            return _lChanges.FirstOrDefault(m => m._sExtrudeObjName == sName);
        }

        /// <summary>Records (bReplace: or refreshes) the dimension of flange obj with the code iMeasureType.</summary>
        public static void UpdateMeasureChange(ProcSurfaceObject obj, bool bReplace, int iMeasureType)
        {
            if (obj == null || (!bReplace && GetMeasureByExtrudeObjName(obj.ObjectName) != null))
            {
                return;
            }
            ProcSurfaceObject fold = obj.GetParent();
            MeasureChange m = new MeasureChange
            {
                _sExtrudeObjName = obj.ObjectName,
                _iMeasureType = iMeasureType,
                _pFoldingStartEpure = ProcSurfaceObject.Copy((fold ?? obj).OrigEdgeP1),
                _pFoldingStartP2 = ProcSurfaceObject.Copy((fold ?? obj).OrigEdgeP2),
                _pExtrudedEndEpure = obj.OrigEdgeP1 + obj.Direction,
                _bInteriorParent = (fold ?? obj).IsInteriorParentOriented()
            };
            SetMeasureChanges(m);
        }

        /// <summary>Stores m, replacing the record of the same flange.</summary>
        public static void SetMeasureChanges(MeasureChange m)
        {
            _lChanges.RemoveAll(c => c._sExtrudeObjName == m._sExtrudeObjName);
            _lChanges.Add(m);
        }

        /// <summary>Records the flanges following a fold with the dimensioning code of the settings.</summary>
        public static void Init()
        {
            _lChanges.Clear();
            foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj.Where(o => !o.FoldingObject && (o.GetParent() == null || o.GetParent().FoldingObject)))
            {
                UpdateMeasureChange(obj, true, SettingsManager._settings.iCota_endFace1);
            }
        }

        /// <summary>Forgets the records.</summary>
        public static void Reset()
        {
            _lChanges.Clear();
        }
    }
}
