/*
 * Carries one command and its parameters: angles H and V with targets and steps, X/Y/Z values,
 * counters, a speed and the scan device. The constructor zeroes the numbers, selects
 * GetActualPosition, and sets Speed to 7.
 */
namespace TORDAVAN.ZensaVik
{
	public class GonioData
	{
        public enum GOHcommandType { Close = -1, GetActualPosition = 0, GotoCGHV = 1, SingleScan = 2, AreaScan = 3, InitTable = 5, GotoXYZ = 6, ColorXYZ = 7, ScanTest = 8, Test = 9, StopMoving = 10, StartMoving = 11, TimeScan = 12 }
        /// <summary>
        /// Bit flags that can be combined; All is the OR of the five axes, 0x1F.
        /// </summary>
        public enum AxisTypes
        {
            None = 0x00000000,
            AxisH = 0x00000001,
            AxisV = 0x00000002,
            AxisX = 0x00000004,
            AxisY = 0x00000008,
            AxisZ = 0x00000010,
            All = AxisH | AxisV | AxisX | AxisY | AxisZ,//0x0000001f
        }

        public float H, V;
        public float ToH, StepH;
        public float ToV, StepV;
        public float X, Y, Z;

        public int Index;
        public int Range;

        public int Speed;
        public int Count;

        public IScanDevice ScanDevice;
        public GOHcommandType Command;
        public bool vertical;

        public GonioData()
        {
            ScanDevice = null;

            H = 0;
            V = 0;
            ToH = 0;
            StepH = 0;
            ToV = 0;
            StepV = 0;
            Command = GOHcommandType.GetActualPosition;
            vertical = false;
            Index = 0;
            Range = 0;
            Count = 0;
            // Speed defaults to 7 rather than 0.
            Speed = 7;
        }
	}
}
