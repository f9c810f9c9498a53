// Plain stand-in for devDept Eyeshot, written from its callers.
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// An instance of a block: the block's entities placed by a transformation.
    /// </summary>
    public partial class BlockReference : Entity
    {
        #region Constructors

        /// <summary>Creates a reference of the block placed by the transformation.</summary>
        public BlockReference(Transformation transformation, string blockName)
        {
            Transformation = (Transformation)transformation.Clone();
            BlockName = blockName;
        }

        /// <summary>Creates a reference of the block in place (identity).</summary>
        public BlockReference(string blockName) : this(new Transformation(), blockName)
        {
        }

        /// <summary>
        /// Creates a reference of the block rotated by rotation (radians) about Z and put at insertionPoint; the block's
        /// base point goes to the insertion point (the base point is read when the block is known, see PlaceBasePoint).
        /// </summary>
        public BlockReference(Point3D insertionPoint, string blockName, double rotation)
            : this(new Translation(insertionPoint.X, insertionPoint.Y, insertionPoint.Z) * new Rotation(rotation, Vector3D.AxisZ), blockName)
        {
            _placeBasePoint = true;
        }

        #endregion

        #region Properties

        private bool _placeBasePoint;

        /// <summary>Name of the referenced block.</summary>
        public string BlockName { get; set; }

        /// <summary>Placement of the block's entities.</summary>
        public Transformation Transformation { get; set; }

        /// <summary>Product of the transformations of the references holding this one (set by GetFullTransformation); null when unknown.</summary>
        public Transformation AccumulatedParentsTransform { get; internal set; }

        #endregion

        #region Geometry

        /// <summary>The transformation applied to the block's entities (the base point moved to the origin first when built from an insertion point).</summary>
        internal Transformation EntityTransformation(BlockKeyedCollection blocks)
        {
            Block b = blocks?[BlockName];
            if (!_placeBasePoint || b == null)
            {
                return Transformation;
            }
            return Transformation * new Translation(-b.BasePoint.X, -b.BasePoint.Y, -b.BasePoint.Z);
        }

        /// <summary>
        /// The world transformation of this reference: the product of the transformations of the references leading
        /// to it from rootEntities (searched through the blocks), times its own.
        /// </summary>
        public Transformation GetFullTransformation(IList<Entity> rootEntities, BlockKeyedCollection blocks, bool unused = true)
        {
            Transformation parents = FindParents(rootEntities, blocks, new Transformation(), 0);
            AccumulatedParentsTransform = parents;
            return parents == null ? (Transformation)EntityTransformation(blocks).Clone() : parents * EntityTransformation(blocks);
        }

        private Transformation FindParents(IList<Entity> entities, BlockKeyedCollection blocks, Transformation acc, int depth)
        {
            if (entities == null || depth > 32)
            {
                return null;
            }
            foreach (Entity e in entities)
            {
                if (e == this)
                {
                    return acc;
                }
            }
            foreach (Entity e in entities)
            {
                BlockReference br = e as BlockReference;
                Block b = br == null ? null : blocks?[br.BlockName];
                Transformation found = b == null ? null : FindParents(b.Entities, blocks, acc * br.EntityTransformation(blocks), depth + 1);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Composes the transformation with t.</summary>
        public override void TransformBy(Transformation t)
        {
            Transformation = t * Transformation;
        }

        /// <summary>Transformed copies of the block's entities; nested references are exploded too when recursive.</summary>
        internal Entity[] Explode(BlockKeyedCollection blocks, bool recursive)
        {
            List<Entity> r = new List<Entity>();
            Block b = blocks?[BlockName];
            if (b == null)
            {
                return r.ToArray();
            }
            Transformation t = EntityTransformation(blocks);
            foreach (Entity e in b.Entities)
            {
                Entity c = (Entity)e.Clone();
                c.TransformBy(t);
                BlockReference br = c as BlockReference;
                if (recursive && br != null)
                {
                    r.AddRange(br.Explode(blocks, true));
                }
                else
                {
                    r.Add(c);
                }
            }
            return r.ToArray();
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            BlockReference b = (BlockReference)base.Clone();
            b.Transformation = (Transformation)Transformation.Clone();
            return b;
        }

        /// <summary>The wires of the block's visible entities, placed by this reference (and the outer transformation).</summary>
        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            Block b = blocks?[BlockName];
            if (b == null)
            {
                return;
            }
            Transformation t = transformation == null ? EntityTransformation(blocks) : transformation * EntityTransformation(blocks);
            foreach (Entity e in b.Entities)
            {
                if (e.Visible && e != this)
                {
                    e.CollectWires(blocks, t, wires);
                }
            }
        }

        /// <summary>Recomputes the box with the blocks of the traversal's control.</summary>
        public override void UpdateBoundingBox(TraversalParams p)
        {
            UpdateBox(p?.Blocks);
        }

        /// <summary>Recomputes the box with the blocks of the regeneration's control.</summary>
        public override void Regen(RegenParams p)
        {
            UpdateBox(p?.Blocks);
        }

        #endregion
    }
}
