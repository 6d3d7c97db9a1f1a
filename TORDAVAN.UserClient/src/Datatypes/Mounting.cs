/*
 * Mounting is an ApplicationEnum whose choices are the seven static ObjectIDs Left, Middle, Right,
 * Symmetrical, Horizontal, FaceUp and FaceDown, next to the class identity in _ClassID; each
 * instance adds nothing but a pass-through _Initialize.
 */
using VELNENEX.Core;
using Tools.General;

namespace TORDAVAN.UserClient.Datatypes
{
    public class Mounting : ApplicationEnum
    {
        /// <summary>
        /// Same text as _ClassID; keep them identical.
        /// </summary>
        public const string _ClassIDString = "7e4117e5-4711-e747-0006-000000000001";
        public static new readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-e747-0006-000000000001");
        /// <summary>
        /// Static readonly, so each option ID is created once when the type is first used and
        /// shared by all code that names it.
        /// </summary>
        public static readonly ObjectID Left = new ObjectID("7e4117e5-4711-e70b-0006-000000000002");
        public static readonly ObjectID Middle = new ObjectID("5c1614b7-ca33-42ef-8349-3acb88460d61");
        public static readonly ObjectID Right = new ObjectID("7e4117e5-4711-e70b-0006-000000000003");
        public static readonly ObjectID Symmetrical = new ObjectID("1f99ae5b-8380-4a3a-a681-8d8ab20542c1");
        public static readonly ObjectID Horizontal = new ObjectID("c71c12b7-878d-4ffd-b8ad-ae0ba45c4de2");
        public static readonly ObjectID FaceUp = new ObjectID("180e4c5a-6c1d-4704-b8bb-def269569b78");
        public static readonly ObjectID FaceDown = new ObjectID("bc6538c5-6cb9-4ffa-90f6-45dcfd648bfd");
        // CONSTRUCTION
        public Mounting(IComplexProperty parent) : base(parent) { }
        #region Initialization

        // Initializes the object after creation, but not as part of the constructor because initialization requires an
        // already established CoreClient connection
        public override void _Initialize()
        {
            // Only forwards to the base, so a Mounting initializes exactly as an ApplicationEnum
            // does.
            base._Initialize();
        }
        #endregion
    }
}
