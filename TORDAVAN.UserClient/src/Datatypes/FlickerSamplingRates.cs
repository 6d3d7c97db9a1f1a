/*
 * Stores two integers, FrequencyDivider and Index, each through its own lazily created value
 * property, and lists the selectable sampling rates as fixed ObjectIDs in the nested SamplingRates
 * class. Each property is built by _CreateProperty on the first read of its _prop_ accessor and is
 * keyed by its own field GUID; the plain int properties read and write through that object. The
 * two integers are independent here: setting one does not change the other, and this code derives
 * neither from a rate ID.
 */
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Datatypes
{
    public class FlickerSamplingRates : Singleton
    {
        public const string _ClassIDString = "ca477e9c-75ef-448b-be98-0488b7090e59";

        public FlickerSamplingRates(IComplexProperty parent) : base(parent)
        {
        }

        private IValueProperty<int> _m_prop_FrequencyDivider;
        /// <summary>
        /// Null until the first read; then _CreateProperty receives _fieldID_FrequencyDivider and
        /// the backing field by ref, and the same instance is reused afterwards. Assigning a
        /// non-null object through the setter makes later reads return that object instead of
        /// creating one. Assigning null lets the next read create one again.
        /// </summary>
        public virtual IValueProperty<int> _prop_FrequencyDivider
        {
            get
            {
                if(_m_prop_FrequencyDivider == null)
                {
                    _CreateProperty(_fieldID_FrequencyDivider, ref _m_prop_FrequencyDivider);
                }
                return _m_prop_FrequencyDivider;
            }
            set
            {
                _m_prop_FrequencyDivider = value;
            }
        }
        public int FrequencyDivider
        {
            get
            {
                return _prop_FrequencyDivider.Value;
            }
            set
            {
                _prop_FrequencyDivider.Value = value;
            }
        }

        private IValueProperty<int> _m_prop_Index;
        /// <summary>
        /// Follows the same lazy pattern as _prop_FrequencyDivider, keyed by _fieldID_Index.
        /// </summary>
        public virtual IValueProperty<int> _prop_Index
        {
            get
            {
                if(_m_prop_Index == null)
                {
                    _CreateProperty(_fieldID_Index, ref _m_prop_Index);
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

        public static readonly ObjectID _ClassID = new ObjectID("ca477e9c-75ef-448b-be98-0488b7090e59");

        public static readonly Guid _fieldID_FrequencyDivider = new Guid("7220a52e-1d78-4dba-8dac-33dee441a4d2");
        /// <summary>
        /// This GUID is the same value used for Index in FlickerDataFormat and FlickerRange, so all
        /// three classes store their Index under one field ID.
        /// </summary>
        public static readonly Guid _fieldID_Index = new Guid("92413a67-4d4b-4b62-b401-0d4e9c10a1a3");

        /// <summary>
        /// Twenty-one IDs in seven groups, each a base rate with an Up and a Down neighbour,
        /// ordered from the 526 group down to the 008 group. Choosing a rate means storing or
        /// comparing one of these IDs; nothing here turns an ID into FrequencyDivider or Index.
        /// </summary>
        public static class SamplingRates
        {
            public static readonly ObjectID Rate526Up = new ObjectID("a5620ee7-605c-46df-8d76-b433c077156a");
            public static readonly ObjectID Rate526 = new ObjectID("f2c9b5bd-6e0c-4d14-92f5-8c447b16d3ff");
            public static readonly ObjectID Rate526Down = new ObjectID("8b3e34d2-abfa-46db-b7bc-7fdd345d1306");
            public static readonly ObjectID Rate262Up = new ObjectID("b67ada83-e83d-40b2-bd3e-0dae8f6d73df");
            public static readonly ObjectID Rate262 = new ObjectID("b32d54a6-8bb4-42e2-9a0f-0a7042b1a158");
            public static readonly ObjectID Rate262Down = new ObjectID("94979783-325d-443b-b467-e13eedb60565");
            public static readonly ObjectID Rate131Up = new ObjectID("fe925ed6-4b11-45cc-960c-58be49477387");
            public static readonly ObjectID Rate131 = new ObjectID("2ffaba9e-fb4f-44d0-a283-790992128752");
            public static readonly ObjectID Rate131Down = new ObjectID("bcefcaa9-9531-40e3-a055-a96931e66a93");
            public static readonly ObjectID Rate065Up = new ObjectID("9be7bd94-dc92-4132-86da-c9c95adf31e2");
            public static readonly ObjectID Rate065 = new ObjectID("bfc46a3d-1b63-4617-a164-8d935ce98f98");
            public static readonly ObjectID Rate065Down = new ObjectID("226f7948-52ce-4fcf-bbb1-d5a5cb8f3aff");
            public static readonly ObjectID Rate032Up = new ObjectID("40955e98-1b65-4a28-9ffe-1fac81f88fcf");
            public static readonly ObjectID Rate032 = new ObjectID("b2e13d08-abab-4e52-9cbb-b99c20231675");
            public static readonly ObjectID Rate032Down = new ObjectID("daefb04f-8ca4-48f0-be3a-6aafc08ac225");
            public static readonly ObjectID Rate016Up = new ObjectID("5bdfabd3-c341-4337-8b1b-5257181f2b60");
            public static readonly ObjectID Rate016 = new ObjectID("033c33b9-f6ee-4eec-bddc-c2d27c438273");
            public static readonly ObjectID Rate016Down = new ObjectID("02b813de-9f2f-40f3-b2b6-0434b8ede6db");
            public static readonly ObjectID Rate008Up = new ObjectID("6ad61bb0-eb21-4760-90de-c232a4d8ac55");
            public static readonly ObjectID Rate008 = new ObjectID("67b7f045-5712-4e21-bfe4-46bba14ec854");
            public static readonly ObjectID Rate008Down = new ObjectID("1de4a84d-eb33-4224-a28d-ec51b51b923a");
        }
    }
}
