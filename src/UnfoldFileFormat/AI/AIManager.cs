using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RalnefenUnfoldResources;
using UnfoldSettings;

namespace UnfoldFileFormat.AI
{
    #region Entries

    /// <summary>Identification of one part block: its faces (block coordinates), statistics and output file name.</summary>
    public class AIEntry
    {
        private PartStatistics _stats;

        /// <summary>Entry of block sName with its faces.</summary>
        public AIEntry(string sName, List<CustomEntity> lFaces)
        {
            Name = sName;
            OutputFileName = sName;
            _stats = new PartStatistics(sName, lFaces);
        }

        /// <summary>Block name.</summary>
        public string Name { get; }

        /// <summary>Name of the output files of the part (unique, valid as a file name: CheckOutputFileNames).</summary>
        public string OutputFileName { get; set; }

        /// <summary>True once the thickness and the main face are detected.</summary>
        public bool IsComputed { get; private set; }

        /// <summary>The statistics; with bCompute they are detected first when not done yet.</summary>
        public PartStatistics GetStats(bool bCompute)
        {
            if (bCompute && !IsComputed)
            {
                _stats.Compute();
                IsComputed = true;
            }
            return _stats;
        }

        /// <summary>Replaces the faces and detects again.</summary>
        internal void SetFaces(List<CustomEntity> lFaces)
        {
            _stats = new PartStatistics(Name, lFaces);
            IsComputed = false;
            GetStats(true);
        }
    }

    #endregion

    #region Manager

    /// <summary>Parts identified in the imported model (one entry per part block) and the welds between them.</summary>
    public static partial class AIManager
    {
        private static readonly Dictionary<string, AIEntry> _entries = new Dictionary<string, AIEntry>();
        private static readonly List<WeldingObjectsPair> _lWelding = new List<WeldingObjectsPair>();

        /// <summary>Viewport of the identified model.</summary>
        internal static Model Viewport { get; set; }

        /// <summary>Identified parts by block name.</summary>
        public static Dictionary<string, AIEntry> Entries
        {
            get { return _entries; }
        }

        /// <summary>Welds between the parts.</summary>
        public static IEnumerable<WeldingObjectsPair> Welding
        {
            get { return _lWelding; }
        }

        /// <summary>Statistics of part sBlockName (detected first when bCompute), null when the block is not identified.</summary>
        public static PartStatistics GetStats(string sBlockName, bool bCompute = false)
        {
            return sBlockName != null && _entries.TryGetValue(sBlockName, out AIEntry e) ? e.GetStats(bCompute) : null;
        }

        /// <summary>Adds a weld, less what the welds kept already weld between the same two parts; false when nothing is left to add.</summary>
        public static bool AddWelding(WeldingObjectsPair wop)
        {
            if (wop == null || _lWelding.Contains(wop))
            {
                return false;
            }
            wop.RemoveWelded(_lWelding);
            if (wop.WeldingCurves.Count == 0)
            {
                return false;
            }
            _lWelding.Add(wop);
            return true;
        }

        /// <summary>Removes a weld.</summary>
        public static void RemoveWelding(WeldingObjectsPair wop)
        {
            _lWelding.Remove(wop);
        }

        /// <summary>Forgets part sBlockName and its welds.</summary>
        public static void Remove(string sBlockName)
        {
            _entries.Remove(sBlockName);
            _lWelding.RemoveAll(w => w.Involves(sBlockName));
        }

        /// <summary>Forgets every part and weld.</summary>
        public static void Clear()
        {
            _entries.Clear();
            _lWelding.Clear();
        }

        /// <summary>Adds (or replaces) the entry of part sBlockName.</summary>
        internal static AIEntry Set(string sBlockName, List<CustomEntity> lFaces)
        {
            AIEntry e = new AIEntry(sBlockName, lFaces);
            _entries[sBlockName] = e;
            return e;
        }

        /// <summary>Part sBlockName was moved by t: its placed faces follow.</summary>
        public static void Update(string sBlockName, Transformation t)
        {
            PartStatistics stats = GetStats(sBlockName);
            if (stats != null && t != null && !t.IsIdentity())
            {
                stats.MovePlaced(t);
            }
        }

        /// <summary>The faces of part sBlockName were edited (given placed in the scene): they replace the identified ones, detected again.</summary>
        public static void Update(string sBlockName, List<Surface> lSurfaces)
        {
            if (sBlockName == null || lSurfaces == null || !_entries.TryGetValue(sBlockName, out AIEntry e))
            {
                return;
            }
            Transformation back = null;
            BlockReference br = Viewport == null ? null : MathUtils.GetBlockReference(sBlockName, Viewport.Entities, Viewport.Blocks);
            if (br != null)
            {
                back = MathUtils.GetFullTransformation(br, Viewport.Entities.ToArray(), Viewport.Blocks, true);
                back.Invert();
            }
            List<CustomEntity> lFaces = ObjectSelection.GetFaces(lSurfaces.Cast<Entity>(), back, new BlockKeyedCollection());
            e.SetFaces(lFaces);
        }

        /// <summary>Gives each part an output file name that is valid and different from the others' (suffix _2, _3...).</summary>
        public static void CheckOutputFileNames()
        {
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            char[] invalid = Path.GetInvalidFileNameChars();
            foreach (AIEntry e in _entries.Values)
            {
                string sBase = new string(StringProcess.GetBase(e.Name).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
                string sName = sBase;
                for (int i = 2; !used.Add(sName); i++)
                {
                    sName = sBase + "_" + i;
                }
                e.OutputFileName = sName;
            }
        }
    }

    #endregion

    #region Work unit

