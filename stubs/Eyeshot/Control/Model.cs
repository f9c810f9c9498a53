// Plain stand-in for devDept Eyeshot, written from its callers.
namespace devDept.Eyeshot
{
    /// <summary>
    /// The CAD control placed on forms; everything it does lives in <see cref="Environment"/>.
    /// </summary>
    public partial class Model : Environment
    {
        /// <summary>
        /// Creates an empty model.
        /// </summary>
        public Model()
        {
        }
    }
}
