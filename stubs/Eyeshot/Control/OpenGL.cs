// Plain stand-in for devDept Eyeshot (its OpenGL wrapper), written from its callers.
using System.Collections.Generic;
using System.Drawing;

namespace OpenGL
{
    /// <summary>Capabilities for <see cref="gl.Enable(uint)"/>.</summary>
    public enum EnableCap : uint
    {
        /// <summary>Dashed lines.</summary>
        LineStipple = 0x0B24
    }

    /// <summary>Primitive kinds for <see cref="gl.Begin(BeginMode)"/>.</summary>
    public enum BeginMode : uint
    {
        /// <summary>Pairs of vertices make segments.</summary>
        Lines = 1
    }

    /// <summary>
    /// The fixed-function calls made inside overlay drawing. Nothing is sent to OpenGL: while the control
    /// paints its overlay, the lines given with Begin(Lines)/Vertex2d/End are recorded (screen coordinates,
    /// y from the bottom) with the current colour, width and dash, and the control draws them.
    /// Outside overlay painting the calls only change the recorded state.
    /// </summary>
    public static class gl
    {
        #region State

        /// <summary>A recorded overlay segment.</summary>
        internal sealed class OverlayLine
        {
            internal PointF P0;
            internal PointF P1;
            internal Color Color;
            internal float Width;
            internal bool Dashed;
        }

        private sealed class Attribs
        {
            internal Color Color = Color.Black;
            internal float Width = 1;
            internal bool Stipple;
        }

        private static Attribs _state = new Attribs();
        private static readonly Stack<Attribs> _stack = new Stack<Attribs>();
        private static List<OverlayLine> _lRecorded;
        private static readonly List<PointF> _lVertices = new List<PointF>();
        private static bool _bInLines;

        /// <summary>Starts recording overlay lines.</summary>
        internal static void BeginRecording()
        {
            _lRecorded = new List<OverlayLine>();
            _state = new Attribs();
            _stack.Clear();
        }

        /// <summary>Stops recording and returns the recorded lines.</summary>
        internal static List<OverlayLine> EndRecording()
        {
            List<OverlayLine> l = _lRecorded ?? new List<OverlayLine>();
            _lRecorded = null;
            return l;
        }

        #endregion

        #region Calls

        /// <summary>Sets the current colour.</summary>
        public static void Color4ub(byte r, byte g, byte b, byte a)
        {
            _state.Color = Color.FromArgb(a, r, g, b);
        }

        /// <summary>Sets the line width.</summary>
        public static void LineWidth(float width)
        {
            _state.Width = width;
        }

        /// <summary>Sets the dash pattern (drawn as a plain dash).</summary>
        public static void LineStipple(int factor, ushort pattern)
        {
        }

        /// <summary>Enables a capability (dashed lines are drawn dashed).</summary>
        public static void Enable(uint cap)
        {
            if (cap == (uint)EnableCap.LineStipple)
            {
                _state.Stipple = true;
            }
        }

        /// <summary>Disables a capability.</summary>
        public static void Disable(uint cap)
        {
            if (cap == (uint)EnableCap.LineStipple)
            {
                _state.Stipple = false;
            }
        }

        /// <summary>Saves colour, width and dash.</summary>
        public static void PushAttrib(uint mask)
        {
            _stack.Push(new Attribs { Color = _state.Color, Width = _state.Width, Stipple = _state.Stipple });
        }

        /// <summary>Restores what <see cref="PushAttrib(uint)"/> saved.</summary>
        public static void PopAttrib()
        {
            if (_stack.Count > 0)
            {
                _state = _stack.Pop();
            }
        }

        /// <summary>Depth offset of filled polygons (no depth buffer here).</summary>
        public static void PolygonOffset(float factor, float units)
        {
        }

        /// <summary>Starts a primitive.</summary>
        public static void Begin(BeginMode mode)
        {
            _bInLines = mode == BeginMode.Lines;
            _lVertices.Clear();
        }

        /// <summary>Adds a screen vertex (y from the bottom).</summary>
        public static void Vertex2d(double x, double y)
        {
            if (_bInLines)
            {
                _lVertices.Add(new PointF((float)x, (float)y));
            }
        }

        /// <summary>Ends the primitive: its segments are recorded.</summary>
        public static void End()
        {
            if (_bInLines && _lRecorded != null)
            {
                for (int i = 0; i + 1 < _lVertices.Count; i += 2)
                {
                    _lRecorded.Add(new OverlayLine { P0 = _lVertices[i], P1 = _lVertices[i + 1], Color = _state.Color, Width = _state.Width, Dashed = _state.Stipple });
                }
            }
            _bInLines = false;
            _lVertices.Clear();
        }

        #endregion
    }
}
