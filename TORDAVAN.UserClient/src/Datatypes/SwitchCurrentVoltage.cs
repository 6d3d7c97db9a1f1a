using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of the regulated quantity of a power supply: current or voltage.
    /// </summary>
    public class SwitchCurrentVoltage : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f02";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly ObjectID sllCurrent = new ObjectID("52b7382b-567c-48da-8285-5146320d9d69");
        public static readonly ObjectID sllVoltage = new ObjectID("f823f230-82a3-4761-89d9-eb05b2cae19d");
        // CONSTRUCTION
        public SwitchCurrentVoltage(IComplexProperty parent) : base(parent) { }
    }
}
