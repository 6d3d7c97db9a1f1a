/*
 * Specialises GonioAxis for a controller that packs speed level, direction and axis into one
 * command byte around a fixed speed code, and selects the active axis and step size with separate
 * trigger codes. SetSpeed writes that byte and relies on the base Start and Stop to run or halt
 * the motor. SetStep writes a trigger code only when it differs from the last one sent. The
 * constructor sizes the stall counters from the speed table.
 */
namespace TORDAVAN.ZensaVik
{
    public class GonioAxisG1 : GonioAxis
    {
        /// <summary>
        /// Values are written as raw bytes; the step codes are reached by adding or subtracting 1
        /// from the static codes, and the speed byte is derived from Spd_X_norm_neg.
        /// </summary>
        public enum G1_Code_Type
        {
            Unknown = -1,
            M_Stop = 0x00,//XYAxisCodeBase 0x20(32)
            M_Lauf = 0x01,//XYAxisCodeBase 0x20(32)
            M_Start = 0x02,//XYAxisCodeBase 0x20(32)
            M_Start2 = 0x03,//XYAxisCodeBase 0x20(32)
            Trg_Y_dynamic_01 = 0x20,
            Trg_Y_static = 0x21,
            Trg_Y_dynamic_05 = 0x22,
            Trg_X_dynamic_01 = 0x24,
            Trg_X_static = 0x25,
            Trg_X_dynamic_05 = 0x26,
            Spd_X_norm_neg = 0x38, //neg anti clockwise Codebase 0x40(64) plus 0x08
        }

        /// <summary>
        /// Last step code written. It starts at 0, so the first SetStep always writes.
        /// </summary>
        private byte m_ActiveStepSize;

        public GonioAxisG1(string axid, ControlUnit mydevice, byte codebase, Orientation orient, float[] diff, float minpos, float maxpos)
            : base(axid, mydevice, codebase, orient, diff, minpos, maxpos)
        {
            m_ActiveStepSize = 0;
            m_Lowest = 0.05f;// minimale Winkelschrittweite
            m_MaxLastPosCounter = new int[GD.Diff.Length]; // no count limit: the stall check uses the time only
        }

        /// <summary>
        /// Selects this axis with its static trigger code, then waits 30 ms after the write.
        /// </summary>
        public override Orientation SetActive()
        {
            switch (m_Orientation)
            {
                case Orientation.X:
                    bytarr0[0] = (byte)G1_Code_Type.Trg_X_static;
                    break;
                case Orientation.Y:
                    bytarr0[0] = (byte)G1_Code_Type.Trg_Y_static;
                    break;
                default:
                    break;
            }

            this.m_controlUnit._Write(bytarr0, 1);
            System.Threading.Thread.Sleep(30);
            return m_Orientation;
        }

        /// <summary>
        /// Byte example: start from 0x38; level 1 adds 0x04 and level 3 subtracts 0x08, while other
        /// levels keep 0x38. A positive direction adds 0x02 and the Y axis adds 1. So level 1,
        /// positive, Y gives 0x3F, and level 3, negative, X gives 0x30.
        /// </summary>
        public override void SetSpeed(int pDirection, int pSpeed)
        {
            if (m_Orientation == Orientation.None)
            {
                return;
            }

            int direction = pDirection;
            int speed = pSpeed;

            // A zero direction or non-positive level keeps the current Direction for the
            // comparison below.
            if (direction == 0 || speed <= 0)
            {
                direction = Direction;
            }

            if (m_MaxSpeed < speed)
            {
                speed = m_MaxSpeed;
            }

            // Nothing is written when neither direction nor level changes.
            if (direction == Direction && speed == Speed)
            {
                return;
            }

            if (0 < speed)
            {
                bytarr0[0] = (byte)G1_Code_Type.Spd_X_norm_neg;
                switch (speed)
                {
                    case 1:
                        bytarr0[0] += 0x04;
                        break;
                    case 3:
                        bytarr0[0] = (byte)(bytarr0[0] - (byte)0x08);
                        break;
                    default:
                        break;
                }

                if (0 < direction)
                {
                    bytarr0[0] += 0x02;
                }

                switch (m_Orientation)
                {
                    case Orientation.X:
                        break;
                    case Orientation.Y:
                        bytarr0[0]++;
                        break;
                    default:
                        break;
                }

                m_controlUnit._Write(bytarr0, 1);

                // Start runs after the speed byte; it resets Speed to 0, which the assignment
                // below then overwrites.
                if (!Started)
                    Start();
            }
            else
            {
                if (Started)
                    Stop();
            }

            // The caller's values are stored, so a slow-down call with direction 0 leaves
            // Direction at 0.
            Speed = pSpeed;
            Direction = pDirection;
        }

        /// <summary>
        /// Example for X: scanstep 0.1 gives 0x24, 0.003 gives 0x25 (the static code), and 0.5
        /// gives 0x26. The cut-offs are 0.499 and 0.005.
        /// </summary>
        public override void SetStep(float scanstep)
        {
            byte stepsize;
            if (m_Orientation == Orientation.Y)
            {
                stepsize = (byte)G1_Code_Type.Trg_Y_static;
            }
            else
            {
                stepsize = (byte)G1_Code_Type.Trg_X_static;
            }

            if (scanstep < 0.499f)
            {// kleiner als Normal
                if (0.005 < scanstep)
                {// nicht die kleinste Winkelschrittweite
                    --stepsize;
                }
            }
            else
            {// groesser oder gleich Normal
                ++stepsize;
            }

            if (m_ActiveStepSize != stepsize)
            {// unterschiedlich
                bytarr0[0] = stepsize;
                this.m_controlUnit._Write(bytarr0, 1);
                m_ActiveStepSize = stepsize;
            }
        }

        /// <summary>
        /// Read by the base constructor's range check, which needs the span to be at least twice
        /// this.
        /// </summary>
        public override float MinStepSize { get { return 0.1f; } } // minimale Winkelschrittweite
    }
}
