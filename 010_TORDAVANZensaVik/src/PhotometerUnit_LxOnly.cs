using TORDAVAN.General;
using Tools.General.IOAdapter;

using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Variant of the G2 driver for a head that only measures in Lx; any other unit turns on
    /// conversion from Lx.
    /// </summary>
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
            // The flag is only set here and never cleared; a later call with Lx leaves it on. In
            // the four-argument G2 _SetCali, head 3 sets this flag again.
            if (unit != ResultUnit.RU_LX)
                _ConvertResultFromLxToCd = true;

            base._SetCali(head, unit, speed, maxmantisse, minexponent, maxexponent,
                         waitAfterRangeChange, waitAfterLowestRangeChange, waitAfterLampONsecs);
        }

        public override void _SetCali(int head, ResultUnit unit, int speed, int waitAfterLampONsecs)
        {
            if (unit != ResultUnit.RU_LX)
                _ConvertResultFromLxToCd = true;

            base._SetCali(head, unit, speed, waitAfterLampONsecs);
        }
    }
}
