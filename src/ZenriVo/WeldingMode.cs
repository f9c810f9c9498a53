using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using Environment = devDept.Eyeshot.Environment;

namespace ZenriVo
{
    /// <summary>
    /// Welding mode of the Object Selection tab: a click on a face of a part, then a click on a face of another part,
    /// welds them where they touch (a Shift click on a part searches its welds with every other part in the background).
    /// The welds are kept in AIManager.Welding and drawn as beads on the welding layer, one block per weld.
    /// </summary>
    public class WeldingMode
    {
        #region Members

        // status bar messages (resource keys)
        private const string MSG_FIRST_FACE = "UserInfoWelding0";
        private const string MSG_SECOND_FACE = "UserInfoWelding1";
        private const string MSG_WELDED = "UserInfoWelding2";
        private const string MSG_NO_CONTACT = "UserInfoWelding3";

        private readonly ObjectSelectionViewport _viewport;
        /// <summary>
        /// The filter and assembly modes in effect before the mode starts; Exit puts them back.
        /// </summary>
        private readonly selectionFilterType _eSavedFilterMode;
        private readonly Environment.assemblySelectionType _eSavedAssemblyMode;
        private WeldingfaceSelection _wfsFirst;

        #endregion

        #region Constructor

        /// <summary>Starts the mode on the viewport: faces of the parts become pickable.</summary>
        public WeldingMode(ObjectSelectionViewport viewport)
        {
            _viewport = viewport;
            _eSavedFilterMode = viewport.SelectionFilterMode;
            _eSavedAssemblyMode = viewport.AssemblySelectionMode;
            // Face picking lets FaceUnderMouse get a SelectedFace with its face index. Leaf
            // picking lets it reach the parts inside assemblies.
            viewport.SelectionFilterMode = selectionFilterType.FaceEdges;
            viewport.AssemblySelectionMode = Environment.assemblySelectionType.Leaf;
            // AddWeldings puts the weld references on this layer, and the picking code uses the
            // layer name to tell welds from parts.
            if (!viewport.Layers.Contains(ViewportManager._sWeldingLayerName))
            {
                viewport.Layers.Add(ViewportManager._sWeldingLayerName);
            }
            _wfsFirst = null;
        }

        #endregion

        #region Mouse and selection

        /// <summary>Takes the face under the mouse as first or second face; returns the status message key.</summary>
        public string MouseDown(MouseEventArgs e)
        {
            // Other buttons leave the first face as it is.
            if (e.Button != MouseButtons.Left)
            {
                return "";
            }
            WeldingfaceSelection wfs = FaceUnderMouse(e.Location);
            // A click on nothing changes nothing and repeats the prompt for the face still
            // awaited.
            if (wfs == null)
            {
                return _wfsFirst == null ? MSG_FIRST_FACE : MSG_SECOND_FACE;
            }
            // Shift drops any first face and starts the background search from this face. Its
            // results come back through WorkCompletedSemiAuto.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                ResetSelection();
                ViewportManager.StartWork(_viewport, new WeldingProcessSemiAuto(_viewport, wfs));
                return MSG_FIRST_FACE;
            }
            // A second face on the same part (same BlockName) replaces the first face, so a part
            // is never welded to itself.
            if (_wfsFirst == null || _wfsFirst._parent.BlockName == wfs._parent.BlockName)
            {
                ResetSelection();
                _wfsFirst = wfs;
                _wfsFirst._solid.Selected = true;
                _viewport.Invalidate();
                return MSG_SECOND_FACE;
            }
            // Built before ResetSelection, which clears _wfsFirst.
            WeldingObjectsPair wop = new WeldingObjectsPair(_wfsFirst, wfs, _viewport, WeldingCreationType.SEMIAUTO);
            ResetSelection();
            // No contact curves means there is nothing to weld.
            if (wop.WeldingCurves.Count == 0)
            {
                return MSG_NO_CONTACT;
            }
            // False when AIManager.AddWelding accepts no pair; the mode then asks for a first face
            // again.
            return AddWeldings(new List<WeldingObjectsPair> { wop }) ? MSG_WELDED : MSG_FIRST_FACE;
        }

