/*
 * Defines the modulation choices for IEC 61547 flicker as fixed ObjectIDs and stores one float,
 * CPM, through a lazily created value property keyed by _fieldID_CPM. GetAllOptions gives the
 * choices in a fixed order for callers that enumerate them. The CPM value and the option IDs are
 * not tied together in this code, and nothing here converts one into the other.
 */
using System;
using System.Collections.Generic;
using log4net;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class FlickerIEC61547Modulation : Singleton
    {
        public const string _ClassIDString = "b877ef8b-4c84-46a4-bdb6-86fa9a91af41";
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FlickerIEC61547Modulation(IComplexProperty parent) : base(parent)
        {
        }

        private IValueProperty<float> _m_prop_CPM;
        /// <summary>
        /// Created on the first read through _CreateProperty with _fieldID_CPM. Later reads return
        /// the same instance until the setter replaces it.
        /// </summary>
        public virtual IValueProperty<float> _prop_CPM
        {
            get
            {
                if(_m_prop_CPM == null)
                {
                    _CreateProperty(_fieldID_CPM, ref _m_prop_CPM);
                }
                return _m_prop_CPM;
            }
            set
            {
                _m_prop_CPM = value;
            }
        }
        /// <summary>
        /// Reading or writing CPM goes through _prop_CPM, so the first access of either kind
        /// creates the property.
        /// </summary>
        public float CPM
        {
            get
            {
                return _prop_CPM.Value;
            }
            set
            {
                _prop_CPM.Value = value;
            }
        }
        /// <summary>
        /// An iterator, so nothing runs until enumeration. Each enumeration yields the same eight
        /// IDs again: AllModulations first, then the CPM options in order from CPM0 up to CPM4800.
        /// </summary>
        public static IEnumerable<ObjectID> GetAllOptions()
        {
            yield return AllModulations;
            yield return CPM0;
            yield return CPM39;
            yield return CPM110;
            yield return CPM1056;
            yield return CPM1620;
            yield return CPM4000;
            yield return CPM4800;
        }

        // Enums
        
        public static readonly ObjectID _ClassID = new ObjectID("b877ef8b-4c84-46a4-bdb6-86fa9a91af41");
        public static readonly ObjectID AllModulations = new ObjectID("e18a6f53-6013-46e9-981e-6f503d4dd60d");
        public static readonly ObjectID CPM0 = new ObjectID("66914ced-c195-4831-8811-db07c7b7048e"); // 0_CPM
        public static readonly ObjectID CPM39 = new ObjectID("300f9673-3955-4034-ad25-8051b0219de4"); // 39_CPM
        public static readonly ObjectID CPM110 = new ObjectID("6cabacb5-e455-4b8c-b253-7f637cf89634"); // 110_CPM
        public static readonly ObjectID CPM1056 = new ObjectID("7f4962b0-073b-4935-bdac-f5daff0e364c"); // 1056_CPM
        public static readonly ObjectID CPM1620 = new ObjectID("bde22bff-7e85-4900-87fe-3363c49f634b"); // 1620_CPM
        public static readonly ObjectID CPM4000 = new ObjectID("830c06e2-6464-4437-8820-f1e4ea81063e"); // 4000_CPM
        public static readonly ObjectID CPM4800 = new ObjectID("9b174102-7223-4487-889b-9689778b0ca2"); // 4800_CPM

        public static readonly Guid _fieldID_CPM = new Guid("aad660e7-c4b8-4d36-bfb5-87741a476f81");
    }
}
