namespace VELNENEX.IO.Classes
{
    using VELNENEX.Core;

    /// <summary>
    /// Persistent record of a piece of hardware (a photometer head, a power supply, a projector
    /// ...). Subclasses that drive a real connection override IsOpen.
    /// </summary>
    public class PhysicalDevice : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "5a0c3e71-2d4f-4b8e-9a61-0c7d1e2f3a02";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public PhysicalDevice(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// A device without a connection of its own has nothing to open, so it counts as open.
        /// </summary>
        public virtual bool IsOpen()
        {
            return true;
        }
    }
}