        /// <summary>
        /// Follows the viewport selection: a picked weld (to delete it) drops the first face, otherwise only the solid of
        /// the first face stays highlighted.
        /// </summary>
        public void SelectionChanged(object sender, EventArgs e)
        {
            Environment.SelectionChangedEventArgs ea = e as Environment.SelectionChangedEventArgs;
            // A picked weld stays selected so it can be deleted. Clearing the selection here would
            // drop it.
            if (ea != null && ea.AddedItems.Any(i => i.Item != null && i.Item.LayerName == ViewportManager._sWeldingLayerName))
            {
                _wfsFirst = null;
                return;
            }
            // Whatever else was picked is unselected, so only the first face's solid stays
            // highlighted.
            _viewport.Entities.ClearSelection();
            if (_wfsFirst != null)
            {
                _wfsFirst._solid.Selected = true;
            }
            _viewport.Invalidate();
        }

        /// <summary>Forgets the first face.</summary>
        public void ResetSelection()
        {
            if (_wfsFirst != null)
            {
                _wfsFirst._solid.Selected = false;
                _wfsFirst = null;
                _viewport.Invalidate();
            }
        }

        /// <summary>Ends the mode: the viewport picks as before.</summary>
        public void Exit()
        {
            ResetSelection();
            // Restores the modes saved by the constructor.
            _viewport.SelectionFilterMode = _eSavedFilterMode;
            _viewport.AssemblySelectionMode = _eSavedAssemblyMode;
            _viewport.Invalidate();
        }

        #endregion

        #region Welds

        /// <summary>Keeps and draws the welds found by the background search.</summary>
        public void WorkCompletedSemiAuto(List<WeldingObjectsPair> lwop)
        {
            // A null list adds nothing.
            if (lwop != null)
            {
                AddWeldings(lwop);
            }
        }

        private WeldingfaceSelection FaceUnderMouse(Point location)
        {
            // only the nearest item: a click on a weld picks no face
            Environment.SelectedItem item = _viewport.GetAllItemsUnderMouseCursor(location, true).FirstOrDefault();
            // Beads on the welding layer are never taken as faces. Last() needs at least one
            // parent.
            if (item is Environment.SelectedFace face && face.Item is Brep brep
                && brep.LayerName != ViewportManager._sWeldingLayerName && face.Parents.Count > 0)
            {
                return new WeldingfaceSelection(brep, face.Parents.Last(), face.Index);
            }
            return null;
        }

        private bool AddWeldings(List<WeldingObjectsPair> lwop)
        {
            bool bAdded = false;
            // AIManager.AddWelding registers each pair as it is enumerated, and only the pairs it
            // accepts get drawn.
            foreach (WeldingObjectsPair wop in lwop.Where(w => AIManager.AddWelding(w)))
            {
                string sBlockName = wop.GetWeldingBlockName();
                Block block = _viewport.Blocks[sBlockName];
                // One block and one orange-red reference per weld block name. Later pairs with the
                // same name add their parts to the existing block without a second reference.
                if (block == null)
                {
                    block = new Block(sBlockName);
                    _viewport.Blocks.Add(block);
                    _viewport.Entities.Add(new BlockReference(sBlockName), ViewportManager._sWeldingLayerName, Color.OrangeRed);
                }
                block.Entities.AddRange(wop.WeldingParts);
                bAdded = true;
            }
            // The save and the detection update run once per batch, and only when something was
            // added.
            if (bAdded)
            {
                AutoQLUSaveManger.AutoSave();
                ObjectSelection._PartDetection?.UpdateWelding(_viewport);
                _viewport.Invalidate();
            }
            return bAdded;
        }

        #endregion
    }
}
