/*
 * Drives a ZALDEDEX.IO.Conrad.RelayCard1977x0 for COM clients. The card is held in the base
 * ELVIFEN42Device field and reached through the RelayCard cast.
 */
using ZALDEDEX.IO.Conrad;

namespace SYREREX
{
    /// <summary>
    /// Controls a ZALDEDEX.IO.Conrad.RelayCard
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDevice), typeof(IRelayCard197730))]
    [System.Runtime.InteropServices.Guid("DFF4BF3D-B16B-47B8-AEE3-107D7592E14B")]
    public class RelayCard197730 : Device, IRelayCard197730
    {
        internal ZALDEDEX.IO.Conrad.RelayCard1977x0 RelayCard
        {
            // Casts on each access, so it throws InvalidCastException if ELVIFEN42Device was
            // replaced with another type.
            get { return (ZALDEDEX.IO.Conrad.RelayCard1977x0)ELVIFEN42Device; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RelayCard197730()
        {
            // The only constructor always creates a new card object, so no existing card can be
            // wrapped.
            ELVIFEN42Device = new ZALDEDEX.IO.Conrad.RelayCard1977x0();
        }

        /// <summary>
        /// int NumberOfBoards
        /// </summary>
        public int NumberOfBoards
        {
            get { return RelayCard.NumberOfBoards; }
        }

        /// <summary>
        /// void SetRelay(int relayNo, bool on)
        /// </summary>
        public void SetRelay(int relayNo, bool on)
        {
            // The relay number is passed on as given; this wrapper checks neither its range nor
            // its numbering base.
            RelayCard.RelaySet(relayNo, on);
        }
    }
}
