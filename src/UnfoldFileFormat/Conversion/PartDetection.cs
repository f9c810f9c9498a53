using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ProfirstDataBaseManager;
using RalnefenUnfoldResources;
using UnfoldFileFormat.AI;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    #region Tree items

    /// <summary>Node of the object selection tree: a block reference of the imported model (the root holds the file).</summary>
    public class TreeItem
    {
        /// <summary>Node titled sTitle for the entity (a block reference, null for the root), under parent.</summary>
        public TreeItem(string sTitle, Entity entity, TreeItem parent)
        {
            Title = sTitle;
            Entity = entity;
            Parent = parent;
            Items = new List<TreeItem>();
        }

        /// <summary>Children.</summary>
        public List<TreeItem> Items { get; }

        /// <summary>Title: the block name of the reference.</summary>
        public string Title { get; set; }

        /// <summary>Selected in the tree.</summary>
        public bool IsSelected { get; set; }

        /// <summary>Conversion state: 0 not converted, 1 converted, 2 failed.</summary>
        public int ProcessState { get; set; }

        /// <summary>The block reference shown by the node (null for the root).</summary>
        public Entity Entity { get; }

        /// <summary>Parent node (null for the root).</summary>
        public TreeItem Parent { get; }

        /// <summary>Block references from the root down to this one, this one excluded.</summary>
        public List<BlockReference> GetParents()
        {
            List<BlockReference> l = new List<BlockReference>();
            for (TreeItem ti = Parent; ti != null; ti = ti.Parent)
            {
                if (ti.Entity is BlockReference br)
                {
                    l.Insert(0, br);
                }
            }
            return l;
        }

        /// <summary>This node and all nodes below it.</summary>
        public IEnumerable<TreeItem> All()
        {
            yield return this;
            foreach (TreeItem ti in Items.SelectMany(i => i.All()))
            {
                yield return ti;
            }
        }
    }

    /// <summary>Product type of a detected part (row of the product database).</summary>
    public class ProductTypeEntry
    {
        /// <summary>Type name.</summary>
        public string Type { get; set; }
    }

    /// <summary>A detected part of the import tab: one part block with its count, thickness and conversion state.</summary>
    public class PartDetectionTreeItem
    {
        /// <summary>Part of block sPartName, placed quantity times, first placed at parentItem.</summary>
        public PartDetectionTreeItem(string sPartName, int iQuantity, TreeItem parentItem, PartStatistics stats)
        {
            PartName = sPartName;
            AliasName = AIManager.Entries.TryGetValue(sPartName, out AIEntry entry) ? entry.OutputFileName : sPartName;
            Quantity = iQuantity;
            ParentItem = parentItem;
            Entity = parentItem?.Entity;
            Thickness = stats != null ? stats._dThickness : 0;
            ComputeUnfold = Thickness > 0;
            ProductLength = stats != null ? stats.GetLength() : 0;
            bool bHasPlanes = stats != null && stats.Entities.Any(e => e.IsPlanar);
            SheetInformations = (bHasPlanes && Thickness <= 0) ? LocalizationResources.UnknownSheetThickness01 : "";
        }

        /// <summary>Block name of the part.</summary>
        public string PartName { get; }

        /// <summary>Name shown and used for the output files.</summary>
        public string AliasName { get; set; }

        /// <summary>Number of times the part is placed in the model.</summary>
        public int Quantity { get; }

        /// <summary>Tree node of the first placement.</summary>
        public TreeItem ParentItem { get; }

        /// <summary>Block reference of the first placement.</summary>
        public Entity Entity { get; }

        /// <summary>Detected sheet thickness (0 when none).</summary>
        public double Thickness { get; }

        /// <summary>Batch state: 0 to process, 1 processed or skipped.</summary>
        public int ProcessState { get; set; }

        /// <summary>True when the part is converted and unfolded (a sheet thickness was found).</summary>
        public bool ComputeUnfold { get; set; }

        /// <summary>Product model chosen for the part (none without the product database).</summary>
        public ProductTemplateEntry SelectedModel { get; set; }

        /// <summary>Product type chosen for the part.</summary>
        public ProductTypeEntry SelectedType { get; set; }

        /// <summary>Largest dimension of the part (length of a profile).</summary>
        public double ProductLength { get; }

        /// <summary>Message about the sheet thickness ("" when it is known or the part has no plane face).</summary>
        public string SheetInformations { get; }

        /// <summary>Number of welds on the part (UpdateWelding).</summary>
        public int WeldingCount { get; set; }

        /// <summary>True when the product is a profile, whose length is reported.</summary>
        public bool NeedProfileLength()
        {
            return SelectedModel != null && SelectedModel.IdProductTemplate != 1;
        }
    }

    #endregion

    #region Part detection

    /// <summary>The parts detected in the imported model: one item per part block, with its quantity and thickness.</summary>
    public class PartDetection
    {
        #region Fields

        /// <summary>The detected parts.</summary>
        public List<PartDetectionTreeItem> _lPartDetectionRoot;

        private Settings _savedSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Detects the parts of the blocks: every block holding geometry (welding blocks excepted) placed from the root
        /// block. With bUpdateMainComboBoxes the sheet thickness of the settings becomes the first part's.
        /// </summary>
        public PartDetection(BlockKeyedCollection blocks, bool bUpdateMainComboBoxes)
        {
            _lPartDetectionRoot = new List<PartDetectionTreeItem>();
            _bEnable = true;
            Block root = blocks?.FirstOrDefault(b => b.Entities.OfType<BlockReference>().Any() &&
                                                     !blocks.Any(o => o.Entities.OfType<BlockReference>().Any(r => r.BlockName == b.Name)));
            Dictionary<string, int> counts = new Dictionary<string, int>();
            if (root != null)
            {
                Count(root, blocks, 1, counts);
            }
            List<TreeItem> lNodes = ObjectSelection.Root != null ? ObjectSelection.Root.All().ToList() : new List<TreeItem>();
            foreach (KeyValuePair<string, int> kv in counts)
            {
                Block b = blocks[kv.Key];
                if (b == null || !b.Entities.Any(e => !(e is BlockReference)) || b.Entities.All(e => e.LayerName == ViewportManager._sWeldingLayerName))
                {
                    continue;
                }
                TreeItem node = lNodes.FirstOrDefault(n => n.Title == kv.Key);
                _lPartDetectionRoot.Add(new PartDetectionTreeItem(kv.Key, kv.Value, node, AIManager.GetStats(kv.Key, true)));
            }
            if (bUpdateMainComboBoxes && _lPartDetectionRoot.Count > 0 && _lPartDetectionRoot[0].Thickness > 0)
            {
                SettingsManager._settings.Ep = _lPartDetectionRoot[0].Thickness;
            }
        }

        #endregion

        #region Properties

        /// <summary>True when the import tab shows the detected parts (else the block tree).</summary>
        public bool _bEnable { get; set; }

        #endregion

        #region Methods

        /// <summary>Item of the part block sBlockName, or null.</summary>
        public PartDetectionTreeItem GetItem(string sBlockName)
        {
            return _lPartDetectionRoot.FirstOrDefault(p => p.PartName == sBlockName);
        }

        /// <summary>"key:value" lines of a part for the quotation file: name, DXF file, thickness, material, quantity.</summary>
        public static List<string> AddInfos(PartDetectionTreeItem item, string sDXFFileName)
        {
            List<string> l = new List<string>();
            if (item == null)
            {
                return l;
            }
            Settings s = SettingsManager._settings;
            l.Add(item.AliasName);
            if (sDXFFileName != null)
            {
                l.Add(sDXFFileName);
            }
            double dThickness = item.Thickness > 0 ? item.Thickness : s.Ep;
            l.Add(LocalizationResources.FileInfo_Thickness + ":" + dThickness.ToString(CultureInfo.InvariantCulture));
            l.Add(LocalizationResources.FileInfo_Material + ":" + s.sMaterialName);
            l.Add(LocalizationResources.FileInfo_MaterialType + ":" + s.sMaterialType);
            l.Add(LocalizationResources.FileInfo_Quantity + ":" + item.Quantity.ToString(CultureInfo.InvariantCulture));
            return l;
        }

        /// <summary>Keeps the material settings (thickness, radius, material) to restore them after a batch.</summary>
        public void SaveMaterialConfiguration()
        {
            _savedSettings = SettingsManager._settings.Clone();
        }

        /// <summary>Puts back the material settings kept by SaveMaterialConfiguration.</summary>
        public void RestoreMaterialConfiguration()
        {
            if (_savedSettings == null)
            {
                return;
            }
            Settings s = SettingsManager._settings;
            s.Ep = _savedSettings.Ep;
            s.dInteriorRadius = _savedSettings.dInteriorRadius;
            s.iMaterialType = _savedSettings.iMaterialType;
            s.sMaterialName = _savedSettings.sMaterialName;
            s.sMaterialType = _savedSettings.sMaterialType;
        }

        /// <summary>Sets the sheet thickness of the settings to the one detected for part sBlockName.</summary>
        public void SetMaterialConfiguration(string sBlockName)
        {
            PartDetectionTreeItem item = GetItem(sBlockName);
            if (item != null && item.Thickness > 0)
            {
                SettingsManager._settings.Ep = item.Thickness;
            }
        }

        /// <summary>Drops the welds whose block left the viewport and counts the welds of each part.</summary>
        public void UpdateWelding(Model viewport)
        {
            foreach (WeldingObjectsPair wop in AIManager.Welding.ToList())
            {
                if (!viewport.Blocks.Contains(wop.GetWeldingBlockName()) && wop.WeldingParts.Count == 0)
                {
                    AIManager.RemoveWelding(wop);
                }
            }
            foreach (PartDetectionTreeItem item in _lPartDetectionRoot)
            {
                item.WeldingCount = AIManager.Welding.Count(w => w.Involves(item.PartName));
            }
        }

        private static void Count(Block block, BlockKeyedCollection blocks, int iFactor, Dictionary<string, int> counts)
        {
            foreach (BlockReference br in block.Entities.OfType<BlockReference>())
            {
                Block b = blocks[br.BlockName];
                if (b == null || b == block)
                {
                    continue;
                }
                counts[br.BlockName] = (counts.TryGetValue(br.BlockName, out int n) ? n : 0) + iFactor;
                Count(b, blocks, iFactor, counts);
            }
        }

        #endregion
    }

    #endregion

    #region Statistics

    /// <summary>What the identification found for one part block: its faces (block coordinates), thickness and main face.</summary>
    public class PartStatistics
    {
        private Transformation _applied;

        /// <summary>Statistics of block sName with its faces.</summary>
        public PartStatistics(string sName, List<CustomEntity> lEntities)
        {
            _sName = sName;
            Entities = lEntities;
            _iMainBottomSurface = -1;
            _iProtectiveFilmOnMainBottomSurface = -1;
        }

        /// <summary>Block name.</summary>
        public string _sName;

        /// <summary>Faces of the part (moved to the scene by GetTransformedEntities).</summary>
        public List<CustomEntity> Entities;

        /// <summary>Detected sheet thickness, 0 when none.</summary>
        public double _dThickness;

        /// <summary>Index of the main face (the base plate of the conversion), -1 when none.</summary>
        public int _iMainBottomSurface { get; private set; }

        /// <summary>Protective film on the main face: -1 unknown, 0 no, 1 yes.</summary>
        public int _iProtectiveFilmOnMainBottomSurface { get; set; }

        /// <summary>Sets the main face.</summary>
        public void SetFirstSurface(int iIndex)
        {
            _iMainBottomSurface = iIndex;
        }

        /// <summary>Detects the thickness and the main face.</summary>
        public void Compute()
        {
            GeometryUtils gu = new GeometryUtils(Entities, CustomLib3D._dTolerance, ProcessType.Epaisseur);
            double dThickness = 0;
            int iPairs = 0, iOdd = 0;
            bool bCylinders = false;
            gu.DetectSheetThickness(ref dThickness, ref iPairs, ref iOdd, ref bCylinders, null);
            _dThickness = dThickness;
            _iMainBottomSurface = dThickness > 0 ? gu.GetFirstSurface(null) : -1;
        }

        /// <summary>Largest dimension of the faces' box.</summary>
        public double GetLength()
        {
            if (Entities.Count == 0)
            {
                return 0;
            }
            CustomBoundingBox box = new CustomBoundingBox(Entities, false, ViewportManager.Units, false);
            return Math.Max(box._pB.X - box._pA.X, Math.Max(box._pB.Y - box._pA.Y, box._pB.Z - box._pA.Z));
        }

        /// <summary>The placed faces are moved by t (the part was moved).</summary>
        internal void MovePlaced(Transformation t)
        {
            foreach (CustomEntity e in Entities)
            {
                e.TransformBy(t);
            }
            _applied = _applied == null ? t.Clone() as Transformation : t * _applied;
        }

        /// <summary>
        /// The faces placed in the scene of the viewport through the first reference of block sBlockName (the same
        /// objects, moved; a later call with another placement moves them again).
        /// </summary>
        public IEnumerable<CustomEntity> GetTransformedEntities(string sBlockName, Model viewport)
        {
            BlockReference br = MathUtils.GetBlockReference(sBlockName, viewport.Entities, viewport.Blocks);
            Transformation t = br == null ? new Transformation(1.0) : MathUtils.GetFullTransformation(br, viewport.Entities.ToArray(), viewport.Blocks, true);
            Transformation move = t;
            if (_applied != null)
            {
                Transformation back = _applied.Clone() as Transformation;
                back.Invert();
                move = t * back;
            }
            if (!move.IsIdentity())
            {
                foreach (CustomEntity e in Entities)
                {
                    e.TransformBy(move);
                }
            }
            _applied = t;
            return Entities;
        }
    }

    #endregion

    #region Processing queue

    /// <summary>Edits of the import tab waiting to run one after the other.</summary>
    public static class ProcessingQueue
    {
        private static readonly Queue<EditingType> _queue = new Queue<EditingType>();

        /// <summary>True while an edit runs.</summary>
        public static bool IsProcessing { get; private set; }

        /// <summary>Queues an edit.</summary>
        public static void Enqueue(EditingType eType)
        {
            _queue.Enqueue(eType);
        }

        /// <summary>Takes the next queued edit (it is then running); (EditingType)(-1) when none or one still runs.</summary>
        public static EditingType StartProcessing()
        {
            if (IsProcessing || _queue.Count == 0)
            {
                return (EditingType)(-1);
            }
            IsProcessing = true;
            return _queue.Dequeue();
        }

        /// <summary>The running edit is over.</summary>
        public static void FinishProcessing()
        {
            IsProcessing = false;
        }
    }

    #endregion
}
