/*
 * PowerMux is a Singleton that names eight mux ObjectIDs plus highbeam and lowbeam, and stores one
 * integer Index per instance behind a lazily created IValueProperty. The two static getMUXid
 * overloads translate between the eight mux IDs and the numbers 1 to 8 in both directions, using 0
 * and ObjectID.Null for anything outside that set.
 */
using System;
using VELNENEX.Core;
using Tools.General;

namespace TORDAVAN.UserClient.Datatypes
{
    public class PowerMux : Singleton
    {
        /// <summary>
        /// Same text as _ClassID; keep them identical.
        /// </summary>
        public const string _ClassIDString = "7e4117e5-4711-e747-0010-000000000001";
        public static new readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-e747-0010-000000000001");
        public static readonly ObjectID mux1 = new ObjectID("6a221300-79c3-4316-89d1-42fb8d108568");
        public static readonly ObjectID mux2 = new ObjectID("39e5fc9b-7d0b-445f-b39e-c12053a64745");
        public static readonly ObjectID mux3 = new ObjectID("d88c8553-4cd5-4d9f-acc8-280f93339f24");
        public static readonly ObjectID mux4 = new ObjectID("f33fe345-5959-43f7-8507-a426c2543ae3");
        public static readonly ObjectID mux5 = new ObjectID("c274deb9-3e55-46ee-bbe7-f95f526e568b");
        public static readonly ObjectID mux6 = new ObjectID("68711aec-9801-4e5e-8d33-200f49f3e4da");
        public static readonly ObjectID mux7 = new ObjectID("1fb7b470-e9d9-4474-9b91-b093c88158ca");
        public static readonly ObjectID mux8 = new ObjectID("ae25fb9e-dece-4afb-931c-d53b57136065");

        /// <summary>
        /// highbeam and lowbeam are not part of the getMUXid mapping, so getMUXid(highbeam) returns
        /// 0.
        /// </summary>
        public static readonly ObjectID highbeam = new ObjectID("7e4117e5-4711-e70b-0010-000000000002");
        public static readonly ObjectID lowbeam = new ObjectID("7e4117e5-4711-e70b-0010-000000000001");
        public static readonly Guid _fieldID_Index = new Guid("cd365c9e-6fcf-42b2-8b35-fb8bf97807c8");
        // IMPLEMENTATION

        #region Field _prop_Index

        private IValueProperty<int> _m_prop_Index = null;
        public virtual IValueProperty<int> _prop_Index
        {
            get
            {
                // Created on first access through base._CreateProperty and cached; setting
                // _prop_Index replaces the cached object.
                if (_m_prop_Index == null)
                {
                    base._CreateProperty(_fieldID_Index, ref _m_prop_Index);
                }

                return _m_prop_Index;
            }
            set
            {
                _m_prop_Index = value;
            }
        }
        public int Index
        {
            get
            {
                return _prop_Index.Value;
            }
            set
            {
                _prop_Index.Value = value;
            }
        }

        #endregion

        // CONSTRUCTION
        public PowerMux(IComplexProperty parent) : base(parent) {
        }
        #region Initialization

        // Initializes the object after creation, but not as part of the constructor because initialization requires an
        // already established CoreClient connection
        public override void _Initialize()
        {
            // Only forwards to the base, so a PowerMux initializes exactly as its base does.
            base._Initialize();
        }
        #endregion

        
        /// <summary>
        /// Tests the eight IDs in order with Equals and returns the number of the first match; for
        /// example mux5 gives 5. Any other ID, highbeam and lowbeam included, gives 0, which is
        /// never a valid mux number here.
        /// </summary>
        public static int getMUXid(ObjectID muxobjid) {
            if (muxobjid.Equals(mux1))
                return 1;
            if (muxobjid.Equals(mux2))
                return 2;
            if (muxobjid.Equals(mux3))
                return 3;
            if (muxobjid.Equals(mux4))
                return 4;
            if (muxobjid.Equals(mux5))
                return 5;
            if (muxobjid.Equals(mux6))
                return 6;
            if (muxobjid.Equals(mux7))
                return 7;
            if (muxobjid.Equals(mux8))
                return 8;
            return 0;
        }

        /// <summary>
        /// Inverse of the ID overload for 1 through 8: getMUXid(getMUXid(3)) returns 3. Any other
        /// number, such as 0 or 9, returns ObjectID.Null rather than throwing.
        /// </summary>
        public static ObjectID getMUXid(int mux)
        {
            switch (mux)
            {
                case 1: return mux1;
                case 2: return mux2;
                case 3: return mux3;
                case 4: return mux4;
                case 5: return mux5;
                case 6: return mux6;
                case 7: return mux7;
                case 8: return mux8;

            }
            return ObjectID.Null;
        }
    }
}