    /// <summary>
    /// Identifies the parts of an imported model in the background: loose solids and surfaces are put in part blocks
    /// under a root block (NewBlocks[0]), and each block holding geometry gets its faces, sheet thickness and main face.
    /// </summary>
    public class AIWorkUnit : WorkUnit
    {
        private readonly Model _viewport;
        private readonly linearUnitsType _units;
        private readonly IList<Entity> _entities;
        private readonly BlockKeyedCollection _blocks;
        private readonly bool _bReset;
        private readonly Stopwatch _watch = new Stopwatch();

        /// <summary>Model read into viewport (entities and blocks, in units); bReset forgets the parts identified before.</summary>
        public AIWorkUnit(Model viewport, linearUnitsType units, IList<Entity> entities, BlockKeyedCollection blocks, bool bReset)
        {
            _viewport = viewport;
            _units = units;
            _entities = entities ?? new List<Entity>();
            _blocks = blocks ?? new BlockKeyedCollection();
            _bReset = bReset;
        }

        /// <summary>The blocks built: the root block first, then the blocks read and the part blocks made.</summary>
        public BlockKeyedCollection NewBlocks { get; private set; }

        /// <summary>Duration of the identification.</summary>
        public int GetProcessingTimeInMilliseconds()
        {
            return (int)_watch.ElapsedMilliseconds;
        }

        /// <summary>Builds the blocks and identifies each part.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _watch.Restart();
            // a file inserted into a scene keeps the parts identified there
            if (_bReset && (_viewport == null || _viewport.Entities.Count == 0))
            {
                AIManager.Clear();
            }
            AIManager.Viewport = _viewport;
            string sRootName = _viewport != null ? _viewport.RootBlock.Name : "RootBlock";
            Block root = new Block(sRootName) { Units = _units };
            NewBlocks = new BlockKeyedCollection { root };
            foreach (Block b in _blocks.Where(b => !BlockKeyedNameIs(b.Name, sRootName)))
            {
                b.Units = _units;
                NewBlocks.Add(b);
            }
            int iSolid = 1;
            List<Entity> lLooseSurfaces = new List<Entity>();
            foreach (Entity e in _entities)
            {
                if (e is BlockReference)
                {
                    root.Entities.Add(e);
                }
                else if (e is Brep || e is Mesh)
                {
                    root.Entities.Add(MakePartBlock(new List<Entity> { e }, ref iSolid));
                }
                else if (e is Surface)
                {
                    lLooseSurfaces.Add(e);
                }
                else
                {
                    root.Entities.Add(e);
                }
            }
            if (lLooseSurfaces.Count > 0)
            {
                root.Entities.Add(MakePartBlock(lLooseSurfaces, ref iSolid));
            }
            if (_entities.Count == 0)
            {
                // blocks given alone (parts exported by the profil mode): each block no other one places goes in the root
                foreach (Block b in NewBlocks.Where(b => b != root && !NewBlocks.Any(o => o.Entities.OfType<BlockReference>().Any(r => r.BlockName == b.Name))).ToList())
                {
                    root.Entities.Add(new BlockReference(new Transformation(1.0), b.Name));
                }
            }
            foreach (Entity e in root.Entities)
            {
                // the object selection shows and hides the model through its main layer
                e.LayerName = "main_layer";
            }
            NewBlocks.SetRootBlock(sRootName);
            ViewportManager.Units = _units;

            // blocks named as blocks of the scene get the name they are added under ("name#n"), before their identification
            foreach (Block b in NewBlocks.Where(b => b != root && _viewport != null && _viewport.Blocks.Contains(b.Name)).ToList())
            {
                BlockKeyedCollection used = new BlockKeyedCollection();
                used.AddRange(_viewport.Blocks);
                used.AddRange(NewBlocks);
                int iBase = 0;
                GeometryUtils.GetUnusedBlockName(null, b.Name, ref iBase, used, "#");
                BlockKeyedCollection blocks = NewBlocks;
                GeometryUtils.ChangeBlockName(b.Name, b.Name + "#" + iBase, ref blocks);
            }
            List<Block> lParts = NewBlocks.Where(b => b != root && b.Entities.Any(e => e is Brep || e is Surface)).ToList();
            for (int i = 0; i < lParts.Count; i++)
            {
                UpdateProgress(i, lParts.Count, LocalizationResources.Loading, worker);
                if (Cancelled(worker, doWorkEventArgs))
                {
                    break;
                }
                List<CustomEntity> lFaces = ObjectSelection.GetFaces(lParts[i].Entities.Where(e => !(e is BlockReference)), null, NewBlocks);
                AIManager.Set(lParts[i].Name, lFaces).GetStats(true);
            }
            _watch.Stop();
        }

        private BlockReference MakePartBlock(List<Entity> lEntities, ref int iSolid)
        {
            string sName;
            do
            {
                sName = "Solid_" + iSolid++;
            }
            while (NewBlocks.Contains(sName) || (_viewport != null && _viewport.Blocks.Contains(sName)));
            Block b = new Block(sName) { Units = _units };
            b.Entities.AddRange(lEntities);
            NewBlocks.Add(b);
            return new BlockReference(new Transformation(1.0), sName);
        }

        private static bool BlockKeyedNameIs(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    #endregion
}

namespace AI
{
    /// <summary>Forwarder that lets files importing only UnfoldFileFormat write AI.AIManager.</summary>
    public static class AIManager
    {
        /// <summary>See UnfoldFileFormat.AI.AIManager.GetStats.</summary>
        public static UnfoldFileFormat.PartStatistics GetStats(string sBlockName, bool bCompute = false)
        {
            return UnfoldFileFormat.AI.AIManager.GetStats(sBlockName, bCompute);
        }
    }
}
