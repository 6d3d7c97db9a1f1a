/*
 * Replays recorded measurement results from a file through a photometer unit in scan mode, as a
 * driver test run from the constructor. The path is checked and the file opened through a file
 * adapter, and the unit is configured and given the angle lookup tables. The first two results
 * decide the scan axis and direction, then the file is rewound and a scan reads results until one
 * is missing or not Ok. Any failed step logs an error and returns early, so ScanDevice stays null
 * if the failure comes before it is assigned.
 */
using System;
using System.Reflection;
using TORDAVAN.General;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik.DriverTest
{
    public class TestExactAngle
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IScanDevice _scanDevice;

        public IScanDevice ScanDevice { get { return _scanDevice; } }

        public TestExactAngle(string inputpath, double[] negTable, double[] posTable, float distance)
        {
            if (negTable == null || posTable == null)
            {
                Log.Error("empty table");
            }
            if(string.IsNullOrEmpty(inputpath))
            {
                Log.Error("Input path empty");
                return;
            }
            if(!System.IO.File.Exists(inputpath))
            {
                Log.Error("Input file not found " + inputpath);
                return;
            }
            Tools.General.IOAdapter.FileAdapter fileAdapter = new Tools.General.IOAdapter.FileAdapter(inputpath);
            if (!(fileAdapter)._Open())
            {
                Log.Error("Opening file " + inputpath);
                return;
            }
            PhotometerUnit_G2 photoUnit = new PhotometerUnit_G2(fileAdapter, PhotometerUnit_G2.AngleSensorType.PM360);
            photoUnit.TestDistance = distance;
            photoUnit._SetCali(1, ResultUnit.Candela, 2, 0.0f, -1, 5, 0, 0);
            photoUnit._SetRange(4);
          
        
            // Prepare Simulation
            _scanDevice = photoUnit as IScanDevice;
            photoUnit.SetAngleSensorLookupTables(posTable, negTable);
            
            //-------------- Test direction -----------
            // First value
            ResultPoint pt0 = photoUnit._GetResult() as ResultPoint;
            //second value
            ResultPoint pt1 = photoUnit._GetResult() as ResultPoint; 
            int direction = 0;
            // Axis vertical?
            bool vertical = false;
            if( pt0 == null || pt0.Status != (int)TORDAVAN.General.ResultStatus.Ok ||
                pt1 == null || pt1.Status != (int)TORDAVAN.General.ResultStatus.Ok )
            {
                Log.Error("reading file "+ inputpath + ", values not valid");
                return;
            }
            // The axis whose coordinate changed more between the first two results is the scan
            // axis, e.g. pt0 (0, 0) and pt1 (0.1, 0.5) give vertical with direction +1 because Y
            // grew.
            vertical = Math.Abs(pt1.X - pt0.X) < Math.Abs(pt1.Y - pt0.Y);
            if (vertical)
            {
                if (pt1.Y < pt0.Y)
                {
                    direction = -1;
                }
                else
                {
                    direction = 1;
                }
            }
            else
            {
                if (pt1.X < pt0.X)
                {
                    direction = -1;
                }
                else
                {
                    direction = 1;
                }
              
            }


            // Start simulation
            fileAdapter._Reset();
            // The reset just before this rewinds the file, so the scan starts again from the first
            // result, including the two already read to find the direction.
            photoUnit._SetScan(true, direction, vertical);
            // Read out all values
            int counter = 0;
            Tools.General.Result result = null;
            // Stops at the first null or non-Ok result; counter counts only the Ok results read
            // before it.
            while (null != (result = photoUnit._GetResult()) && result.Status == (int)ResultStatus.Ok)
            {
                counter += 1;
            }
            photoUnit._SetScan(false);
            Log.Info(string.Format("{0} lines processed", counter));
        }
    }
}
