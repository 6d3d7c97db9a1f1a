/*
 * Behaves like PhotometerUnit_G2, except that both _SetCali overloads force
 * _ConvertResultFromLxToCd on for any calibration unit other than Lx.
 */
using TORDAVAN.General;
using Tools.General.IOAdapter;

using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik
{
    public class PhotometerUnit_LxOnly : PhotometerUnit_G2
    {
        public PhotometerUnit_LxOnly(IOAdapter myAdapter, AngleSensorType anglesensor = AngleSensorType.PM360) : base(myAdapter, anglesensor)
        {
        }

        public override void _SetCali(int head, ResultUnit unit, int speed,
                                      float maxmantisse,
                                      int minexponent, int maxexponent,
                                      float waitAfterRangeChange = 0f,
                                      float waitAfterLowestRangeChange = 0f,
                                      int waitAfterLampONsecs = 0)
        {
            // The base _SetCali clears the flag; the four-argument override below sets it again
            // after that, so any unit other than Lx converts.
            if (unit != ResultUnit.RU_LX)
                _ConvertResultFromLxToCd = true;

            base._SetCali(head, unit, speed, maxmantisse, minexponent, maxexponent,
                         waitAfterRangeChange, waitAfterLowestRangeChange, waitAfterLampONsecs);
        }

        public override void _SetCali(int head, ResultUnit unit, int speed, int waitAfterLampONsecs)
        {
            base._SetCali(head, unit, speed, waitAfterLampONsecs);
            // This runs after the base call because PhotometerUnit_G2._SetCali, for head 3, clears
            // the flag for any unit other than cd/m². For Lx the flag keeps whatever the base
            // left.
            if (unit != ResultUnit.RU_LX)
                _ConvertResultFromLxToCd = true;
        }
    }
}
