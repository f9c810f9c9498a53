/*
 * Holds a single type string, set once through the constructor.
 */
namespace ZenriVo
{
    public class SurfaceProperties
    {
        public string _sType;
        public SurfaceProperties(string sType)
        {
            this._sType = sType;
           
        }


    }
}
