/*
 * Hands out year-prefixed sequence numbers under a lock kept in the counter's own persisted
 * fields. IncrementObjectIndex looks up the target object and, if it implements IIndexProperty,
 * calls Increment with the target's ID as the lock token. Increment takes the lock through
 * _m_IsLocked, which writes the token into LockObject, synchronizes the repository and checks that
 * the token is still there. It retries, may clear a lock held for more than ten seconds, then
 * advances Index, records LastObject and LastTime, releases the lock and synchronizes again.
 * Index, LastTime, LastObject and LockObject are lazily created value properties.
 */
using System;
using VELNENEX.Core.Types.Basic;
using VELNENEX.Core.Types.Common;
using VELNENEX.Core.Types.Common.MCF;
using VELNENEX.Core.Types.Object_;
using static VELNENEX.Core.Types.Type;
using VELNENEX.Core.Types.Value;

namespace VELNENEX.Core
{
	using System.Runtime.CompilerServices;

    using Type = System.Type;

    public class Counter :  Object
    {
		new public const string _ClassIDString = "4431493b-d89f-41de-884f-772463083e94";
		new public static readonly ObjectID _ClassID = new ObjectID (_ClassIDString);
        
		public static readonly Guid _fieldID_Index = new Guid("6db3a7f2-86a1-42b4-9451-eb8c2a6a7aff");
		/// <summary>
		/// Static field descriptor, null until it is assigned through _field_Index.
		/// </summary>
		internal static ComplexField _m_field_Index = null;
		[ComplexValueProperty(Type="7136c40a-241f-49dc-8e95-53b98b406bf5")]
		IValueProperty<System.Int32> _m_prop_Index;

		public static readonly Guid _fieldID_LastTime = new Guid("77144ad3-61d0-487e-bdb8-4d3e3ad3cc64");
		internal static ComplexField _m_field_LastTime = null;
		[ComplexValueProperty(Type="c868ab04-9c50-414d-8651-f595d86a75b7")]
		IValueProperty<DateTime> _m_prop_LastTime;

		public static readonly Guid _fieldID_LastObject = new Guid("0097c6d3-62ca-4be6-8a0d-c7bced7f4508");
		internal static ComplexField _m_field_LastObject = null;
		[ComplexValueProperty(Type="83fdce7b-c18b-412f-b5f2-9c9f4cb44aab")]
		IValueProperty<ObjectID> _m_prop_LastObject;

		public static readonly Guid _fieldID_LockObject = new Guid("9723a92a-40c4-4f3c-a369-bf24748b5ded");
		internal static ComplexField _m_field_LockObject = null;
		[ComplexValueProperty(Type="83fdce7b-c18b-412f-b5f2-9c9f4cb44aab")]
		IValueProperty<ObjectID> _m_prop_LockObject;

		#region Public Constructors

		public Counter(IComplexProperty parent): base(parent) { }

		#endregion

        public void IncrementObjectIndex (ObjectID objectID)
        {
            // Returns without change when the object is absent or lacks IIndexProperty. A 0 from
            // Increment means the lock was not obtained, and the index is left as it is.
            var targetObject = this._Repository.tryGet<Core.Object> (objectID);

            if (targetObject == null)
                return;

            var targetIndex = (targetObject as Core.IIndexProperty);

            if (targetIndex == null)
                return;

            var nextIndex = this.Increment (objectID);

            if (nextIndex != 0)
                targetIndex.Index = nextIndex;
        }

        int Increment (ObjectID lockObjectId)
        {
            var locked = _m_IsLocked (lockObjectId);

            // Retries the lock up to ten more times after the first attempt, eleven attempts in
            // all, with no pause between them. While another token holds LockObject, each attempt
            // returns false at once without synchronizing.
            for (int i=0; !locked && i<10; ++i, locked = _m_IsLocked (lockObjectId))
            {}

            if (!locked)
            {
                if (LockObject.IsValid ())
                {
                    // A held lock counts as stale when LastTime, written by the last completed
                    // increment, is more than ten seconds ago. The lock is then cleared, the
                    // change is synchronized, and one more attempt is made.
                    var delta = System.DateTime.Now.Subtract (LastTime);

                    if (10 < delta.TotalSeconds)
                    {
                        LockObject = ObjectID.Null;

                        _Application._Tumalwas (100);
                        _Repository._Synchronize ();

                        locked = _m_IsLocked (lockObjectId);
                    }
                }
            }

            if (!locked)
                return 0;

            var lastYear = LastTime.Year;
            var currentYear = System.DateTime.Now.Year;

            // The sequence restarts at 1 whenever the year of LastTime differs from the current
            // year; otherwise it continues from the stored Index.
            if (lastYear == currentYear)
            {
                Index += 1;
            }
            else
            {
                Index = 1;
            }

            // The year offset times 10000, plus the sequence: offset 24 with Index 37 gives
            // 240037. An Index of 10000 or more carries into the year digits, so offset 24 with
            // Index 10000 gives 250000.
            var nextIndex = ((currentYear - 2000) * 10000) + Index;

            LastObject = lockObjectId;
            LastTime = System.DateTime.Now;
            // Clearing LockObject releases the lock; the synchronize below then runs with Index,
            // LastObject, LastTime and the release all updated.
            LockObject = ObjectID.Null;

            Console.WriteLine ("Neuer Index {0} für ObjectID {1}", Index.ToString (), LastObject.ToString ());

            _Repository._Synchronize ();

            return nextIndex;
        }

