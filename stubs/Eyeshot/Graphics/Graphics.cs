// Plain stand-in for devDept Eyeshot, written from its callers.
using System.Collections.Generic;
using System.Drawing;

namespace devDept.Graphics
{
    /// <summary>Depth/stencil states an entity may ask for while drawing.</summary>
    public enum depthStencilStateType
    {
        /// <summary>Depth test and write (default).</summary>
        DepthTestAndWrite,
        /// <summary>Draw without writing depth (on top).</summary>
        WriteDepthOff
    }

    /// <summary>
    /// Render state of a drawing pass: a stack of depth/stencil states.
    /// </summary>
    public partial class RenderContextBase
    {
        private readonly Stack<depthStencilStateType> _stack = new Stack<depthStencilStateType>();

        /// <summary>Current depth/stencil state (read by the control's painter).</summary>
        internal depthStencilStateType DepthStencilState { get; private set; }

        /// <summary>Saves the current depth/stencil state.</summary>
        public void PushDepthStencilState()
        {
            _stack.Push(DepthStencilState);
        }

        /// <summary>Restores the last saved depth/stencil state.</summary>
        public void PopDepthStencilState()
        {
            if (_stack.Count > 0)
            {
                DepthStencilState = _stack.Pop();
            }
        }

        /// <summary>Sets the current depth/stencil state.</summary>
        public void SetState(depthStencilStateType state)
        {
            DepthStencilState = state;
        }
    }
}
