// Stand-in for the goniometer device of the goniophotometer laboratory, as a goniometer laboratory
// hands it out (IGoniometerLab.GetGoniometer: GOCLSetZeroHeadlampPosition, ScreenGrid's photometer
// correction). It reports the position of the SimulatedLaboratory it belongs to and keeps the GOCL
// parameters in memory; resetting them sets a, b, c and r to 0 (d and u are fixed at 0). A photometer
// reading of the laboratory (in the distribution's unit at its distance) turns into luminous intensity
// by the inverse square law.
namespace Laboratory
{
    using TORDAVAN.General;
    using TORDAVAN.UserClient.Devices;
    using TORDAVAN.UserClient.GOCL;

    public class SimulatedGoniometer : IGoniometer, IHaveGOCLParameter, IComputeDSHV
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

        /// <summary> cd of a reading at H, V; the photometer is the laboratory itself (its distribution's distance and unit) </summary>
        public double ComputeLuminousIntensity(double illuminance, double h, double v, VELNENEX.Core.Object photometer)
        {
            var reading = new ResultPoint(1, m_Lab.Distance, m_Lab.Unit, (float)h, (float)v, (float)illuminance);
            return new Scope(Result.ResultUnit.Candela, m_Lab.Distance).Translate(reading).E;
        }
    }
}
