using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;

namespace ZenriVo
{
    /// <summary>
    /// Gathers the faces of entities (surfaces, solids, and the contents of block references, placed by them) into one
    /// solid.
    /// </summary>
    public class CustomSolid3D
    {
        #region Members

        private readonly List<Entity> _lEntities;
        private readonly Model _viewport;

        #endregion

        #region Constructor

        /// <summary>Solid of lEntities; block references are read from the blocks of viewport.</summary>
        public CustomSolid3D(List<Entity> lEntities, Model viewport)
        {
            _lEntities = lEntities ?? new List<Entity>();
            _viewport = viewport;
        }

        #endregion

        #region Methods

        /// <summary>The solid made of every face found, or null when there is none.</summary>
        public Brep CreateBrep()
        {
            List<Surface> lFaces = new List<Surface>();
            foreach (Entity ent in _lEntities)
            {
                CollectFaces(ent, lFaces, 0);
            }
            // An empty list gives null, so callers must check for it.
            return lFaces.Count > 0 ? new Brep(lFaces) : null;
        }

        private void CollectFaces(Entity ent, List<Surface> lFaces, int iDepth)
        {
            if (ent is BlockReference br)
            {
                // With no viewport there are no blocks to read, so the reference contributes no
                // faces.
                Block block = _viewport?.Blocks[br.BlockName];
                // Nesting deeper than 32 levels is dropped without notice. This also ends
                // recursion for a block that contains a reference to itself.
                if (block == null || iDepth > 32)
                {
                    return;
                }
                // Faces are gathered per reference so that only this reference's placement is
                // applied to them. A nested reference's faces are placed by the inner
                // transformation first, then by each outer one.
                List<Surface> lInner = new List<Surface>();
                foreach (Entity child in block.Entities)
                {
                    CollectFaces(child, lInner, iDepth + 1);
                }
                foreach (Surface s in lInner)
                {
                    s.TransformBy(br.Transformation);
                }
                lFaces.AddRange(lInner);
            }
            else if (ent is Brep brep)
            {
                // Faces are cloned so that the TransformBy above acts on the collected faces
                // rather than on surfaces held by entities or block definitions.
                lFaces.AddRange((brep.ConvertToSurfaces(0) ?? new Surface[0]).Select(s => (Surface)s.Clone()));
            }
            else if (ent is Surface surface)
            {
                lFaces.Add((Surface)surface.Clone());
            }
        }

        #endregion
    }
}
