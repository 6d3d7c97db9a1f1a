using System;

namespace ZALDEDEX.IO
{
    public sealed class GpibAddr : IAddress
    {
        public short Ud { get; set; }

        public byte PA { get; private set; }

        public byte SA { get; private set; }

        /// <summary>
        /// Primary address must be 0..31; secondary address is either 0 for none or 96..126.
        /// Anything else throws, and Ud is reset to -1 on every valid set.
        /// </summary>
        void SetAddr(int pa, int sa)
        {
            if ((pa < 0 || pa > 31) || (sa != 0 && (sa < 96 || sa > 126)))
            {
                throw new OverflowException("Illegal GPIB address");
            }

            PA = (byte)pa;
            SA = (byte)sa;
            Ud = -1;
        }

        /// <summary>
        /// Accepts "pa" or "pa,sa", for example "5,96" gives PA 5 and SA 96. A comma at position 0
        /// is not treated as a separator, so the whole string goes to byte.Parse and fails.
        /// </summary>
        public GpibAddr(string s)
        {
            int pos;
            byte pa;
            byte sa = 0;
            if ((pos = s.IndexOf(',')) > 0)
            {
                pa = byte.Parse(s.Substring(0, pos));
                sa = byte.Parse(s.Substring(pos + 1));
            }
            else
            {
                pa = byte.Parse(s);
            }
            
            SetAddr(pa, sa);
        }

        public GpibAddr(int pa, int sa = 0)
        {
            SetAddr(pa, sa);
        }

        public static implicit operator GpibAddr(int pa) => new GpibAddr(pa, 0);

        /// <summary>
        /// Formats back to the same "pa" or "pa,sa" shape, leaving out the secondary address when
        /// it is 0.
        /// </summary>
        public override string ToString() => string.Format("{0}{1}", PA, (SA == 0 ? string.Empty : "," + SA.ToString()));
   }
}
