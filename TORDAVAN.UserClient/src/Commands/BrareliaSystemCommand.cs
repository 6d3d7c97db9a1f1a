using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Message to send to BRARELIA Center
    /// </summary>
    public class BrareliaSystemCommand : Command
    {
        #region  Text

        /// <summary>
        /// Property for reflection of 'Text'.
        /// </summary>
        public static readonly Guid _fieldID_Text = new Guid("896f6352-19cd-47ed-82ec-424ee68a2cfb");

        /// <summary>
        /// Property 'Text'.
        /// </summary>
        /// <value>
        /// The Text property.
        /// </value>
        public virtual IValueProperty<string> _prop_Text
        {
            get
            {

                if (_m_prop_Text == null)
                {
                    _CreateProperty(_fieldID_Text, ref _m_prop_Text);
                }
                return _m_prop_Text;
            }
            set { _m_prop_Text = value; }
        }
        private IValueProperty<string> _m_prop_Text;

        /// <summary>
        /// Value of property 'Text'.
        /// </summary>
        /// <value>
        /// The Text.
        /// </value>
        public string Text
        {
            get { return _prop_Text.Value; }
            set { _prop_Text.Value = value; }
        }

        #endregion

        /// <summary>
        /// Construct a new empty instance of BrareliaSystemCommand.
        /// </summary>
        /// <param name="parent">Value property of type BrareliaSystemCommand.</param>
        public BrareliaSystemCommand(IComplexProperty parent)
            : base(parent)
        {
            // nothing to do yet
        }
        #region  Class Identification

        /// <summary>
        /// BrareliaSystemCommand class identifier.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("105080ff-7b0c-4263-86f4-3efe0554194e");
        #endregion

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public override ObjectID Execute(ILaboratory labor)
        {
            // The message is sent only when execution could start; otherwise the command only
            // stops.
            if (StartExecuting(labor))
            {
                // Text is passed unchanged, with no check for empty or null text; the false flag
                // is passed as given.
                labor._HCGLSystemMessage(Text, false);

                m_ExecuteState = CommandState.csDone;
            }
            return StopExecuting(labor);
        }
    }
}
