/*
 * Translates command states between six fixed ObjectID constants and the integer codes 1 to 6, and
 * carries a Date and a Message string for a command. The two GetCommandState overloads are inverse
 * lookups. They agree only on codes 1 to 6: an unmatched ID becomes 0, and any other integer
 * becomes ObjectID.Null. Date and Message read and write through lazily created value properties.
 * Each property is made by _CreateProperty under its field Guid the first time it is read.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class CommandState : Singleton
    {
        #region constructor
        public CommandState(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region static methods
        /// <summary>
        /// Compares the ID with each constant in declaration order using == and returns the
        /// position of the first match, so csDone gives 3 and csAbort gives 6.
        /// </summary>
        public static int GetCommandState(ObjectID state)
        {
            // 0 is the result for any ID that matches none of the six constants.
            int ret = 0;

            if (state == csNotDone)
            {
                ret = 1;
            }
            else if (state == csExecuting)
            {
                ret = 2;
            }
            else if (state == csDone)
            {
                ret = 3;
            }
            else if (state == csSaved)
            {
                ret = 4;
            }
            else if (state == csError)
            {
                ret = 5;
            }
            else if (state == csAbort)
            {
                ret = 6;
            }

            return ret;
        }

        /// <summary>
        /// Reverse lookup of the first overload, so 5 gives csError. 0, negative numbers and
        /// anything above 6 leave ret at ObjectID.Null.
        /// </summary>
        public static ObjectID GetCommandState(int state)
        {
            ObjectID ret = ObjectID.Null;
            if (state == 1)
            {
                ret = csNotDone;
            }
            else if (state == 2)
            {
                ret = csExecuting;
            }
            else if (state == 3)
            {
                ret = csDone;
            }
            else if (state == 4)
            {
                ret = csSaved;
            }
            else if (state == 5)
            {
                ret = csError;
            }
            else if (state == 6)
            {
                ret = csAbort;
            }

            return ret;
        }
        #endregion

        #region public attributes
        /// <summary>
        /// The two GetCommandState overloads map these six IDs, in declaration order, to the codes
        /// 1 through 6.
        /// </summary>
        public static readonly ObjectID csNotDone = new ObjectID("7E4117E5-4711-E70B-0001-000000000001");
        public static readonly ObjectID csExecuting = new ObjectID("7E4117E5-4711-E70B-0001-000000000002");
        public static readonly ObjectID csDone = new ObjectID("7E4117E5-4711-E70B-0001-000000000003");
        public static readonly ObjectID csSaved = new ObjectID("7E4117E5-4711-E70B-0001-000000000004");
        public static readonly ObjectID csError = new ObjectID("7E4117E5-4711-E70B-0001-000000000005");
        public static readonly ObjectID csAbort = new ObjectID("7E4117E5-4711-E70B-0001-000000000006");
        #endregion


        #region fields
        /// <summary>
        /// Backing property for Date. It stays null until _prop_Date is first read.
        /// </summary>
        private IValueProperty<string> _m_prop_Date;
        /// <summary>
        /// Key passed to _CreateProperty when the Date property is created.
        /// </summary>
        public static readonly Guid _fieldID_Date = new Guid("7e4117e5-4711-f1ed-e701-000000000002");
        private IValueProperty<string> _m_prop_Message;
        public static readonly Guid _fieldID_Message = new Guid("7e4117e5-4711-f1ed-e701-000000000003");
        #endregion


        #region methods for base access
        public override void _Initialize()
        {
            base._Initialize();
        }

        /// <summary>
        /// Creates the backing property on the first get, keyed by _fieldID_Date, and returns the
        /// same instance afterwards. Setting null makes the next get create a new one.
        /// </summary>
        public virtual IValueProperty<string> _prop_Date
        {
            get
            {
                if (_m_prop_Date == null)
                    _CreateProperty(_fieldID_Date, ref _m_prop_Date);
                return _m_prop_Date;
            }
            set
            {
                _m_prop_Date = value;
            }
        }

        /// <summary>
        /// Goes through _prop_Date, so the first read or write of Date also creates the property.
        /// </summary>
        public string Date
        {
            get
            {
                return _prop_Date.Value;
            }
            set
            {
                _prop_Date.Value = value;
            }
        }

        /// <summary>
        /// Same lazy creation as _prop_Date, keyed by _fieldID_Message.
        /// </summary>
        public virtual IValueProperty<string> _prop_Message
        {
            get
            {
                if (_m_prop_Message == null)
                    _CreateProperty(_fieldID_Message, ref _m_prop_Message);
                return _m_prop_Message;
            }
            set
            {
                _m_prop_Message = value;
            }
        }

        /// <summary>
        /// Goes through _prop_Message, so the first access creates the backing property.
        /// </summary>
        public string Message
        {
            get
            {
                return _prop_Message.Value;
            }
            set
            {
                _prop_Message.Value = value;
            }
        }

        #endregion
    }
}
