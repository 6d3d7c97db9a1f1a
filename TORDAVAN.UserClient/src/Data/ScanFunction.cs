/*
 * Defines a repository-stored object that carries a function name and a source type reference.
 * Both values sit in value properties that _CreateProperty binds to their field IDs on first
 * access. The public FunctionName and SourceType read and write each property's Value.
 */
using log4net;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Data
{
    public class ScanFunction : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "c5808542-f8e2-4bd4-8884-edcb57030cba";
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID("c5808542-f8e2-4bd4-8884-edcb57030cba");


        public static readonly Guid _fieldID_FunctionName = new Guid("248813df-581b-4718-a974-29ea4e8f73f2");

        private IValueProperty<string> _m_prop_FunctionName;
        /// <summary>
        /// Stays null until it is first read, and assigning through the setter replaces the
        /// property without the lazy creation.
        /// </summary>
        public virtual IValueProperty<string> _prop_FunctionName
        {
            get
            {
                if (this._m_prop_FunctionName == null)
                    this._CreateProperty(ScanFunction._fieldID_FunctionName, ref this._m_prop_FunctionName);
                return this._m_prop_FunctionName;
            }
            set => this._m_prop_FunctionName = value;
        }
        public string FunctionName { get => this._prop_FunctionName.Value; set => this._prop_FunctionName.Value = value; }


        public static readonly Guid _fieldID_SourceType = new Guid("6db4760e-966d-4e2d-b615-500517223dd0");

        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_SourceType;
        /// <summary>
        /// Holds an ObjectID rather than text; reading SourceType goes through this getter, so the
        /// property exists before its Value is used.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_SourceType
        {
            get
            {
                if (this._m_prop_SourceType == null)
                    this._CreateProperty(ScanFunction._fieldID_SourceType, ref this._m_prop_SourceType);
                return this._m_prop_SourceType;
            }
            set => this._m_prop_SourceType = value;
        }
        public VELNENEX.Core.ObjectID SourceType { get => this._prop_SourceType.Value; set => this._prop_SourceType.Value = value; }

        public ScanFunction(VELNENEX.Core.IComplexProperty parent)
          : base(parent)
        {
        }
    }
}
