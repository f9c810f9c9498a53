// Plain stand-in for devDept Eyeshot, written from its callers.
namespace devDept.Geometry
{
    /// <summary>
    /// A parameter interval [t0, t1] (a curve's domain).
    /// </summary>
    public partial class Interval
    {
        /// <summary>Creates [t0, t1].</summary>
        public Interval(double t0, double t1)
        {
            this.t0 = t0;
            this.t1 = t1;
        }

        /// <summary>Start parameter.</summary>
        public double t0;

        /// <summary>End parameter.</summary>
        public double t1;

        /// <summary>t1 - t0.</summary>
        public double Length
        {
            get { return t1 - t0; }
        }

        /// <summary>Middle parameter.</summary>
        public double Mid
        {
            get { return (t0 + t1) / 2; }
        }
    }
}
