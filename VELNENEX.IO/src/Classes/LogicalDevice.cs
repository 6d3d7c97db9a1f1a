namespace VELNENEX.IO.Classes
{
    using VELNENEX.Core;

    /// <summary>
    /// Persistent record of a logical device (a measuring channel, a power connection, a mirror
    /// position ...). Commands and laboratories address hardware through the ObjectID of such a
    /// record; the laboratory resolves it to the physical device it is assigned to.
    /// </summary>
    public class LogicalDevice : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "5a0c3e71-2d4f-4b8e-9a61-0c7d1e2f3a01";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public LogicalDevice(IComplexProperty parent) : base(parent) { }
    }
}
