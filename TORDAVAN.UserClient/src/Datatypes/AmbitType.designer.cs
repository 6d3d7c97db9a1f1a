namespace TORDAVAN.UserClient.Datatypes
{
	
	using System;
	using VELNENEX.Core;
	using TORDAVAN.UserClient;

	public partial class AmbitType: ApplicationEnum
	{
		new public static readonly ObjectID _ClassID = new ObjectID("6e23a15b-b2f2-4e89-830b-850752960a72");

/********** Global Instances ******************************************************
		The following constants represent the Globel Instances of AmbitType.
		These are singleton objects that are used for enumerations, etc.
		In general, classes will refer to ambitECE, ambitSAE, ...
**********************************************************************************/
		public static readonly ObjectID ambitECE = new ObjectID("4f0e642b-5dc5-41c1-a78f-eb387929f76b");
		public static readonly ObjectID ambitSAE = new ObjectID("f8843880-eaa6-4462-b381-90062113a5ec");
		public static readonly ObjectID ambitJIS = new ObjectID("560de416-b498-4e1e-9c56-df68db2a9391");
		public static readonly ObjectID ambitKorea = new ObjectID("a03d87cc-2684-4cd4-9da9-2a7be6cba3c1");
		public static readonly ObjectID ambitCCC = new ObjectID("c800664b-a7aa-47e0-8dfd-67173491da64");
		public static readonly ObjectID ambitIndia = new ObjectID("5cb4035e-6fa8-4063-a7ca-a8572497a80c");
		public static readonly ObjectID ambitFMVSS = new ObjectID("04b759f3-04bf-45c4-ba98-98a07eaebe43");
		public static readonly ObjectID ambitCMVSS = new ObjectID("c2097f8f-5143-4fc0-b71c-48e4757d368a");
		public static readonly ObjectID ambitCNCAP = new ObjectID("9263cd87-6f1d-4486-af7f-ef75d422c593");
		public static readonly ObjectID ambitCIE = new ObjectID("f9db9000-9664-4fca-82f7-a7b278064004");
		public static readonly ObjectID ambitIEC = new ObjectID("3d57da90-3b69-497b-95b9-cbef1e1eebfb");
		public static readonly ObjectID ambitCEN = new ObjectID("d3a9941b-4ac0-4f3f-a516-01d4c94279fa");
		public static readonly ObjectID ambitDIN = new ObjectID("c0fc087f-264d-404f-8970-1e61167c0023");
		public static readonly ObjectID ambitIES = new ObjectID("77fb16b6-6e93-4d52-a3ff-aaf309d8065e");
		public static readonly ObjectID ambitANSI = new ObjectID("150d4e48-c2b6-4735-83db-c27cac1efb2b");
		public static readonly ObjectID ambitASSIST = new ObjectID("5b75cebe-03bc-4a90-a0da-98676963d230");

		private static System.Collections.Generic.Dictionary<string, ObjectID> m_Ambit = new System.Collections.Generic.Dictionary<string, ObjectID>(StringComparer.OrdinalIgnoreCase)
		{
			{ "ECE", ambitECE },
			{ "SAE", ambitSAE },
			{ "KOREA", ambitKorea },
			{ "JIS", ambitJIS },
			{ "CCC", ambitCCC },
			{ "India", ambitIndia },
			{ "CMVSS", ambitCMVSS },
			{ "FMVSS", ambitFMVSS },
		};

		public static string getAmbit(ObjectID ambitID)
		{
			if (m_Ambit.ContainsValue(ambitID))
			{
				foreach (var item in m_Ambit)
				{
					if (item.Value.Equals(ambitID))
					{
                        return item.Key;
                    }
				}
			}
            return null;
        }

        public static ObjectID getAmbit(string ambit)
        {
            if (m_Ambit != null)
            {
                ObjectID id;
                if (m_Ambit.TryGetValue(ambit.ToUpper(), out id))
                {
                    return id;
                }
                return ObjectID.Null;
            }
            return ObjectID.Null;

        }


        /// <summary>
        /// Instance constructor.
        /// </summary>
        public AmbitType(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary>
		/// Child OIDs
		/// </summary>
		public static readonly System.Guid _fieldID_Acronym = new System.Guid("aa8227b2-eeb1-472c-9595-213fea51e2f1");

 		private IValueProperty<string> _m_prop_Acronym = null;


		/// <summary>
		/// Initializes required child properties
		/// </summary>
		/// <remarks>
		/// This method is called by the instance constructor.
		/// </remarks>
		override public void _Initialize()
		{
			base._Initialize();
		}

		/// <summary>
		/// Acronym  
		/// </summary>
		virtual public VELNENEX.Core.IValueProperty<string> _prop_Acronym
		{
			get 
			{
				if (_m_prop_Acronym == null)
				{
					_CreateProperty(_fieldID_Acronym, ref _m_prop_Acronym);
				}

				return _m_prop_Acronym;
			}
			set
			{
				_m_prop_Acronym = value;
			}
		}

		/// <summary>
		/// Access the Acronym value
		/// </summary>
		/// <remarks>
		/// A compliance string definig certification test ambit for which the bulb is certified. The following ambits are currently being used: ECE, SAE, FMVSS, CMVSS, JIS, Korea, CCC, India and NO CERT. Exact spelling should be used in order to recognize certificates. Example of filling compliance: ECE,SAE ECE,SAE,JIS NO CERT
		/// </remarks>
		public string Acronym
		{
			get
			{
				return _prop_Acronym.Value;
			}

			set
			{
				_prop_Acronym.Value = value;
			}
		}
	}
}
