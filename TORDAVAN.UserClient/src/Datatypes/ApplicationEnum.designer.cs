namespace TORDAVAN.UserClient.Datatypes
{
	using System;
	using VELNENEX.Core;

	public partial class ApplicationEnum: VELNENEX.Core.Singleton
	{
		public const string _ClassIDString = "fdbcec5d-9aee-497e-899d-6244e7b0ef74";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        new public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("fdbcec5d-9aee-497e-899d-6244e7b0ef74");

        /// <summary>
        /// Instance constructor.
        /// </summary>
        public ApplicationEnum(IComplexProperty parent): base(parent)
		{
		}

		/// <summary>
		/// Child OIDs
		/// </summary>
		public static readonly System.Guid _fieldID_AutomotiveFlag = new System.Guid("7e06c6af-ef9f-42f8-8ccc-56a031983d4a");
		public static readonly System.Guid _fieldID_GeneralLightingFlag = new System.Guid("e2a50963-11c1-462f-b938-d3f95923ba8f");

		private VELNENEX.Core.IValueProperty<bool> _m_prop_AutomotiveFlag = null;
		private VELNENEX.Core.IValueProperty<bool> _m_prop_GeneralLightingFlag = null;

		/// <summary>
		/// Automotive enumeration flag
		/// </summary>
		virtual public VELNENEX.Core.IValueProperty<bool> _prop_AutomotiveFlag
		{
			get 
			{
				if (_m_prop_AutomotiveFlag == null)
				{
					_CreateProperty(_fieldID_AutomotiveFlag, ref _m_prop_AutomotiveFlag);
				}

				return _m_prop_AutomotiveFlag;
			}
			set { _m_prop_AutomotiveFlag = value; }
		}

		/// <summary>
		/// Automotive enumeration flag
		/// </summary>
		public bool AutomotiveFlag
		{
			get { return _prop_AutomotiveFlag.Value; }
			set { _prop_AutomotiveFlag.Value = value; }
		}

		/// <summary>
		/// GeneralLighting enumeration flag
		/// </summary>
		virtual public VELNENEX.Core.IValueProperty<bool> _prop_GeneralLightingFlag
		{
			get 
			{
				if (_m_prop_GeneralLightingFlag == null)
				{
					_CreateProperty(_fieldID_GeneralLightingFlag, ref _m_prop_GeneralLightingFlag);
				}

				return _m_prop_GeneralLightingFlag;
			}
			set { _m_prop_GeneralLightingFlag = value; }
		}

		/// <summary>
		/// GeneralLighting enumeration flag
		/// </summary>
		public bool GeneralLightingFlag
		{
			get { return _prop_GeneralLightingFlag.Value; }
			set { _prop_GeneralLightingFlag.Value = value; }
		}
	}
}
