/*
 * Holds a curve's start and end coordinates as six doubles and checks two such records for exact
 * equality. A record is built empty, from a composite curve or from any curve interface, and each
 * constructor copies the X, Y and Z of StartPoint and EndPoint into fields, so the record keeps
 * its values whatever the curve does later.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldFileProcessing;
using UnfoldSettings;
using devDept.Geometry;

namespace ZenriVo
{
    public class testUnfoldItem {
        
        //  Start point total value
        private double pStartX;
        private double pStartY;
        private double pStartZ;

        //  End point total value
        private double pEndX;
        private double pEndY;
        private double pEndZ;

        public double PStartX { get => pStartX; set => pStartX = value; }
        public double PStartY { get => pStartY; set => pStartY = value; }
        public double PStartZ { get => pStartZ; set => pStartZ = value; }
        public double PEndX { get => pEndX; set => pEndX = value; }
        public double PEndY { get => pEndY; set => pEndY = value; }
        public double PEndZ { get => pEndZ; set => pEndZ = value; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public testUnfoldItem() {
            this.pStartX = 0;
            this.pStartY = 0;
            this.pStartZ = 0;
            this.pEndX = 0;
            this.pEndY = 0;
            this.pEndZ = 0;
        }

        /// <summary>
        /// Cascade Construcor
        /// </summary>
        public testUnfoldItem(devDept.Eyeshot.Entities.CompositeCurve cc) {
            // cc must be non-null, since its StartPoint and EndPoint are read directly.
            this.pStartX = cc.StartPoint.X;
            this.pStartY = cc.StartPoint.Y;
            this.pStartZ = cc.StartPoint.Z;
            this.pEndX = cc.EndPoint.X;
            this.pEndY = cc.EndPoint.Y;
            this.pEndZ = cc.EndPoint.Z;
        }

        public testUnfoldItem(devDept.Eyeshot.Entities.ICurve cc) {
            this.pStartX = cc.StartPoint.X;
            this.pStartY = cc.StartPoint.Y;
            this.pStartZ = cc.StartPoint.Z;
            this.pEndX = cc.EndPoint.X;
            this.pEndY = cc.EndPoint.Y;
            this.pEndZ = cc.EndPoint.Z;
        }

        /// <summary>
        /// Each of the six coordinates is compared with double.Equals, so there is no tolerance:
        /// 1.0 and 1.0000001 differ. A curve and its reverse are unequal because start and end are
        /// not swapped. obj must not be null.
        /// </summary>
        public bool isEqual(testUnfoldItem obj) {
            bool vRes = false;
            if (this.pStartX.Equals(obj.pStartX) && this.pStartY.Equals(obj.pStartY) && this.pStartZ.Equals(obj.pStartZ) &&
                this.pEndX.Equals(obj.pEndX) && this.pEndY.Equals(obj.pEndY) && this.pEndZ.Equals(obj.pEndZ))
                vRes = true;

            return vRes;
        }
    }
}
