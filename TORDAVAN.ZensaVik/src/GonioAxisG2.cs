/*
 * Turns a requested direction and speed level into one command byte for the control unit. SetSpeed
 * caps the level at m_MaxSpeed, skips settings that match the stored ones, writes codebase plus a
 * register, then starts or stops the motor through the base class. The base Moveto reads the stall
 * limits built in the constructor at index speed - 1, and the base constructor reads MinStepSize
 * to check the range width.
 */
namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Sets the stall limits per speed level: speed 1 allows 70, falling to 10 at speed 7.
    /// </summary>
    public class GonioAxisG2 : GonioAxis
    {
        public GonioAxisG2(string axid, ControlUnit mydevice, byte codebase, Orientation orient, float[] diff, float minpos, float maxpos)
            : base(axid, mydevice, codebase, orient, diff, minpos, maxpos)
        {
            m_MaxLastPosCounter = new int[7];
            for (int idx = 0; idx < 7; ++idx)
            {
                // Index idx holds the limit for speed idx + 1; e.g. idx 2 gives (7 - 2) * 10 = 50
                // for speed 3.
                m_MaxLastPosCounter[idx] = ((7 - idx) * 10);
            }
        }

        public override void SetSpeed(int pDirection, int pSpeed)
        {
            int direction = pDirection;
            // A negative speed becomes 0, so it selects the speed 0 register and leads to a stop.
            int speed = pSpeed < 0 ? 0 : pSpeed;

            // A stop keeps the current direction; e.g. direction 0 and speed 0 while moving at -1
            // writes codebase + 0x17.
            if (direction == 0 || speed <= 0)
            {
                direction = Direction;
            }

            if (m_MaxSpeed < speed)
            {
                speed = m_MaxSpeed;
            }

            // Speed and Direction are stored after capping below, so repeating the same request
            // sends nothing.
            if (direction == Direction && speed == Speed)
            {
                return;
            }

            // A speed of 7 or more uses the level 7 code; the command byte is the codebase plus a
            // register from 0x10 to 0x1F.
            bytarr0[0] = m_CodeBase;
            if (direction < 0)
            {
                switch (speed)
                {
                    case 0: bytarr0[0] += CtrlUnit_Speed_M0; break;
                    case 1: bytarr0[0] += CtrlUnit_Speed_M1; break;
                    case 2: bytarr0[0] += CtrlUnit_Speed_M2; break;
                    case 3: bytarr0[0] += CtrlUnit_Speed_M3; break;
                    case 4: bytarr0[0] += CtrlUnit_Speed_M4; break;
                    case 5: bytarr0[0] += CtrlUnit_Speed_M5; break;
                    case 6: bytarr0[0] += CtrlUnit_Speed_M6; break;
                    default: bytarr0[0] += CtrlUnit_Speed_M7; break;
                }
            }
            else
            {// direction > 0
                switch (speed)
                {
                    case 0: bytarr0[0] += CtrlUnit_Speed_P0; break;
                    case 1: bytarr0[0] += CtrlUnit_Speed_P1; break;
                    case 2: bytarr0[0] += CtrlUnit_Speed_P2; break;
                    case 3: bytarr0[0] += CtrlUnit_Speed_P3; break;
                    case 4: bytarr0[0] += CtrlUnit_Speed_P4; break;
                    case 5: bytarr0[0] += CtrlUnit_Speed_P5; break;
                    case 6: bytarr0[0] += CtrlUnit_Speed_P6; break;
                    default: bytarr0[0] += CtrlUnit_Speed_P7; break;
                }
            }
            m_controlUnit._Write(bytarr0, 1);

            // Start resets Speed to 0 and sends Start and Run, so the new level is stored only
            // after it.
            if (!Started && 0 < speed)
            {
                Start();
            }

            // The Speed setter reports Direction * speed with the old Direction, because Direction
            // is assigned on the next line.
            Speed = speed;
            Direction = direction;

            // The stop is sent after the speed command so a speed 0 write still reaches the
            // control unit first.
            if (Started && speed == 0)
            {
                Stop();
            }
        }

        /// <summary>
        /// The base constructor logs a warning for a range narrower than twice this, 0.02.
        /// </summary>
        public override float MinStepSize { get { return 0.01f; } } // minimale Winkelschrittweite

        // Register
        private const byte CtrlUnit_Speed_M7 = 0x10;
        private const byte CtrlUnit_Speed_M6 = 0x11;
        private const byte CtrlUnit_Speed_M5 = 0x12;
        private const byte CtrlUnit_Speed_M4 = 0x13;
        private const byte CtrlUnit_Speed_M3 = 0x14;
        private const byte CtrlUnit_Speed_M2 = 0x15;
        private const byte CtrlUnit_Speed_M1 = 0x16;
        private const byte CtrlUnit_Speed_M0 = 0x17;

        /// <summary>
        /// Speed 7 down to 0 runs in ascending register order here as well; e.g. codebase 0x40,
        /// speed 2, positive writes 0x40 + 0x1D = 0x5D.
        /// </summary>
        private const byte CtrlUnit_Speed_P7 = 0x18;
        private const byte CtrlUnit_Speed_P6 = 0x19;
        private const byte CtrlUnit_Speed_P5 = 0x1a;
        private const byte CtrlUnit_Speed_P4 = 0x1b;
        private const byte CtrlUnit_Speed_P3 = 0x1c;
        private const byte CtrlUnit_Speed_P2 = 0x1d;
        private const byte CtrlUnit_Speed_P1 = 0x1e;
        private const byte CtrlUnit_Speed_P0 = 0x1f;
    }
}
