/*
 * Implements IOperator with three per-channel threshold properties (red defaults to 0.9, green and
 * blue to 0.7) and a Run that hands back the input image unchanged as the sole element of a new
 * list.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace ELVIFEN.Camera
{
    public class LaserDetector : IOperator
    {
        private double _rThreshold = 0.9;

        public double RThreshold
        {
            get { return _rThreshold; }
            set { _rThreshold = value; }
        }

        private double _gThreshold = 0.7;

        public double GThreshold
        {
            get { return _gThreshold; }
            set { _gThreshold = value; }
        }

        private double _bThreshold = 0.7;

        public double BThreshold
        {
            get { return _bThreshold; }
            set { _bThreshold = value; }
        }

        public List<Mat> Run(Mat image)
        {
            // The caller's Mat is added itself, not a copy.
            var list = new List<Mat>();
            list.Add(image);
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();

            return list;
        }
    }
}
