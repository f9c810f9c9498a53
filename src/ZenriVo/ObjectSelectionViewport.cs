/*
 * An Eyeshot model used for picking objects: it draws an overlay with a dashed bounding box and a
 * centred hint text, and turns a selection into entity, layer and block sets ready for export.
 * Both GetSelection overloads fall back to the whole model when nothing is picked. Otherwise they
 * feed each picked entity into GetSelectionSub and then register the layer names the result uses.
 * GetSelectionSub works in one of two modes: assembly mode keeps the block structure under one
 * generated main block, while fabrication mode flattens references into entities moved to world
 * coordinates. The box it draws is read from the shared ViewportManager._BoundingBox, which the
 * constructor clears.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using UnfoldFileFormat;
using WinControl = System.Windows.Forms.Control;

namespace ZenriVo
{
    public class ObjectSelectionViewport : Model
    {
        /// <summary>
        /// Starts at 0.001 in the constructor; it is only read and written through DTolerance.
        /// </summary>
        double dTolerance;
        /// <summary>
        /// Starts as Front; it is only stored and returned through CurrentView.
        /// </summary>
        viewType _currentView;
        /// <summary>
        /// When true, DrawInformation paints TextInformation in the centre of the viewport on every
        /// overlay pass.
        /// </summary>
        private bool _bEnableDrawInformation;
        private string _sTextInformation;
        public bool EnableDrawInformation
        {
            get { return _bEnableDrawInformation; }
            set { _bEnableDrawInformation = value; }
        }
        public string TextInformation
        {
            get { return _sTextInformation; }
            // Stores the text with its middle space turned into a line break, so the centred hint
            // wraps onto two lines. The middle is the space at position count/2 in the list of
            // space indexes: for "Select a part" the spaces sit at 6 and 8, 2/2 = 1 picks index 8,
            // giving "Select a" and "part". Text without spaces is stored unchanged; null or empty
            // becomes the empty string.
            set
            {
                if (value != null && value.Count() > 0)
                {
                    List<int> list_spaceIndexes = new List<int>();
                    for (int i = 0; (i < value.Length); i++)
                    {
                        if (value[i] == ' ')
                        {
                            list_spaceIndexes.Add(i);
                        }
                    }

                    char[] c = value.ToCharArray();
                    if (list_spaceIndexes.Count > 0)
                    {
                        // With a single space, count/2 is 0, so that one space is the one
                        // replaced.
                        c[list_spaceIndexes[(list_spaceIndexes.Count / 2)]] = '\n';
                    }
                    _sTextInformation = new string(c);
                }
                else
                {
                    _sTextInformation = "";
                }
            }
        }
        public double DTolerance
        {
            get
            {
                return dTolerance;
            }
            set
            {
                dTolerance = value;
            }
        }
        /// <summary>
        /// Sets up the default layer, the units shared through ViewportManager and the custom
        /// "fPattern" dash pattern; Reset later restores the same layer and line type.
        /// </summary>
        public ObjectSelectionViewport()
        {
            Layers.Add("main_layer");
            this.CurrentBlock.Units = ViewportManager.Units;
            this.dTolerance = 0.001;
            _currentView = viewType.Front;
            // DXF-style pattern: positive entries are dash lengths, negative entries are gaps.
            LineTypes.Add("fPattern", new float[] { 0.75F, -0.125F, 0.125F, -0.125F });
            _bEnableDrawInformation = true;
            _sTextInformation = "";
            // Clears the shared bounding box so that DrawBoundingBox draws nothing until a new box
            // is set.
            ViewportManager._BoundingBox = null;
        }
        ~ObjectSelectionViewport() { }
        /// <summary>
        /// Overlay order: the dashed bounding box first, then the hint text, then the base overlay
        /// drawing.
        /// </summary>
        protected override void DrawOverlay(devDept.Eyeshot.Environment.DrawSceneParams myParams)
        {
            DrawBoundingBox();
            DrawInformation();
            base.DrawOverlay(myParams);
        }
        private void DrawInformation()
        {
            if (_bEnableDrawInformation)
            {
                // A new 20-point italic Arial font is built on each call; the grey colour is half
                // transparent (alpha 128).
                System.Drawing.Font myFont = new System.Drawing.Font("Arial", 20, FontStyle.Italic);
                // Half the width and height with MiddleCenter alignment centre the text in the
                // control.
                base.DrawText(Width / 2, Height / 2, _sTextInformation, myFont, Color.FromArgb(128, 128, 128, 128), ContentAlignment.MiddleCenter);
            }
        }
        private void DrawBoundingBox()
        {
            // Nothing is drawn unless the shared box exists and has an edge list.
            if (ViewportManager._BoundingBox != null && ViewportManager._BoundingBox._lEdges != null)
            {

                // Black at alpha 128, drawn with a stipple pattern so the outline is dashed.
                OpenGL.gl.Color4ub(0, 0, 0, 128);
                OpenGL.gl.LineWidth(1);
                OpenGL.gl.LineStipple(1, 0x00FF);
                // Stippling is enabled only for this batch of lines and is switched off again
                // after End so that it does not affect later drawing.
                OpenGL.gl.Enable((uint)OpenGL.EnableCap.LineStipple);
                OpenGL.gl.Begin(OpenGL.BeginMode.Lines);

                // Each edge is projected with WorldToScreen and sent as a 2D vertex pair, because
                // the lines are drawn in screen coordinates.
                foreach (Segment3D segment in ViewportManager._BoundingBox._lEdges)
                {
                    Point3D pointScreen0 = WorldToScreen(segment.P0);
                    Point3D pointScreen1 = WorldToScreen(segment.P1);
                    OpenGL.gl.Vertex2d(pointScreen0.X, pointScreen0.Y);
                    OpenGL.gl.Vertex2d(pointScreen1.X, pointScreen1.Y);
                }
                OpenGL.gl.End();
                OpenGL.gl.Disable((uint)OpenGL.EnableCap.LineStipple);

                // The label is anchored at the screen position of the midpoint between _pA and
                // _pB.
                Point2D pointScreenText = WorldToScreen(new Segment3D(ViewportManager._BoundingBox._pA, ViewportManager._BoundingBox._pB).MidPoint);
                int iDecalSize = 12;
                System.Drawing.Font myFont = new System.Drawing.Font("Arial", iDecalSize, FontStyle.Italic);
                // The label is offset by the font size (12) on both axes, so a midpoint at (400,
                // 300) puts the label centre at (412, 312).
                DrawText((int)pointScreenText.X + iDecalSize, (int)pointScreenText.Y + iDecalSize, ViewportManager._BoundingBox._sText, myFont, Color.FromArgb(255, 0, 0, 0), ContentAlignment.MiddleCenter);
            }
        }
        public viewType CurrentView
        {
            set
            {
                _currentView = value;
            }
            get { return _currentView; }
        }
        /// <summary>
        /// Empties the model: entities, blocks (through ViewportManager.ClearBlocks), layers and
        /// line types. It then puts back the "main_layer" layer and the "fPattern" line type, as
        /// the constructor does, and repaints.
        /// </summary>
        public void Reset()
        {
            Entities.Clear();
            ViewportManager.ClearBlocks(this);
            Layers.Clear();
            LineTypes.Clear();

            Layers.Add("main_layer");
            LineTypes.Add("fPattern", new float[] { 0.75F, -0.125F, 0.125F, -0.125F });

            Invalidate();
        }
        /// <summary>
        /// Builds the entity, layer and block sets for exporting the picked items. With a null or
        /// empty list, the out values are the model's own Entities, Layers and Blocks collections,
        /// not copies. Otherwise each item is marked Selected and routed to GetSelectionSub: block
        /// references go directly, and other items go through the first entry of their Parents.
        /// Items that fit neither case are left out. bSolidExport also switches on assembly mode.
        /// </summary>
        public void GetSelection(System.Collections.Generic.List<devDept.Eyeshot.Environment.SelectedItem> lSelectedItems, out IList<Entity> entList, out LayerKeyedCollection layerList, out BlockKeyedCollection blockDict, bool bSolidExport)
        {
            bool bAssemblyMode = bSolidExport;

            entList = new List<Entity>();
            layerList = new LayerKeyedCollection();
            blockDict = new BlockKeyedCollection();
            if (lSelectedItems == null || lSelectedItems.Count == 0)
            {
                entList = Entities;
                layerList = Layers;
                blockDict = Blocks;
            }
            else
            {
                foreach (SelectedItem selectedItemBase in lSelectedItems)
                {
                    selectedItemBase.Item.Selected = true;
                    // The match is on the exact runtime type name, so a subclass of BlockReference
                    // falls through to the Parents branch.
                    if (selectedItemBase.Item.GetType().Name == "BlockReference")
                    {
                        Entity blockReference = selectedItemBase.Item as Entity;
                        GetSelectionSub(blockReference, ref entList, ref blockDict, null, bAssemblyMode, bSolidExport);
                    }
                    else if (selectedItemBase.Parents != null && selectedItemBase.Parents.Count > 0)
                    {
                        // An entity picked inside a block is resolved to the reference at index 0
                        // of its Parents, so the whole referenced block is exported rather than
                        // the single entity.
                        BlockReference blockReference = selectedItemBase.Parents.ElementAt(0);
                        GetSelectionSub(blockReference, ref entList, ref blockDict, null, bAssemblyMode, bSolidExport);
                    }
                }
            }

            // Registers each layer name used by the collected entities. In assembly mode entList
            // holds only the generated main reference, so only that reference's layer is added.
            foreach (Entity ent in entList)
            {
                if (!layerList.Contains(ent.LayerName))
                {
                    layerList.Add(ent.LayerName);
                }
            }
        }
        /// <summary>
        /// Sélection via pdti
        /// </summary>
        /// <param name="pdti"></param>
        /// <param name="entList"></param>
        /// <param name="layerList"></param>
        /// <param name="blockDict"></param>
        /// <param name="bSolidExport"></param>
        public void GetSelection(PartDetectionTreeItem pdti, out IList<Entity> entList, out LayerKeyedCollection layerList, out BlockKeyedCollection blockDict, bool bSolidExport)
        {
            // Same flow as the list overload, but for a detection tree item. A null item yields
            // the model's own collections, an item without an Entity yields empty ones, and
            // otherwise the item's entity goes through GetSelectionSub.
            bool bAssemblyMode = bSolidExport;
            entList = new List<Entity>();
            layerList = new LayerKeyedCollection();
            blockDict = new BlockKeyedCollection();
            if (null == pdti)
            {
                entList = Entities;
                layerList = Layers;
                blockDict = Blocks;
            }
            else
            {
                if (null != pdti.Entity)
                {
                    GetSelectionSub(pdti.Entity, ref entList, ref blockDict, null, bAssemblyMode, bSolidExport);
                }
            }

            foreach (Entity ent in entList)
            {
                if (!layerList.Contains(ent.LayerName))
                {
                    layerList.Add(ent.LayerName);
                }
            }
        }
        /// <summary>
        /// Recursive collector. Assembly mode handles only block references whose block exists in
        /// Blocks. It gathers the referenced block and all its nested sub-blocks into blockDict and
        /// places one reference per call inside a generated main block; all other entities are
        /// ignored. Fabrication mode walks references down to leaf entities, moves each one into
        /// world coordinates with the reference's full transformation and appends it to entList. In
        /// that mode solids are split into surfaces unless bSolidExport is set.
        /// </summary>
        private void GetSelectionSub(Entity currentEntity, ref IList<Entity> entList, ref BlockKeyedCollection blockDict, Transformation trans, bool bAssemblyMode, bool bSolidExport)
        {
            if (null != currentEntity)
            {
                if (bAssemblyMode)
                {
                    // mode selection assemblage : on traite csq BlockReference exclusivement et on concerve la structure des blocs
                    if ("BlockReference" == currentEntity.GetType().Name)
                    {
                        BlockReference blockReference = currentEntity as BlockReference;
                        // The reference is rebuilt with the full transformation from
                        // MathUtils.GetFullTransformation, so a nested reference is placed as it
                        // appears in the model.
                        blockReference = new BlockReference(MathUtils.GetFullTransformation(blockReference, Entities.ToArray(), Blocks, true), blockReference.BlockName); // placé aussi par les références au-dessus
                        if (Blocks.Contains(blockReference.BlockName))
                        {
                            Block block;
                            // A scaled reference gets a cloned block whose entities carry the
                            // whole transformation, and the reference is reset to an untransformed
                            // one. The placement is then baked into the geometry instead of being
                            // a scaled instance.
                            if (blockReference.Transformation.IsScaled)
                            {
                                block = Blocks[blockReference.BlockName].Clone() as Block; // aggrandir par le ScaleFactor
                                foreach (Entity ent in block.Entities)
                                {
                                    ent.TransformBy(blockReference.Transformation);
                                }
                                blockReference = new BlockReference(blockReference.BlockName); // le bloc copié est déjà placé
                            }
                            else
                            {
                                block = Blocks[blockReference.BlockName];
                            }

                            // Only the first processed reference sets up the output, detected by
                            // both collections still being empty.
                            if (0 == entList.Count && 0 == blockDict.Count) // premier élément traité
                            {
                                // iterer dans les entités du block pour detecter le type
                                bool bFoundNonBlockRef = false;
                                foreach (Entity ent in block.Entities)
                                {
                                    if ("BlockReference" != ent.GetType().Name)
                                    {
                                        bFoundNonBlockRef = true;
                                        break;
                                    }
                                }
                                // A block holding any non-reference entity is treated as a part.
                                // With bSolidExport, its loose geometry (everything except
                                // references and Brep solids) is merged into one Brep through
                                // CustomSolid3D.
                                if (bFoundNonBlockRef) // cas d'un part unique ou des configurations solides
                                {
                                    List<Entity> entBlockList = new List<Entity>();
                                    List<Entity> nonBlockRefEntities = new List<Entity>();
                                    if (bSolidExport)
                                    {
                                        foreach (Entity ent in block.Entities)
                                        {
                                            if ("BlockReference" == ent.GetType().Name || "Brep" == ent.GetType().Name)
                                            {
                                                nonBlockRefEntities.Add(ent);
                                            }
                                            else
                                            {
                                                entBlockList.Add(ent);
                                            }
                                        }
                                    }
                                    // merge non blockref entities in a solid
                                    if (0 < entBlockList.Count)
                                    {
                                        CustomSolid3D customSolid = new CustomSolid3D(entBlockList, this);
                                        Brep solid = customSolid.CreateBrep();
                                        if (null != solid)
                                        {
                                            nonBlockRefEntities.Add(solid);
                                        }
                                        // The block is cloned before its entity list is replaced,
                                        // so the definition in Blocks keeps its entities. The
                                        // clone holds the kept references and solids plus the
                                        // merged Brep, or no merged geometry if CreateBrep
                                        // returned null.
                                        block = block.Clone() as Block;
                                        block.Entities.Clear();
                                        block.Entities.AddRange(nonBlockRefEntities);
                                    }
                                }
                                // The main block is named after the first reference's block, so
                                // "Frame" gives "Frame_main". It is added first, which makes
                                // blockDict.First() this block, and entList ends up holding only
                                // its reference.
                                BlockReference br_main = new BlockReference(blockReference.BlockName + "_main");
                                Block blockMain = new Block(br_main.BlockName);
                                blockMain.Units = ViewportManager.Units;
                                blockDict.Add(blockMain);
                                entList.Add(br_main);
                            }
                            // collecter l'ensemble des sous-blocks
                            if (!blockDict.Contains(blockReference.BlockName))
                            {
                                // Each block name enters blockDict only once.
                                blockDict.Add(block);
                            }
                            // blockDict.Count is read again on each pass, so blocks added inside
                            // the loop are scanned too and sub-blocks are gathered at every
                            // nesting depth. Names missing from Blocks are skipped.
                            for (int i = 0; i < blockDict.Count; i++)
                            {
                                foreach (BlockReference subReference in blockDict[i].Entities.OfType<BlockReference>())
                                {
                                    if (Blocks.Contains(subReference.BlockName) && !blockDict.Contains(subReference.BlockName))
                                    {
                                        blockDict.Add(Blocks[subReference.BlockName]); // les sous-blocks des parts éclatés
                                    }
                                }
                            }
                            // The placed reference becomes an instance inside the main block, and
                            // the method returns without recursing.
                            blockDict.First().Entities.Add(blockReference);
                            return;
                        }
                        // else ne rien faire pour les BlockReference hors bloc
                    }
                }
                else // mode fabrication
                {
                    if ("BlockReference" == currentEntity.GetType().Name)
                    {
                        BlockReference blockReference = currentEntity as BlockReference;
                        // The passed-in trans is replaced by this reference's full transformation,
                        // which the recursive calls apply to each entity of its block. A nested
                        // reference computes its own transformation the same way.
                        trans = MathUtils.GetFullTransformation(blockReference, Entities.ToArray(), Blocks, true);
                        if (Blocks.Contains(blockReference.BlockName))
                        {
                            Block block = Blocks[blockReference.BlockName];
                            foreach (Entity ent in block.Entities)
                            {
                                GetSelectionSub(ent, ref entList, ref blockDict, trans, bAssemblyMode, bSolidExport);
                            }
                        }
                    }
                    else
                    {
                        // remise dans le repere global
                        if (trans != null)
                        {
                            // Moves the entity into world coordinates; an entity reached without a
                            // reference keeps its coordinates.
                            currentEntity.TransformBy(trans);
                        }

                        // gestion des solides
                        if ("Brep" == currentEntity.GetType().Name && !bSolidExport)
                        {
                            Brep brep = (Brep)currentEntity;
                            // Without solid export, a Brep is replaced by its surfaces. If the
                            // conversion yields null or no surfaces, nothing is added for that
                            // Brep.
                            Surface[] surfArray = brep.ConvertToSurfaces(0);
                            if (null != surfArray && surfArray.Count() > 0)
                            {
                                foreach (Surface surf in surfArray.ToList())
                                {
                                    entList.Add(surf);
                                }
                            }
                        }
                        else
                        {
                            entList.Add(currentEntity);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ecriture du fichier 2D DWG projeté
        /// </summary>
        /// <param name="fileName"></param>
        public void WriteDWG2DProjection(string fileName)
        {
            // Builds a hidden-line projection of this model written to fileName as a 2010-format
            // DWG and hands it to ViewportManager.StartWork together with this model.
            devDept.Eyeshot.HiddenLinesViewOnFileAutodesk hlvw = new devDept.Eyeshot.HiddenLinesViewOnFileAutodesk(new devDept.Eyeshot.HiddenLinesViewSettings(this), fileName, devDept.Eyeshot.Translators.WriteAutodesk.versionType.v2010, true);
            ViewportManager.StartWork(this, hlvw);
        }
        /// <summary>
        /// Renvoie la taille du Cube de vue
        /// </summary>
        /// <returns></returns>
        public Rectangle GetViewCubeArea()
        {
            // Returns the screen rectangle of the default view cube icon in the active viewport.
            return devDept.Eyeshot.ViewCubeIcon.GetDefaultViewCubeIcon().GetBounds(ActiveViewport);
        }
    }
}
