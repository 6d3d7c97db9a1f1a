using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of what a goniometer switch command does with its relay: on, off or toggle.
    /// </summary>
    public class SwitchAction : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f07";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly ObjectID On = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2301");
        public static readonly ObjectID Off = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2302");
        public static readonly ObjectID Toggle = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2303");

        // CONSTRUCTION
        public SwitchAction(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// 1 for On, -1 for Toggle, 0 for Off and any other ID.
        /// </summary>
        public static int _Action(ObjectID action)
        {
            if (action.Equals(On))
                return 1;
            if (action.Equals(Toggle))
                return -1;
            return 0;
        }
    }
}
