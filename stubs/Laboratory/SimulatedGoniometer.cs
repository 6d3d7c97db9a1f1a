// Stand-in for the goniometer device of the goniophotometer laboratory, as a goniometer laboratory
// hands it out (IGoniometerLab.GetGoniometer: GOCLSetZeroHeadlampPosition, ScreenGrid's photometer
// correction). It reports the position of the SimulatedLaboratory it belongs to and keeps the GOCL
// parameters in memory; resetting them sets a, b, c and r to 0 (d and u are fixed at 0).
namespace Laboratory
{
    using TORDAVAN.UserClient.Devices;
    using TORDAVAN.UserClient.GOCL;

    public class SimulatedGoniometer : IGoniometer, IHaveGOCLParameter
    {
        private readonly SimulatedLaboratory m_Lab;

        public SimulatedGoniometer(SimulatedLaboratory lab)
        {
            m_Lab = lab;
        }

        public float a { get; set; }
        public float b { get; set; }
        public float c { get; set; }
        public float d { get { return 0f; } }
        public float u { get { return 0f; } }
        public float r { get; set; }

        public void ResetGOCLParameters() { a = 0f; b = 0f; c = 0f; r = 0f; }

        /// <summary> the laboratory's absolute position: [0] H, [1] V </summary>
        public float[] GetCurrentAngularPosition() { return new[] { m_Lab.AbsH, m_Lab.AbsV }; }
    }
}
