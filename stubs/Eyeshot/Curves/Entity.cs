// Plain stand-in for devDept Eyeshot, written from its callers.
using System.Collections.Generic;
using System.Drawing;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// Where an attribute (colour, line type, line weight) comes from.
    /// </summary>
    public enum colorMethodType
    {
        /// <summary>From the layer.</summary>
        byLayer,
        /// <summary>From the entity itself.</summary>
        byEntity,
        /// <summary>From the parent block reference.</summary>
        byParent
    }

    /// <summary>
    /// What an entity's Draw gets from the control: the render state and the sink for its wires.
    /// </summary>
    public partial class DrawParams
    {
        /// <summary>Render state (depth/stencil stack).</summary>
        public RenderContextBase RenderContext { get; internal set; } = new RenderContextBase();

        /// <summary>Blocks used to expand block references (may be null).</summary>
        internal BlockKeyedCollection Blocks { get; set; }

        /// <summary>Called by Entity.Draw/Render with the entity and its world-space wires; set by the control.</summary>
        internal System.Action<Entity, List<Point3D[]>> DrawWires { get; set; }
    }

    /// <summary>
    /// What an entity's Render (shaded display) gets from the control.
    /// </summary>
    public partial class RenderParams : DrawParams
    {
    }

    /// <summary>
    /// Base of every drawable entity: display attributes, bounding box, transformation and wires.
    /// </summary>
    public abstract partial class Entity
    {
        #region Constructors

        /// <summary>Creates an entity with default attributes.</summary>
        protected Entity()
        {
        }

        /// <summary>Creates an entity with the attributes of another (copy constructor base).</summary>
        protected Entity(Entity another)
        {
            Color = another.Color;
            ColorMethod = another.ColorMethod;
            LayerName = another.LayerName;
            EntityData = another.EntityData;
            Visible = another.Visible;
            Selectable = another.Selectable;
            LineWeight = another.LineWeight;
            LineWeightMethod = another.LineWeightMethod;
            LineTypeName = another.LineTypeName;
            LineTypeMethod = another.LineTypeMethod;
        }

        #endregion

        #region Attributes

        /// <summary>Colour (used when ColorMethod is byEntity).</summary>
        public Color Color { get; set; } = Color.Black;

        /// <summary>Where the colour comes from.</summary>
        public colorMethodType ColorMethod { get; set; } = colorMethodType.byLayer;

        /// <summary>Name of the entity's layer.</summary>
        public string LayerName { get; set; } = "0";

        /// <summary>Free user tag, kept by reference.</summary>
        public object EntityData { get; set; }

        /// <summary>Shown or hidden.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Selected state.</summary>
        public bool Selected { get; set; }

        /// <summary>Whether picking may select it.</summary>
        public bool Selectable { get; set; } = true;

        /// <summary>Line weight (used when LineWeightMethod is byEntity).</summary>
        public float LineWeight { get; set; } = 1;

        /// <summary>Where the line weight comes from.</summary>
        public colorMethodType LineWeightMethod { get; set; } = colorMethodType.byLayer;

        /// <summary>Line type name (used when LineTypeMethod is byEntity).</summary>
        public string LineTypeName { get; set; } = "Continuous";

        /// <summary>Where the line type comes from.</summary>
        public colorMethodType LineTypeMethod { get; set; } = colorMethodType.byLayer;

        #endregion

        #region Bounding box

        private Point3D _boxMin, _boxMax;

        /// <summary>Lower corner of the bounding box (computed on first use, refreshed by Regen/UpdateBoundingBox).</summary>
        public Point3D BoxMin
        {
            get
            {
                if (_boxMin == null)
                {
                    UpdateBox(null);
                }
                return _boxMin;
            }
        }

        /// <summary>Upper corner of the bounding box.</summary>
        public Point3D BoxMax
        {
            get
            {
                if (_boxMax == null)
                {
                    UpdateBox(null);
                }
                return _boxMax;
            }
        }

        /// <summary>BoxMax - BoxMin.</summary>
        public Vector3D BoxSize
        {
            get { return BoxMax - BoxMin; }
        }

        /// <summary>Rebuilds display data and the bounding box (tol: chord tolerance, unused by the wire model).</summary>
        public virtual void Regen(double tol)
        {
            UpdateBox(null);
        }

        /// <summary>Rebuilds display data and the bounding box.</summary>
        public virtual void Regen(RegenParams p)
        {
            UpdateBox(null);
        }

        /// <summary>Recomputes the bounding box.</summary>
        public virtual void UpdateBoundingBox(TraversalParams p)
        {
            UpdateBox(null);
        }

        /// <summary>Recomputes BoxMin/BoxMax from the wires (blocks expand block references; may be null).</summary>
        internal void UpdateBox(BlockKeyedCollection blocks)
        {
            List<Point3D[]> wires = new List<Point3D[]>();
            CollectWires(blocks, null, wires);
            Point3D min = null, max = null;
            GrowBox(wires, ref min, ref max);
            _boxMin = min ?? new Point3D();
            _boxMax = max ?? new Point3D();
        }

        /// <summary>Grows (min, max) to hold every point of the wires (null corners start the box).</summary>
        internal static void GrowBox(List<Point3D[]> wires, ref Point3D min, ref Point3D max)
        {
            foreach (Point3D[] w in wires)
            {
                foreach (Point3D p in w)
                {
                    if (min == null)
                    {
                        min = new Point3D(p.X, p.Y, p.Z);
                        max = new Point3D(p.X, p.Y, p.Z);
                        continue;
                    }
                    min.X = System.Math.Min(min.X, p.X);
                    min.Y = System.Math.Min(min.Y, p.Y);
                    min.Z = System.Math.Min(min.Z, p.Z);
                    max.X = System.Math.Max(max.X, p.X);
                    max.Y = System.Math.Max(max.Y, p.Y);
                    max.Z = System.Math.Max(max.Z, p.Z);
                }
            }
        }

        #endregion

        #region Geometry

        /// <summary>Transforms the entity's geometry in place.</summary>
        public abstract void TransformBy(Transformation t);

        /// <summary>Moves the entity by v.</summary>
        public void Translate(Vector3D v)
        {
            TransformBy(new Translation(v));
        }

        /// <summary>Moves the entity by (x,y,z).</summary>
        public void Translate(double x, double y, double z)
        {
            TransformBy(new Translation(x, y, z));
        }

        /// <summary>Rotates the entity by angle (radians) about an axis through the origin.</summary>
        public void Rotate(double angle, Vector3D axis)
        {
            TransformBy(new Rotation(angle, axis));
        }

        /// <summary>Copy of the same runtime type; subclasses deep-copy their geometry.</summary>
        public virtual object Clone()
        {
            Entity e = (Entity)MemberwiseClone();
            e._boxMin = _boxMin == null ? null : (Point3D)_boxMin.Clone();
            e._boxMax = _boxMax == null ? null : (Point3D)_boxMax.Clone();
            return e;
        }

        /// <summary>
        /// Appends the entity's visible edges as world-space polylines, each point transformed by transformation when
        /// it is not null (arcs in steps of at most 10 degrees). blocks may be null.
        /// </summary>
        internal abstract void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires);

        /// <summary>New array of the points, transformed when t is not null.</summary>
        internal static Point3D[] TransformWire(IList<Point3D> points, Transformation t)
        {
            Point3D[] r = new Point3D[points.Count];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = t == null ? (Point3D)points[i].Clone() : t.Apply(points[i]);
            }
            return r;
        }

        #endregion

        #region Drawing

        /// <summary>Draws the entity's wires through the control's sink.</summary>
        protected internal virtual void Draw(DrawParams data)
        {
            SendWires(data);
        }

        /// <summary>Renders the entity (shaded display) through the control's sink.</summary>
        protected internal virtual void Render(RenderParams data)
        {
            SendWires(data);
        }

        private void SendWires(DrawParams data)
        {
            if (data.DrawWires == null)
            {
                return;
            }
            List<Point3D[]> wires = new List<Point3D[]>();
            CollectWires(data.Blocks, null, wires);
            data.DrawWires(this, wires);
        }

        #endregion
    }
}
