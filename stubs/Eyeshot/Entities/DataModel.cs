// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    #region Enums

    /// <summary>
    /// Length unit of a drawing or block.
    /// </summary>
    public enum linearUnitsType
    {
        /// <summary>No unit.</summary>
        Unitless,
        /// <summary>Millimetres.</summary>
        Millimeters,
        /// <summary>Centimetres.</summary>
        Centimeters,
        /// <summary>Metres.</summary>
        Meters,
        /// <summary>Kilometres.</summary>
        Kilometers,
        /// <summary>Inches.</summary>
        Inches,
        /// <summary>Feet.</summary>
        Feet,
        /// <summary>Miles.</summary>
        Miles
    }

    /// <summary>
    /// A file format (only named by an alias of the callers).
    /// </summary>
    public enum FileFormat
    {
    }

    #endregion

    #region Block

    /// <summary>
    /// A named group of entities, placed in the scene by block references.
    /// </summary>
    public partial class Block
    {
        /// <summary>Creates an empty block.</summary>
        public Block(string name) : this(name, new Point3D())
        {
        }

        /// <summary>Creates an empty block whose base point (mapped to the insertion point of its references) is basePoint.</summary>
        public Block(string name, Point3D basePoint)
        {
            Name = name;
            BasePoint = (Point3D)basePoint.Clone();
            Entities = new EntityList();
        }

        /// <summary>Block name (the key in a BlockKeyedCollection).</summary>
        public string Name { get; set; }

        /// <summary>Base point of the block.</summary>
        public Point3D BasePoint { get; set; }

        /// <summary>Length unit of the block's entities.</summary>
        public linearUnitsType Units { get; set; } = linearUnitsType.Millimeters;

        /// <summary>The block's entities.</summary>
        public EntityList Entities { get; private set; }

        /// <summary>Deep copy (entities cloned).</summary>
        public object Clone()
        {
            Block b = (Block)MemberwiseClone();
            b.BasePoint = (Point3D)BasePoint.Clone();
            b.Entities = new EntityList();
            foreach (Entity e in Entities)
            {
                b.Entities.Add((Entity)e.Clone());
            }
            return b;
        }
    }

    #endregion

    #region Layer

    /// <summary>
    /// A layer: a name with a colour and a visibility shared by its entities.
    /// </summary>
    public partial class Layer
    {
        /// <summary>Creates a visible black layer.</summary>
        public Layer(string name)
        {
            Name = name;
        }

        /// <summary>Layer name.</summary>
        public string Name { get; set; }

        /// <summary>Colour of the entities drawn byLayer.</summary>
        public Color Color { get; set; } = Color.Black;

        /// <summary>Whether the layer's entities are shown.</summary>
        public bool Visible { get; set; } = true;
    }

    #endregion

    #region Collections

    /// <summary>
    /// A list of entities with the scene helpers the callers use (add on a layer, bounding box, explode).
    /// </summary>
    public partial class EntityList : List<Entity>
    {
        /// <summary>Blocks used to expand block references (the owning control's); may be null.</summary>
        internal BlockKeyedCollection Blocks { get; set; }

        #region Add

        /// <summary>Adds the entity on the given layer.</summary>
        public void Add(Entity entity, string layerName)
        {
            entity.LayerName = layerName;
            Add(entity);
        }

        /// <summary>Adds the entity on the given layer with its own colour.</summary>
        public void Add(Entity entity, string layerName, Color color)
        {
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
            Add(entity, layerName);
        }

        /// <summary>Adds the entity with its own colour.</summary>
        public void Add(Entity entity, Color color)
        {
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
            Add(entity);
        }

        /// <summary>Adds the entities on the given layer.</summary>
        public void AddRange(IEnumerable<Entity> entities, string layerName)
        {
            foreach (Entity e in entities)
            {
                Add(e, layerName);
            }
        }

        #endregion

        #region Bounding box

        /// <summary>Lower corner of the box of the visible entities (block references expanded); the origin when empty.</summary>
        public Point3D BoxMin
        {
            get
            {
                Point3D min, max;
                GetBox(out min, out max);
                return min;
            }
        }

        /// <summary>Upper corner of the box of the visible entities.</summary>
        public Point3D BoxMax
        {
            get
            {
                Point3D min, max;
                GetBox(out min, out max);
                return max;
            }
        }

        /// <summary>BoxMax - BoxMin.</summary>
        public Vector3D BoxSize
        {
            get
            {
                Point3D min, max;
                GetBox(out min, out max);
                return max - min;
            }
        }

        /// <summary>Refreshes the entities' own boxes.</summary>
        public void UpdateBoundingBox()
        {
            foreach (Entity e in this)
            {
                e.UpdateBox(Blocks);
            }
        }

        /// <summary>Regenerates every entity (display data and box).</summary>
        public void Regen()
        {
            UpdateBoundingBox();
        }

        /// <summary>Regenerates every entity (the options only concern threading).</summary>
        public void Regen(RegenOptions options)
        {
            UpdateBoundingBox();
        }

        /// <summary>Regenerates the curved entities (curves, surfaces, meshes...) with the given chord tolerances.</summary>
        public void RegenAllCurved(double tol = 0.01, double angTol = Math.PI / 18)
        {
            foreach (Entity e in this)
            {
                if (e is BlockReference)
                {
                    e.UpdateBox(Blocks);
                }
                else if (!(e is Line) && !(e is Text))
                {
                    e.Regen(tol);
                }
            }
        }

        private void GetBox(out Point3D min, out Point3D max)
        {
            List<Point3D[]> wires = new List<Point3D[]>();
            foreach (Entity e in this)
            {
                if (e.Visible)
                {
                    e.CollectWires(Blocks, null, wires);
                }
            }
            min = null;
            max = null;
            Entity.GrowBox(wires, ref min, ref max);
            min = min ?? new Point3D();
            max = max ?? new Point3D();
        }

        #endregion

        #region Selection and explode

        /// <summary>Unselects every entity.</summary>
        public void ClearSelection()
        {
            foreach (Entity e in this)
            {
                e.Selected = false;
            }
        }

        /// <summary>Selects every selectable entity.</summary>
        public void SelectAll()
        {
            foreach (Entity e in this)
            {
                e.Selected = e.Selectable;
            }
        }

        /// <summary>The block entities of the reference as transformed copies (nested references exploded too).</summary>
        public Entity[] Explode(BlockReference blockReference, bool recursive = true, bool unused = false)
        {
            return blockReference.Explode(Blocks, recursive);
        }

        #endregion
    }

    /// <summary>
    /// The block definitions, found by name.
    /// </summary>
    public partial class BlockKeyedCollection : List<Block>
    {
        /// <summary>Name of the block marked as the root one (see SetRootBlock).</summary>
        internal string RootBlockName { get; private set; }

        /// <summary>The block of that name (null when there is none); setting replaces or adds it.</summary>
        public Block this[string name]
        {
            get { return Find(b => NameIs(b.Name, name)); }
            set
            {
                int i = FindIndex(b => NameIs(b.Name, name));
                if (i < 0)
                {
                    Add(value);
                }
                else
                {
                    this[i] = value;
                }
            }
        }

        /// <summary>Whether a block of that name exists.</summary>
        public bool Contains(string name)
        {
            return Exists(b => NameIs(b.Name, name));
        }

        /// <summary>Removes the block of that name and the references to it in the blocks (the root block's too); false when there is none.</summary>
        public bool Remove(string name)
        {
            foreach (Block b in this)
            {
                b.Entities.RemoveAll(e => e is BlockReference r && NameIs(r.BlockName, name));
            }
            return RemoveAll(b => NameIs(b.Name, name)) > 0;
        }

        /// <summary>Marks the block of that name as the root block (the one holding the scene).</summary>
        public void SetRootBlock(string name)
        {
            RootBlockName = name;
        }

        internal static bool NameIs(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The layers, found by name. Removing or emptying a layer removes its entities from the owning control.
    /// </summary>
    public partial class LayerKeyedCollection : List<Layer>
    {
        /// <summary>The entities of the owning control (set by the control); may be null.</summary>
        internal EntityList Entities { get; set; }

        /// <summary>The layer of that name (null when there is none); setting replaces or adds it.</summary>
        public Layer this[string name]
        {
            get { return Find(l => BlockKeyedCollection.NameIs(l.Name, name)); }
            set
            {
                int i = FindIndex(l => BlockKeyedCollection.NameIs(l.Name, name));
                if (i < 0)
                {
                    Add(value);
                }
                else
                {
                    this[i] = value;
                }
            }
        }

        /// <summary>Whether a layer of that name exists.</summary>
        public bool Contains(string name)
        {
            return Exists(l => BlockKeyedCollection.NameIs(l.Name, name));
        }

        /// <summary>Adds a layer of that name (unless it exists); returns its index.</summary>
        public int Add(string name)
        {
            int i = FindIndex(l => BlockKeyedCollection.NameIs(l.Name, name));
            if (i >= 0)
            {
                return i;
            }
            Add(new Layer(name));
            return Count - 1;
        }

        /// <summary>Removes the layer of that name and its entities; false when there is none.</summary>
        public bool Remove(string name)
        {
            Empty(name);
            return RemoveAll(l => BlockKeyedCollection.NameIs(l.Name, name)) > 0;
        }

        /// <summary>Removes the entities of that layer from the owning control, keeping the layer.</summary>
        public void Empty(string name)
        {
            Entities?.RemoveAll(e => BlockKeyedCollection.NameIs(e.LayerName, name));
        }
    }

    /// <summary>
    /// A named dash pattern (positive: dash length, negative: gap length).
    /// </summary>
    public partial class LineType
    {
        /// <summary>Creates the line type.</summary>
        public LineType(string name, float[] pattern)
        {
            Name = name;
            Pattern = pattern;
        }

        /// <summary>Line type name.</summary>
        public string Name { get; set; }

        /// <summary>Dash pattern.</summary>
        public float[] Pattern { get; set; }
    }

    /// <summary>
    /// The line types, found by name.
    /// </summary>
    public partial class LineTypeKeyedCollection : List<LineType>
    {
        /// <summary>Adds (or replaces) the line type of that name.</summary>
        public void Add(string name, float[] pattern)
        {
            RemoveAll(l => BlockKeyedCollection.NameIs(l.Name, name));
            Add(new LineType(name, pattern));
        }
    }

    /// <summary>
    /// A plain list (only named by an alias of the callers).
    /// </summary>
    public partial class EyeshotCollection<T> : List<T>
    {
    }

    /// <summary>
    /// Options of a regeneration.
    /// </summary>
    public partial class RegenOptions
    {
        /// <summary>Whether the regeneration may run in the background (the stand-in regenerates at once).</summary>
        public bool Async { get; set; }
    }

    /// <summary>
    /// What an entity's Regen gets: the chord tolerance and the control (whose blocks expand block references).
    /// </summary>
    public partial class RegenParams
    {
        /// <summary>Creates the parameters.</summary>
        public RegenParams(double tolerance, Environment environment)
        {
            Tolerance = tolerance;
            Blocks = environment?.Blocks;
        }

        /// <summary>Chord tolerance.</summary>
        internal double Tolerance { get; }

        /// <summary>Blocks of the control.</summary>
        internal BlockKeyedCollection Blocks { get; }
    }

    /// <summary>
    /// What an entity's UpdateBoundingBox gets: the control whose blocks expand block references.
    /// </summary>
    public partial class TraversalParams
    {
        /// <summary>Creates the parameters (the first argument is not used by the stand-in).</summary>
        public TraversalParams(object unused, Environment environment)
        {
            Blocks = environment?.Blocks;
        }

        /// <summary>Blocks of the control.</summary>
        internal BlockKeyedCollection Blocks { get; }
    }

    #endregion
}
