/*
 * Two Eyeshot entity subclasses each take a copy of an existing planar surface or radial dimension
 * and draw it with an OpenGL polygon depth offset, so the copy stays in front of coplanar geometry
 * drawn at the same depth. Each override saves attribute state, sets the offset, calls the base
 * drawing code and then restores the saved state. Draw and Render run the same sequence.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Resources;
using Microsoft.Win32;
using log4net;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Polyline = devDept.Eyeshot.Entities.Polyline;
using FileFormat = devDept.Eyeshot.FileFormat;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using View = UnfoldFileFormat.View;
using Texture = UnfoldSettings.Texture;
using Block = devDept.Eyeshot.Block;
using ModeType = UnfoldSettings.ModeType;

namespace ZenriVo
{
    public class NoZFightPlanarSurface : PlanarSurface
    {
        /// <summary>
        /// Mask handed to PushAttrib before each base draw; PopAttrib afterwards restores the
        /// groups it saved.
        /// </summary>
        private const uint PolygonAndEnableAttribBits = 0x2008;
        private const uint PolygonOffsetFill = 0x8037;

        /// <summary>
        /// Built through the base copy constructor, so geometry and attributes come from
        /// AnotherSurface; this class only changes how the copy is drawn.
        /// </summary>
        public NoZFightPlanarSurface(PlanarSurface AnotherSurface) : base(AnotherSurface)
        { }

        protected override void Draw(DrawParams data)
        {
            OpenGL.gl.PushAttrib(PolygonAndEnableAttribBits);
            OpenGL.gl.Enable(PolygonOffsetFill);
            // A negative factor and negative units move the depth of rasterized polygon fragments
            // toward the viewer while offset is enabled, so this surface wins the depth test
            // against a coplanar face.
            OpenGL.gl.PolygonOffset(-3.0f, -2.0f);
            base.Draw(data);
            // Must pair with the PushAttrib above; without it the state changed here would carry
            // over to entities drawn after this one.
            OpenGL.gl.PopAttrib();
        }

        /// <summary>
        /// Render is the rendered-mode counterpart of Draw and wraps the base call in the same
        /// save, offset and restore sequence.
        /// </summary>
        protected override void Render(RenderParams renderParams)
        {
            OpenGL.gl.PushAttrib(PolygonAndEnableAttribBits);
            OpenGL.gl.Enable(PolygonOffsetFill);
            OpenGL.gl.PolygonOffset(-3.0f, -2.0f);
            base.Render(renderParams);
            OpenGL.gl.PopAttrib();
        }
    }
    /// <summary>
    /// Same wrapping as NoZFightPlanarSurface, applied to a copy of a radial dimension so its
    /// filled parts sit in front of coplanar geometry.
    /// </summary>
    public class NoZFightRadialDim : RadialDim
    {
        private const uint PolygonAndEnableAttribBits = 0x2008;
        private const uint PolygonOffsetFill = 0x8037;

        public NoZFightRadialDim(RadialDim AnotherDim) : base(AnotherDim)
        { 
        }

        protected override void Draw(DrawParams data)
        {
            OpenGL.gl.PushAttrib(PolygonAndEnableAttribBits);
            OpenGL.gl.Enable(PolygonOffsetFill);
            OpenGL.gl.PolygonOffset(-3.0f, -2.0f);
            base.Draw(data);
            OpenGL.gl.PopAttrib();
        }

        protected override void Render(RenderParams renderParams)
        {
            OpenGL.gl.PushAttrib(PolygonAndEnableAttribBits);
            OpenGL.gl.Enable(PolygonOffsetFill);
            OpenGL.gl.PolygonOffset(-3.0f, -2.0f);
            base.Render(renderParams);
            OpenGL.gl.PopAttrib();
        }
    }
}
