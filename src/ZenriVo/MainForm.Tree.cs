using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;

namespace ZenriVo
{
    /// <summary>
    /// Tree of the parts in the Object Selection tab: shown when the screen asks (SetTreeViewAndTitleVisibility), filled
    /// from its tree (ObjectSelectionTreeChanged); the item the user picks selects its part, and the tree follows the
    /// viewport selection and the next item after a delete.
    /// </summary>
    public partial class MainForm
    {
        #region Fields

        /// <summary>Tree of the parts of the imported model.</summary>
        public TreeView treeViewObjects;

        /// <summary>
        /// Set while the tree is changed from code, so AfterSelect does not select the part again
        /// in the screen.
        /// </summary>
        private bool _bTreeUpdating;

        #endregion

        #region Object tree

        private void CreateObjectTree()
        {
            UCFObjectSelection os = this.ucfObjectSelection;
            // HideSelection off keeps the selected node highlighted while the viewport has the
            // focus.
            this.treeViewObjects = new TreeView { Name = "treeViewObjects", Dock = DockStyle.Left, Width = 200, HideSelection = false, Visible = false };
            this.tabPageObjectSelection.Controls.Add(this.treeViewObjects);
            // Index 1 in the page's z-order decides where the tree docks relative to the other
            // docked controls of the page.
            this.tabPageObjectSelection.Controls.SetChildIndex(this.treeViewObjects, 1);
            this.treeViewObjects.AfterSelect += (s, e) => SelectPart(e.Node);
            os.SetTreeViewAndTitleVisibility += e => this.treeViewObjects.Visible = e.visibility;
            os.ObjectSelectionTreeChanged += root => FillObjectTree(root);
            // Picks the first node, in tree order, whose text is contained in the value, so "Part"
            // also matches "Part1". With no match, the selection is cleared.
            os.ViewportSelectionChanged += e => SelectTreeNode(TreeNodes(this.treeViewObjects.Nodes).FirstOrDefault(n => e._sValue.Contains(n.Text)));
            os.PartDetectionNextItemAfterDeleteChanged += (s, e) => SelectNextAfterDelete();
        }

        /// <summary>
        /// Rebuilds the tree from root (the block tree of ObjectSelection), its selected item selected.
        /// </summary>
        private void FillObjectTree(TreeItem root)
        {
            // Reset to false by SelectTreeNode below.
            _bTreeUpdating = true;
            this.treeViewObjects.BeginUpdate();
            this.treeViewObjects.Nodes.Clear();
            // A null root leaves the tree empty and no node selected.
            if (root != null)
            {
                this.treeViewObjects.Nodes.Add(NewTreeNode(root));
                this.treeViewObjects.ExpandAll();
            }
            this.treeViewObjects.EndUpdate();
            // Every node has a TreeItem tag from NewTreeNode, so the cast holds.
            SelectTreeNode(TreeNodes(this.treeViewObjects.Nodes).FirstOrDefault(n => ((TreeItem)n.Tag).IsSelected));
        }

        private static TreeNode NewTreeNode(TreeItem ti)
        {
            TreeNode node = new TreeNode(ti.Title) { Tag = ti };
            node.Nodes.AddRange(ti.Items.Select(NewTreeNode).ToArray());
            return node;
        }

        /// <summary>
        /// Depth first, parent before children: A, A.1, A.1.a, A.2, B.
        /// </summary>
        private static IEnumerable<TreeNode> TreeNodes(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(TreeNodes(n.Nodes)));
        }

        /// <summary>
        /// Selects a node in the tree only, as the screen's selection already is.
        /// </summary>
        private void SelectTreeNode(TreeNode node)
        {
            _bTreeUpdating = true;
            this.treeViewObjects.SelectedNode = node;
            _bTreeUpdating = false;
        }

        /// <summary>
        /// The user picked a node: its part is selected through ObjectSelection.SelectEntity (as BatchMode does) and the
        /// scene shown again.
        /// </summary>
        private void SelectPart(TreeNode node)
        {
            TreeItem ti = (TreeItem)node?.Tag;
            // Nodes without an entity, such as grouping nodes, select nothing.
            if (!_bTreeUpdating && ti?.Entity != null)
            {
                // The reset comes first, so only the picked part stays selected.
                ObjectSelection.ResetSelectState();
                ObjectSelection.SelectEntity(ti);
                if (this.ucfObjectSelection.EditGeometryMode)
                {
                    this.ucfObjectSelection.EditGeometryMode = true; // the pending move of the part held is cancelled (as Move parts off does); the part picked is to be right-clicked
                }
                this.ucfObjectSelection.DisplayBlocks();
                this.ucfObjectSelection.vObjectSelectionViewport.Invalidate();
            }
        }

        /// <summary>
        /// The selected part was deleted (part detection mode): the tree is rebuilt and the item after it (before it
        /// for the last one) is picked.
        /// </summary>
        private void SelectNextAfterDelete()
        {
            TreeNode deleted = this.treeViewObjects.SelectedNode;
            // Taken before the rebuild, which clears the tree and makes new nodes. The item is
            // kept, not the node, and matched by reference below.
            object next = (deleted?.NextNode ?? deleted?.PrevNode)?.Tag;
            FillObjectTree(ObjectSelection.Root);
            // With no sibling, next is null and no node matches, as every node has a tag;
            // SelectPart then does nothing.
            TreeNode node = TreeNodes(this.treeViewObjects.Nodes).FirstOrDefault(n => n.Tag == next);
            // The guard keeps AfterSelect quiet; SelectPart then selects the part once, on
            // purpose.
            SelectTreeNode(node);
            SelectPart(node);
        }

        #endregion
    }
}
