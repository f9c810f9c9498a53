using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat.AI;
using UnfoldSettings;
using Environment = devDept.Eyeshot.Environment;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Selection state of the viewports (the items last selected, the item under the cursor), the block tree of the
    /// import tab (Root) with the detected parts (_PartDetection), the conversion state of its parts and the gathering
    /// of a part's faces for the 3D conversion.
    /// </summary>
    public static class ObjectSelection
    {
        #region Fields

        private static List<Environment.SelectedItem> _lLastSelectedItems = new List<Environment.SelectedItem>();
        private static Model _viewport;

        #endregion

        #region Events

        /// <summary>Raised with the detected parts when the part detection changes.</summary>
        public static event Action<List<PartDetectionTreeItem>> PartDetectionChanged;

        #endregion

        #region Properties

        /// <summary>Detected parts of the import tab.</summary>
        public static PartDetection _PartDetection { get; set; }

        /// <summary>Block tree of the import tab (the root stands for the file).</summary>
        public static TreeItem Root { get; set; }

        /// <summary>True while the selection is changed by code (viewport events are then ignored).</summary>
        public static bool IsWorking { get; set; }

        /// <summary>Block being converted.</summary>
        public static string CurrentBlockName { get; set; }

        /// <summary>Name of the part being converted, as shown and used for the output files.</summary>
        public static string CurrentAliasName { get; set; }

        /// <summary>True when a viewport pick adds to the selection instead of replacing it.</summary>
        public static bool BMultipleSelection { get; set; }

        /// <summary>Viewport of the import tab (set by Init).</summary>
        internal static Model Viewport
        {
            get { return _viewport; }
        }

        /// <summary>Kind of the last selection.</summary>
        public static SelectionType SelectionTypeOS { get; set; }

        #endregion

        #region Selection

        /// <summary>The items selected last (never null).</summary>
        public static List<Environment.SelectedItem> GetLastSelectedItems()
        {
            return _lLastSelectedItems;
        }

        /// <summary>Replaces the selected items (null clears) and marks their entities selected.</summary>
        public static void SetLastSelectedItems(List<Environment.SelectedItem> lItems)
        {
            SetLastSelectedItems(lItems, true);
        }

        /// <summary>Replaces the selected items (null clears); with bUpdateEntities the Selected flag of the entities follows.</summary>
        public static void SetLastSelectedItems(List<Environment.SelectedItem> lItems, bool bUpdateEntities)
        {
            if (bUpdateEntities)
            {
                foreach (Environment.SelectedItem si in _lLastSelectedItems.Where(s => s.Item != null))
                {
                    si.Item.Selected = false;
                }
            }
            _lLastSelectedItems = lItems == null ? new List<Environment.SelectedItem>() : new List<Environment.SelectedItem>(lItems);
            if (bUpdateEntities)
            {
                foreach (Environment.SelectedItem si in _lLastSelectedItems.Where(s => s.Item != null))
                {
                    si.Item.Selected = true;
                }
            }
        }

        /// <summary>Takes the selection change of the viewport: the added items replace the selection, or join it in multiple selection.</summary>
        public static void Update(Environment.SelectionChangedEventArgs ea)
        {
            if (!BMultipleSelection)
            {
                _lLastSelectedItems = new List<Environment.SelectedItem>(ea.AddedItems);
                return;
            }
            foreach (Environment.SelectedItem si in ea.AddedItems)
            {
                Environment.SelectedItem same = _lLastSelectedItems.FirstOrDefault(s => s.Item == si.Item);
                if (same != null)
                {
                    _lLastSelectedItems.Remove(same);
                }
                else
                {
                    _lLastSelectedItems.Add(si);
                }
            }
        }

        /// <summary>Number of selected items.</summary>
        public static int GetNbSelectedItems()
        {
            return _lLastSelectedItems.Count;
        }

        /// <summary>Nearest item under the mouse; with bSelectableOnly the entities not selectable are skipped.</summary>
        public static Environment.SelectedItem GetItemUnderMouseCursor(Model viewport, Point location, bool bSelectableOnly = true)
        {
            return GetItemUnderMouseCursor(viewport, location, null, bSelectableOnly);
        }

        /// <summary>Nearest item under the mouse on layer sLayerName (any layer when null); with bSelectableOnly the entities not selectable are skipped.</summary>
        public static Environment.SelectedItem GetItemUnderMouseCursor(Model viewport, Point location, string sLayerName, bool bSelectableOnly)
        {
            if (viewport == null)
            {
                return null;
            }
            foreach (Environment.SelectedItem si in viewport.GetAllItemsUnderMouseCursor(location, false))
            {
                if (si.Item == null || (bSelectableOnly && !si.Item.Selectable))
                {
                    continue;
                }
                if (sLayerName == null || si.Item.LayerName == sLayerName || si.Parents.Any(p => p.LayerName == sLayerName))
                {
                    return si;
                }
            }
            return null;
        }

        /// <summary>
        /// Box shown by the viewport of the part an entity stands for: all the entities of block sBlockName holding it, placed
        /// through the first reference of sBlockName (the entity alone when it is in no such block); none for null.
        /// </summary>
        public static void UpdateSelectionBoundingBox(Entity entity, string sBlockName)
        {
            if (entity == null || _viewport == null)
            {
                ViewportManager._BoundingBox = null;
                return;
            }
            List<Entity> lEntities = new List<Entity>();
            Transformation t = null;
            if (sBlockName != null)
            {
                BlockReference br = MathUtils.GetBlockReference(sBlockName, _viewport.Entities, _viewport.Blocks);
                t = br == null ? null : MathUtils.GetFullTransformation(br, _viewport.Entities.ToArray(), _viewport.Blocks, true);
            }
            bool bPart = sBlockName != null && _viewport.Blocks.Contains(sBlockName) && _viewport.Blocks[sBlockName].Entities.Contains(entity);
            Collect(bPart ? _viewport.Blocks[sBlockName].Entities : new List<Entity> { entity }, t, lEntities, _viewport.Blocks);
            ViewportManager._BoundingBox = lEntities.Count == 0 ? null : new CustomBoundingBox(lEntities, true, ViewportManager.Units, true);
        }

        #endregion

        #region Tree

        /// <summary>Builds the block tree of the viewport; returns the number of nodes under the root, -1 when the scene is empty.</summary>
        public static int Init(Model viewport)
        {
            _viewport = viewport;
            _lLastSelectedItems = new List<Environment.SelectedItem>();
            if (viewport == null || viewport.Entities.Count == 0)
            {
                Root = null;
                return -1;
            }
            string sTitle = ViewportManager._viewportImport3D_FileName.FullFileName;
            Root = new TreeItem(sTitle != null ? Path.GetFileName(sTitle) : "", null, null);
            AddNodes(Root, viewport.Entities, viewport.Blocks, new HashSet<string>());
            return Root.All().Count() - 1;
        }

        /// <summary>Selects in the viewport the block reference of a tree node (it becomes the current block).</summary>
        public static void SelectEntity(TreeItem ti)
        {
            if (ti?.Entity == null)
            {
                return;
            }
            SetLastSelectedItems(new List<Environment.SelectedItem> { new Environment.SelectedItem(ti.GetParents(), ti.Entity) });
            ti.IsSelected = true;
            CurrentBlockName = ti.Title;
            PartDetectionTreeItem pdti = GetTreeItem(ti.Title);
            CurrentAliasName = pdti != null ? pdti.AliasName : ti.Title;
        }

        /// <summary>Clears the selected flag of every tree node.</summary>
        public static void ResetSelectState()
        {
            if (Root != null)
            {
                foreach (TreeItem ti in Root.All())
                {
                    ti.IsSelected = false;
                }
            }
        }

        /// <summary>Selects the nodes under root whose title is in the list, and their block references in the viewport.</summary>
        public static void SelectItems(TreeItem root, List<string> lTitles)
        {
            if (root == null)
            {
                return;
            }
            List<TreeItem> lNodes = root.All().Where(ti => ti.Entity != null && lTitles.Contains(ti.Title)).ToList();
            ResetSelectState();
            foreach (TreeItem ti in lNodes)
            {
                ti.IsSelected = true;
            }
            SetLastSelectedItems(lNodes.Select(ti => new Environment.SelectedItem(ti.GetParents(), ti.Entity)).ToList());
        }

        /// <summary>Selects the nodes under root titled sTitle.</summary>
        public static void SelectItems(TreeItem root, string sTitle)
        {
            SelectItems(root, new List<string> { sTitle });
        }

        /// <summary>Marks selected the tree node of a viewport item (the reference picked or its first parent); null clears.</summary>
        public static void SelectItem(Environment.SelectedItem item)
        {
            ResetSelectState();
            string sBlockName = BlockNameOf(item);
            if (Root == null || sBlockName == null)
            {
                return;
            }
            TreeItem ti = Root.All().FirstOrDefault(n => n.Title == sBlockName);
            if (ti != null)
            {
                ti.IsSelected = true;
            }
        }

        /// <summary>Selects the first placement of the detected part of block sBlockName.</summary>
        public static void SelectItemPartDetect(string sBlockName)
        {
            PartDetectionTreeItem pdti = GetTreeItem(sBlockName);
            if (pdti?.ParentItem != null)
            {
                ResetSelectState();
                SelectEntity(pdti.ParentItem);
            }
        }

        /// <summary>The leaf node after the selected one (before it for the last one, the first one when none is selected), or null.</summary>
        public static TreeItem GetNextItemTV()
        {
            if (Root == null)
            {
                return null;
            }
            List<TreeItem> leaves = Root.All().Where(ti => ti.Entity != null && ti.Items.Count == 0).ToList();
            int i = leaves.FindIndex(ti => ti.IsSelected);
            if (i < 0)
            {
                return leaves.FirstOrDefault();
            }
            return i + 1 < leaves.Count ? leaves[i + 1] : (i > 0 ? leaves[i - 1] : null);
        }

        /// <summary>Number of part nodes (leaves) of the tree; with bSelectedOnly only the selected ones.</summary>
        public static int GetNbBlocks(bool bSelectedOnly)
        {
            return Root == null ? 0 : Root.All().Count(ti => ti.Entity != null && ti.Items.Count == 0 && (!bSelectedOnly || ti.IsSelected));
        }

        /// <summary>Detected part of block sBlockName, or null.</summary>
        public static PartDetectionTreeItem GetTreeItem(string sBlockName)
        {
            return _PartDetection?.GetItem(sBlockName);
        }

        /// <summary>Raises PartDetectionChanged.</summary>
        public static void OnPartDetectionChanged()
        {
            PartDetectionChanged?.Invoke(_PartDetection?._lPartDetectionRoot);
        }

        /// <summary>Name proposed to save the selection: the current alias, else the selected block, else the file name.</summary>
        public static string GetCurrentSelectionName()
        {
            string sName = CurrentAliasName ?? BlockNameOf(_lLastSelectedItems.FirstOrDefault());
            if (sName == null)
            {
                string sFile = ViewportManager._viewportImport3D_FileName.FullFileName;
                sName = sFile == null ? "" : Path.GetFileNameWithoutExtension(sFile);
            }
            return sName;
        }

        /// <summary>Quantity of the current part and whether its main face carries the protective film (the part is turned over).</summary>
        public static void GetPartInformations(out int iQuantity, out bool bIntoOut)
        {
            PartDetectionTreeItem pdti = GetTreeItem(CurrentBlockName);
            iQuantity = pdti != null ? pdti.Quantity : ViewportManager.QuantityFromDesignViewport;
            PartStatistics stats = CurrentBlockName == null ? null : AIManager.GetStats(CurrentBlockName, false);
            bIntoOut = stats != null && stats._iProtectiveFilmOnMainBottomSurface == 1;
        }

        /// <summary>Removes a block, its references everywhere, its detected part and its identification.</summary>
        public static void DeleteBlock(string sBlockName, BlockKeyedCollection blocks, EntityList entities)
        {
            if (sBlockName == null)
            {
                return;
            }
            entities.RemoveAll(e => e is BlockReference br && br.BlockName == sBlockName);
            foreach (Block b in blocks)
            {
                b.Entities.RemoveAll(e => e is BlockReference br && br.BlockName == sBlockName);
            }
            blocks.Remove(sBlockName);
            _PartDetection?._lPartDetectionRoot.RemoveAll(p => p.PartName == sBlockName);
            AIManager.Remove(sBlockName);
            _lLastSelectedItems = _lLastSelectedItems.Where(s => BlockNameOf(s) != sBlockName).ToList();
            if (Root != null)
            {
                foreach (TreeItem ti in Root.All().ToList())
                {
                    ti.Items.RemoveAll(c => c.Title == sBlockName);
                }
            }
        }

        #endregion

        #region Conversion state

        /// <summary>Conversion state of the nodes of the current block: 1 converted, 2 failed.</summary>
        public static void SetConvertState(int iState)
        {
            if (Root != null && CurrentBlockName != null)
            {
                foreach (TreeItem ti in Root.All().Where(t => t.Title == CurrentBlockName))
                {
                    ti.ProcessState = iState;
                }
            }
        }

        /// <summary>Sets every node back to not converted.</summary>
        public static void ResetConvertState()
        {
            if (Root != null)
            {
                foreach (TreeItem ti in Root.All())
                {
                    ti.ProcessState = 0;
                }
            }
        }

        #endregion

        #region Conversion input

        /// <summary>
        /// Faces of the part to convert, placed in the scene: those of block sBlockName, else of the selected block(s) and
        /// of the selected entities that are in no block.
        /// Faces come from the identification of the part when there is one (same order as its statistics), else from
        /// the block's surfaces and Breps. Hidden (transparent) faces are left out unless bIncludeTransparents;
        /// bAllTransparents tells that faces were found but all were left out. box gets the box of the faces.
        /// </summary>
        public static void GetAllEntities(string sBlockName, double dTolerance, ref List<CustomEntity> lEntities, ref bool bAllTransparents,
            ref CustomBoundingBox box, bool bIncludeTransparents = true)
        {
            lEntities = new List<CustomEntity>();
            bAllTransparents = false;
            List<Environment.SelectedItem> lItems = _lLastSelectedItems;
            Model vp = _viewport;
            Model design = ProcSurfaceObjectList.SingleViewportLayout;
            if (sBlockName == null && design != null && design.Entities.Any(e => e.Selected))
            {
                // the faces a plane trim read back into the design viewport and selected there
                vp = design;
                lItems = design.Entities.Where(e => e.Selected).Select(e => new Environment.SelectedItem(null, e)).ToList();
            }
            List<string> lBlockNames = sBlockName != null ? new List<string> { sBlockName } :
                lItems.Select(BlockNameOf).Where(n => n != null).Distinct().ToList();
            if (vp == null)
            {
                return;
            }
            int iFound = 0;
            foreach (string sName in lBlockNames.Where(n => vp.Blocks.Contains(n)))
            {
                List<CustomEntity> lFaces;
                PartStatistics stats = AIManager.GetStats(sName, false);
                if (stats != null)
                {
                    lFaces = stats.GetTransformedEntities(sName, vp).Select(e => new CustomEntity(e)).ToList();
                }
                else
                {
                    BlockReference br = MathUtils.GetBlockReference(sName, vp.Entities, vp.Blocks);
                    Transformation t = br == null ? null : MathUtils.GetFullTransformation(br, vp.Entities.ToArray(), vp.Blocks, true);
                    lFaces = GetFaces(vp.Blocks[sName].Entities, t, vp.Blocks);
                }
                iFound += lFaces.Count;
                lEntities.AddRange(lFaces.Where(f => bIncludeTransparents || (f.IsVisible && f.Color.A > 0)));
            }
            if (sBlockName == null)
            {
                // entities selected outside any block (a model shown as read, without part blocks)
                foreach (Environment.SelectedItem si in lItems.Where(s => s.Item != null && BlockNameOf(s) == null))
                {
                    List<CustomEntity> lFaces = GetFaces(new[] { si.Item }, null, vp.Blocks);
                    iFound += lFaces.Count;
                    lEntities.AddRange(lFaces.Where(f => bIncludeTransparents || (f.IsVisible && f.Color.A > 0)));
                }
            }
            bAllTransparents = iFound > 0 && lEntities.Count == 0;
            box = lEntities.Count > 0 ? new CustomBoundingBox(lEntities, false, ViewportManager.Units, false) : null;
        }

        /// <summary>Faces (plane and cylinder surfaces, Brep faces) of entities, nested blocks included, moved by t (when not null).</summary>
        internal static List<CustomEntity> GetFaces(IEnumerable<Entity> entities, Transformation t, BlockKeyedCollection blocks)
        {
            List<CustomEntity> l = new List<CustomEntity>();
            List<Entity> lSurfaces = new List<Entity>();
            Collect(entities, t, lSurfaces, blocks);
            foreach (Entity e in lSurfaces)
            {
                IEnumerable<Surface> faces = e is Brep brep ? brep.ConvertToSurfaces() : new[] { e as Surface };
                foreach (Surface s in faces.Where(s => s != null))
                {
                    Surface p = s.Promote() ?? s;
                    p.Color = e.Color;
                    p.Visible = e.Visible;
                    CustomEntity ce = new CustomEntity(p, false, false, true, true);
                    if (ce.ExtEdges != null && (ce.IsPlanar || ce.IsCylindrical))
                    {
                        l.Add(ce);
                    }
                }
            }
            return l;
        }

        #endregion

        #region Private

        /// <summary>Block of a selected item: the reference picked, else its first parent.</summary>
        private static string BlockNameOf(Environment.SelectedItem si)
        {
            if (si?.Item is BlockReference br)
            {
                return br.BlockName;
            }
            return si != null && si.Parents.Count > 0 ? si.Parents.First().BlockName : null;
        }

        private static void AddNodes(TreeItem parent, IEnumerable<Entity> entities, BlockKeyedCollection blocks, HashSet<string> path)
        {
            foreach (BlockReference br in entities.OfType<BlockReference>())
            {
                if (path.Contains(br.BlockName) || br.LayerName == ViewportManager._sWeldingLayerName)
                {
                    continue;
                }
                TreeItem ti = new TreeItem(br.BlockName, br, parent);
                parent.Items.Add(ti);
                if (blocks.Contains(br.BlockName))
                {
                    path.Add(br.BlockName);
                    AddNodes(ti, blocks[br.BlockName].Entities, blocks, path);
                    path.Remove(br.BlockName);
                }
            }
        }

        /// <summary>Copies of the geometric entities (nested references expanded) moved by t.</summary>
        private static void Collect(IEnumerable<Entity> entities, Transformation t, List<Entity> lOut, BlockKeyedCollection blocks)
        {
            foreach (Entity e in entities)
            {
                if (e is BlockReference br)
                {
                    if (blocks.Contains(br.BlockName))
                    {
                        Transformation tr = br.Transformation ?? new Transformation(1.0);
                        Collect(blocks[br.BlockName].Entities, t == null ? tr : t * tr, lOut, blocks);
                    }
                    continue;
                }
                Entity c = e.Clone() as Entity;
                if (t != null && !t.IsIdentity())
                {
                    c.TransformBy(t);
                }
                lOut.Add(c);
            }
        }

        #endregion
    }
}
