// Stand-in for the cut-off line projector of the goniophotometer laboratory (the laser projector
// that CutOffProjection finds among the laboratory's devices). It is a stored device in the
// Devices of a laboratory; nothing is projected, it records what it is told to show (display
// type, offsets and scale) in memory.
namespace Laboratory
{
    using TORDAVAN.UserClient.Devices;

    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    public class SimulatedProjector : PhysicalDevice, IProjectCutOffLines
    {
        public new const string _ClassIDString = "9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1e02";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public SimulatedProjector(IComplexProperty parent) : base(parent) { }

        public ObjectID DisplayingObject { get; private set; }
        public float OffsetX { get; private set; }
        public float OffsetY { get; private set; }
        public float Scale { get; private set; }

        public void DisplayCutOffLine(ObjectID cutoffDisplaytype) { DisplayingObject = cutoffDisplaytype; }
        public void SetOffsetAndScale(float offsetx, float offsety, float scale) { OffsetX = offsetx; OffsetY = offsety; Scale = scale; }
        public void ClearDisplay() { DisplayingObject = ObjectID.Null; }
    }
}
