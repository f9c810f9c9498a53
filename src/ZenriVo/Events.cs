/*
 * Plain property holders for the edit values of the chamfer, grugeage, smooth-corner, notch and
 * extrusion tools; they hold data only and have no behaviour.
 */
namespace ZenriVo
{
	// chanfrein
	public class ChamferEventArgs
	{
		public double chamfer0 {
			get;
			set;
		}

		public double chamfer1 {
			get;
			set;
		}
	}

	// grugeage
	public class GrugeageEventArgs
	{
		public double grugeage0 {
			get;
			set;
		}

		public double grugeage1 {
			get;
			set;
		}
	}

	// SmoothCorner
	public class SmoothCornerEventArgs
	{
		public double radius {
			get;
			set;
		}
	}

	// Notch
	public class NotchEventArgs
	{
		public double notch0 {
			get;
			set;
		}

		public double notch1 {
			get;
			set;
		}

		public double notch2 {
			get;
			set;
		}
	}

    // extrusion
	public class ExtrusionEventArgs
	{
		public double value
		{
			get;
			set;
		}

        public double angle
        {
            get;
            set;
        }

        public double offset1
        {
            get;
            set;
        }

        public double offset2
        {
            get;
            set;
        }
	}
}