        bool _m_IsLocked (ObjectID lockObjectId)
        {
            // Claims the lock only when it is free: the token is written, _Tumalwas(100) is called
            // and the repository is synchronized, and the result is whether LockObject still
            // equals the token afterwards. When another value is already stored, returns false
            // without writing.
            if (LockObject.IsNull ())
            {
                LockObject = lockObjectId;

                _Application._Tumalwas (100);
                _Repository._Synchronize ();

                return LockObject.Equals (lockObjectId);
            }

            return false;
        }

        #region Properties

        static public ComplexField _field_Index
        {
            get
            {
                return _m_field_Index; 
            }
            set
            {
                _m_field_Index = value;
            }
        }

		/// <summary> 
        /// P:Counter.Index
        /// </summary>
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<System.Int32> _prop_Index 
        { 
            get 
            { 
                // Created on first access through _CreateProperty with this field's ID; the
                // LastTime, LastObject and LockObject properties follow the same pattern.
                if (_m_prop_Index == null)
					this._CreateProperty<IValueProperty<System.Int32>> (_fieldID_Index, ref _m_prop_Index); 

                return _m_prop_Index; 
            } 
            set
            { 
                _m_prop_Index = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.Counter.Index
        /// </summary>
		public System.Int32 Index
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
		static public ComplexField _field_LastTime
        {
            get
            {
                return _m_field_LastTime; 
            }
            set
            {
                _m_field_LastTime = value;
            }
        }

		/// <summary> 
        /// P:Counter.LastTime
        /// </summary>
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<DateTime> _prop_LastTime 
        { 
            get 
            { 
                if (_m_prop_LastTime == null)
					this._CreateProperty<IValueProperty<DateTime>> (_fieldID_LastTime, ref _m_prop_LastTime); 

                return _m_prop_LastTime; 
            } 
            set
            { 
                _m_prop_LastTime = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.Counter.LastTime
        /// </summary>
		public DateTime LastTime
		{
			get
			{
				return _prop_LastTime.Value; 
			}
			set
			{
				_prop_LastTime.Value = value; 
			}
		}
		static public ComplexField _field_LastObject
        {
            get
            {
                return _m_field_LastObject; 
            }
            set
            {
                _m_field_LastObject = value;
            }
        }

		/// <summary> 
        /// P:Counter.LastObject
        /// </summary>
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<ObjectID> _prop_LastObject 
        { 
            get 
            { 
                if (_m_prop_LastObject == null)
					this._CreateProperty<IValueProperty<ObjectID>> (_fieldID_LastObject, ref _m_prop_LastObject); 

                return _m_prop_LastObject; 
            } 
            set
            { 
                _m_prop_LastObject = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.Counter.LastObject
        /// </summary>
		public ObjectID LastObject
		{
			get
			{
				return _prop_LastObject.Value; 
			}
			set
			{
				_prop_LastObject.Value = value; 
			}
		}
		static public ComplexField _field_LockObject
        {
            get
            {
                return _m_field_LockObject; 
            }
            set
            {
                _m_field_LockObject = value;
            }
        }

		/// <summary> 
        /// P:Counter.LockObject
        /// </summary>
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<ObjectID> _prop_LockObject 
        { 
            get 
            { 
                if (_m_prop_LockObject == null)
					this._CreateProperty<IValueProperty<ObjectID>> (_fieldID_LockObject, ref _m_prop_LockObject); 

                return _m_prop_LockObject; 
            } 
            set
            { 
                _m_prop_LockObject = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.Counter.LockObject
        /// </summary>
		public ObjectID LockObject
		{
			// A null ObjectID here means the counter is unlocked; any other value is the token of
			// the caller that holds the lock.
			get
			{
				return _prop_LockObject.Value; 
			}
			set
			{
				_prop_LockObject.Value = value; 
			}
		}
		#endregion
	}
}
