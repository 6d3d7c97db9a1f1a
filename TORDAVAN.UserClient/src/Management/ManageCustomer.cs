/*
 * Adds one ProjectDict value, an expression over object IDs, to the customer management page;
 * everything else comes from DesktopExplorer. The public ProjectDict reads and writes go through
 * _prop_ProjectDict, which has the base class build the backing property keyed by
 * _fieldID_ProjectDict the first time it is needed.
 */
namespace TORDAVAN.UserClient.Management
{
	using System;

    using VELNENEX.Core;
    using VELNENEX.Forms;
	using VELNENEX.Forms.Controls.Desktop;
	using Object = VELNENEX.Core.Object;


    /// <summary>
    /// Management page for customers. Besides the explorer behaviour it holds a ProjectDict
    /// expression property.
    /// </summary>
    public class ManageCustomer : DesktopExplorer
	{
		private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<VELNENEX.Core.ObjectID>> _m_prop_ProjectDict;

        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("0fabc579-3cbe-489a-ac92-1a8f173b8b89");
        public static readonly System.Guid _fieldID_ProjectDict = new System.Guid("68a5a4cd-ea27-4213-9700-21635e1a8940");

        public ManageCustomer(VELNENEX.Core.IComplexProperty parent) : 
			base(parent)
		{
		}

		/// <summary>
		/// The property is created lazily on first access and cached after that.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Expression.ExpressionValue<VELNENEX.Core.ObjectID>> _prop_ProjectDict
		{
			get
			{
				if(Object.ReferenceEquals(this._m_prop_ProjectDict, null))
				{
					// Passed by ref so _CreateProperty can store the new property in the field
					// itself, letting later reads skip this branch.
					this._CreateProperty(_fieldID_ProjectDict, ref this._m_prop_ProjectDict);
				}
				return this._m_prop_ProjectDict;
			}
			set
			{
				// Assigning null makes the next read create a fresh property.
				this._m_prop_ProjectDict = value;
			}
		}
        
        public VELNENEX.Core.Expression.ExpressionValue<VELNENEX.Core.ObjectID> ProjectDict
        {
            get
            {
                return this._prop_ProjectDict.Value;
            }
            set
            {
                this._prop_ProjectDict.Value = value;
            }
        }
    }
}
