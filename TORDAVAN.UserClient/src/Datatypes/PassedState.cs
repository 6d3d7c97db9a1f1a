/*
 * PassedState derives directly from VELNENEX.Core.Object and pairs five static outcome IDs (OK,
 * NotOK, MaybeOK, NoLimits, Error) with one stored integer, Index. The Index value lives in an
 * IValueProperty created on first access through base._CreateProperty, keyed by _fieldID_Index,
 * and cached afterward.
 */
using VELNENEX.Core;
using Tools.General;
using Tools.Lighting;
using Tools.Math;
using System;
using TORDAVAN.UserClient.MeasurementCombination.Matching;

namespace TORDAVAN.UserClient.Datatypes
{
    public class PassedState : VELNENEX.Core.Object
    {
        /// <summary>
        /// Same text as _ClassID; keep them identical.
        /// </summary>
        public const string _ClassIDString = "fd14756b-fa36-4a46-b297-2fcf7ec52ef7";
        public static new readonly ObjectID _ClassID = new ObjectID("fd14756b-fa36-4a46-b297-2fcf7ec52ef7");
        /// <summary>
        /// These IDs are static and shared by all instances; Index is a separate per-instance value
        /// that does not read or write them.
        /// </summary>
        public static readonly ObjectID OK = new ObjectID("90e60062-4bf1-4ac9-b1fd-8c80bc10e1ba");
        public static readonly ObjectID NotOK = new ObjectID("d381aa88-f8ac-40a9-8698-88438cfb76ed");
        public static readonly ObjectID MaybeOK = new ObjectID("00237059-56e8-4817-af51-1f0a8131f219");
        public static readonly ObjectID NoLimits = new ObjectID("0e82b2d3-9d27-4003-886f-66951046f1ee");
        public static readonly ObjectID Error = new ObjectID("abc677f0-89f3-4d83-be4a-e2b9fcda09eb");
        public static readonly Guid _fieldID_Index = new Guid("92413a67-4d4b-4b62-b401-0d4e9c10a1a3");
        // IMPLEMENTATION

        #region Field _prop_Index

        private IValueProperty<int> _m_prop_Index = null;
        public virtual IValueProperty<int> _prop_Index
        {
            get
            {
                // First access creates the property object; assigning _prop_Index replaces it, and
                // assigning null makes the next read create it again.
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
        /// <summary>
        /// Reading Index also creates the property object if none exists yet.
        /// </summary>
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
        public PassedState(IComplexProperty parent) : base(parent)
        {
        }
    }
}
