/*
 * Defines fixed ObjectID keys for several choice sets, such as focus regions, view geometry,
 * goniometer types, relays, light functions, angular fields, search modes and version kinds. It
 * also provides static helpers that translate those keys to and from enums, 1-based indexes,
 * labels, numbers or free text. Most classes derive from VELNENEX.Core.Singleton and pass the
 * parent IComplexProperty straight to the base constructor. The classes that hold values expose
 * them through IValueProperty wrappers, each keyed by a static field Guid and created lazily on
 * the first read of its _prop_ accessor. The conversion helpers compare keys in a fixed order and
 * return a fixed fallback when no key matches.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Datatypes;

namespace TORDAVAN.UserClient.Datatypes
{
	// @@BEGIN_CODE:{ClassName=FocusedPart}
	public class FocusedPart : VELNENEX.Core.Singleton
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		public static readonly ObjectID _ClassID = new ObjectID("74476d76-0bfa-4942-b74c-77116a42ffd5");
		// @@END_CODE

		#region Properties
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		public enum Part
		{
			/// <summary>
			/// The numeric values are explicit, so an integer cast to Part keeps naming the same
			/// member. The ObjectID constants below are declared in a different order (BothAxis
			/// before HorizontalAxis), and the two GetPart overloads pair members by name, not by
			/// position.
			/// </summary>
			Full = 0,
			AboveCenter = 1,
			BelowCenter = 2,
			Border = 3,
			HorizontalAxis = 4,
			VerticalAxis = 5,
			BothAxis = 6,
		}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=7, MaxValue=7}
		public static readonly ObjectID Full = new ObjectID("3b5c2128-5143-4e07-808a-4431237fce55");
		/// <summary>
		/// Each constant pairs with the Part member of the same name through the two GetPart
		/// overloads. Adding a region therefore needs a constant, an enum member and a branch in
		/// both overloads, or one direction falls back to its default.
		/// </summary>
		public static readonly ObjectID AboveCenter = new ObjectID("77bc2f32-0b8c-4da3-8d90-a3f2b73aa977");
		public static readonly ObjectID BelowCenter = new ObjectID("0ca1745c-0ddc-456b-991b-4cc369d264ea");
		public static readonly ObjectID Border = new ObjectID("c48576ee-6350-406c-a5db-18b3c798fc1b");
		public static readonly ObjectID BothAxis = new ObjectID("553c5441-fcd5-4fd3-b23c-b859c77d7edc");
		public static readonly ObjectID HorizontalAxis = new ObjectID("db6d5007-22d3-44cf-af9a-4e0074348155");
		public static readonly ObjectID VerticalAxis = new ObjectID("97938e5e-1854-479f-bffd-0b05e32ce63f");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Holds no state of its own, and the GetPart lookups are static, so they work without any
		/// instance being created.
		/// </summary>
		public FocusedPart( IComplexProperty parent ) : base( parent )
		{ }

		/// <summary>
		/// Tests the seven keys one after another with Equals and returns the Part of the first
		/// match. A key that matches none of them yields Part.Full, so GetPart(GetPart(x)) turns
		/// any unrecognised key into the Full key.
		/// </summary>
		public static Part GetPart( ObjectID part )
		{
			if( part.Equals( Full ) )
			{
				return Part.Full;
			}
			else if( part.Equals( Border ) )
			{
				return Part.Border;
			}
			else if( part.Equals( AboveCenter ) )
			{
				return Part.AboveCenter;
			}
			else if( part.Equals( BelowCenter ) )
			{
				return Part.BelowCenter;
			}
			else if( part.Equals( BothAxis ) )
			{
				return Part.BothAxis;
			}
			else if( part.Equals( HorizontalAxis ) )
			{
				return Part.HorizontalAxis;
			}
			else if( part.Equals( VerticalAxis ) )
			{
				return Part.VerticalAxis;
			}
			else 
			{
				// The fallback returns the same value as a real match on Full, so the caller
				// cannot tell an unrecognised key from Full by the result.
				return Part.Full;
			}
		}

		/// <summary>
		/// Reverse mapping by switch. A value outside the seven declared members, for example
		/// (Part)9 cast from an integer, falls through to ObjectID.Null. The other overload falls
		/// back to Full instead.
		/// </summary>
		public static ObjectID GetPart( Part part )
		{
			switch( part )
			{
				case Part.Full:
					return Full;

				case Part.AboveCenter:
					return AboveCenter;

				case Part.BelowCenter:
					return BelowCenter;

				case Part.Border:
					return Border;

				case Part.BothAxis:
					return BothAxis;

				case Part.HorizontalAxis:
					return HorizontalAxis;

				case Part.VerticalAxis:
					return VerticalAxis;
			}

			return ObjectID.Null;
		}
		// @@END_CODE

		// @@BEGIN_CODE:{FieldKey=StringID:, Source=_ClassID}
		public const string _ClassIDString = "74476d76-0bfa-4942-b74c-77116a42ffd5";
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=Geometry}
	public class Geometry : VELNENEX.Core.Singleton
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		// @@END_CODE

		#region Properties
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=2, MaxValue=2}
		public static readonly ObjectID geometryScreen = new ObjectID("ac920181-f0ab-4a59-acc7-c2e1e7d53412");
		/// <summary>
		/// These two keys are the only ones the GetGeometry helpers below return.
		/// </summary>
		public static readonly ObjectID geometrySphere = new ObjectID("641e977f-b6a5-4be3-bf22-cd2652f85fbf");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		public Geometry( IComplexProperty parent ) : base( parent )
		{ }

		public override void _Initialize()
		{
			base._Initialize();
		}

		/// <summary>
		/// Only geometryScreen gives Screen. Every other key, including geometrySphere and any
		/// unrecognised key, gives Sphere, so sphere geometry is the default on input.
		/// </summary>
		public static TORDAVAN.General.Scope.GeometryType GetGeometry( ObjectID geometry )
		{
			if( geometry.Equals( geometryScreen ) )
			{
				return TORDAVAN.General.Scope.GeometryType.Screen;
			}
			return TORDAVAN.General.Scope.GeometryType.Sphere;
		}

		/// <summary>
		/// Any GeometryType value other than Screen, including Sphere itself, returns
		/// geometrySphere, so both directions default to sphere geometry.
		/// </summary>
		public static ObjectID GetGeometry( TORDAVAN.General.Scope.GeometryType geometry )
		{
			switch( geometry )
			{
				case TORDAVAN.General.Scope.GeometryType.Sphere:
					return geometrySphere;

				case TORDAVAN.General.Scope.GeometryType.Screen:
					return geometryScreen;
			}
			return geometrySphere;
		}
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=GoniometerType}
	public class GoniometerType : VELNENEX.Core.Singleton
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		public static readonly ObjectID _ClassID = new ObjectID("75f91365-62b3-415d-ad4e-317b1f790f39");
		// @@END_CODE

		#region Properties
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=3, MaxValue=3}
		public static readonly ObjectID TypeA = new ObjectID("89aa0506-043b-4ab6-8a07-13725940c9de");
		/// <summary>
		/// Together with TypeA these keys are the whole set for this type. The class has no
		/// conversion helper, so callers compare the keys as they are.
		/// </summary>
		public static readonly ObjectID TypeB = new ObjectID("53e9331e-5671-4c68-be93-918f1418f200");
		public static readonly ObjectID TypeC = new ObjectID("7881b6cf-1189-45c4-b718-afe5a182d249");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		/// <summary>
		/// Singleton class for the available goniometer types
		/// </summary>
		public GoniometerType( IComplexProperty parent ) : base( parent )
		{ }
		// @@END_CODE

		// @@BEGIN_CODE:{FieldKey=StringID:, Source=_ClassID}
		public const string _ClassIDString = "75f91365-62b3-415d-ad4e-317b1f790f39";
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=GonioSwitch}
	public class GonioSwitch : VELNENEX.Core.Singleton
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		public static readonly ObjectID _ClassID = new ObjectID("3618f528-1a13-43ef-b55e-1681e484b0c7");
		// @@END_CODE

		#region Properties
		// @@BEGIN_CODE:{Naming=Full}
		private VELNENEX.Core.IValueProperty<System.Int32> _m_prop_Index;
		// @@END_CODE

		// @@BEGIN_CODE:{summary=Property Field-Key: ;m_pName=Index }
		public static readonly System.Guid _fieldID_Index = new System.Guid("8d0b0c38-302c-42c1-b3fd-2b8296c087f0");
		// @@END_CODE
		// @@BEGIN_CODE:{Naming=Full; PropertyKey=}
		public virtual VELNENEX.Core.IValueProperty<System.Int32> _prop_Index
		{
			// Lazy creation: the first read passes _fieldID_Index and the backing field by
			// reference to _CreateProperty, then returns whatever the field holds. Later reads
			// skip creation while the field is non-null.
			get
			{
				if( _m_prop_Index == null )
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<System.Int32>>( _fieldID_Index, ref _m_prop_Index );
				}
				return _m_prop_Index;
			}
			// The setter replaces the wrapper itself rather than its value. Assigning null makes
			// the next read run _CreateProperty again.
			set { _m_prop_Index = value; }
		}
		public int Index
		{
			// Reading or writing Index goes through _prop_Index, so the first access of either
			// kind creates the wrapper before its Value is used.
			get { return _prop_Index.Value; }
			set { _prop_Index.Value = value; }
		}
		// @@END_CODE
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=4, MaxValue=4}
		public static readonly ObjectID Relay1 = new ObjectID("b9eae004-e73c-4396-a128-e399819ca2f6");
		public static readonly ObjectID Relay2 = new ObjectID("6c1b0638-9a94-4328-b508-d54ddc1d6b5d");
		public static readonly ObjectID Relay3 = new ObjectID("efb7313f-8c89-46a8-bbbc-68dea6567e0b");
		public static readonly ObjectID Relay4 = new ObjectID("bf93fffb-cfb3-4d6d-85ff-5eb0beddf4db");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		public static ObjectID GetRelayFromIndex( int index )
		{
			// Indexes are 1-based, so index 3 returns Relay3. An index of 0, a negative value or
			// anything above 4 returns ObjectID.Null, and the caller must handle that as "no
			// relay".
			switch( index )
			{
				case 1: return Relay1;
				case 2: return Relay2;
				case 3: return Relay3;
				case 4: return Relay4;
			}
			return ObjectID.Null;
		}

		public GonioSwitch( IComplexProperty parent ) : base( parent )
		{ }

		public override void _Initialize()
		{
			base._Initialize();
		}
		// @@END_CODE

		// @@BEGIN_CODE:{FieldKey=StringID:, Source=_ClassID}
		public const string _ClassIDString = "3618f528-1a13-43ef-b55e-1681e484b0c7";
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=LightFunction}
	public class LightFunction : ApplicationEnum
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		public static readonly ObjectID _ClassID = new ObjectID("9e86328e-8e5e-4545-b497-915b1db99037");
		// @@END_CODE

		#region Properties
		// @@BEGIN_CODE:{Naming=Full}
		private VELNENEX.Core.IValueProperty<System.String> _m_prop_Acronym;
		/// <summary>
		/// Each backing field starts null and is filled only through its _prop_ getter below.
		/// </summary>
		private VELNENEX.Core.IValueProperty<System.Boolean> _m_prop_BlinkingAllowed;
		// @@END_CODE

		// @@BEGIN_CODE:{summary=Property Field-Key: ;m_pName=Acronym}
		public static readonly System.Guid _fieldID_Acronym = new System.Guid("84f3a474-6eec-452e-803d-431750be9d86");
		// @@END_CODE
		// @@BEGIN_CODE:{Naming=Full; PropertyKey=}
		public virtual VELNENEX.Core.IValueProperty<System.String> _prop_Acronym
		{
			// Same lazy pattern as the other wrappers, keyed by _fieldID_Acronym. The Acronym
			// property reads and writes the wrapper's Value.
			get
			{
				if( _m_prop_Acronym == null )
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<System.String>>( _fieldID_Acronym, ref _m_prop_Acronym );
				}
				return _m_prop_Acronym;
			}
			set { _m_prop_Acronym = value; }
		}
		public string Acronym
		{
			get { return _prop_Acronym.Value; }
			set { _prop_Acronym.Value = value; }
		}
		// @@END_CODE

		// @@BEGIN_CODE:{summary=Property Field-Key: TestProgramsField;m_pName=BlinkingAllowed}
		public static readonly System.Guid _fieldID_BlinkingAllowed = new System.Guid("b373d80e-d9f0-44b0-a845-7b880d8bdb39");
		// @@END_CODE
		// @@BEGIN_CODE:{Naming=Full; PropertyKey=TestProgramsField}
		public virtual VELNENEX.Core.IValueProperty<System.Boolean> _prop_BlinkingAllowed
		{
			// Keyed by _fieldID_BlinkingAllowed. BlinkingAllowed creates this wrapper on its first
			// access just as Acronym does.
			get
			{
				if( _m_prop_BlinkingAllowed == null )
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<System.Boolean>>( _fieldID_BlinkingAllowed, ref _m_prop_BlinkingAllowed );
				}
				return _m_prop_BlinkingAllowed;
			}
			set { _m_prop_BlinkingAllowed = value; }
		}
		public bool BlinkingAllowed
		{
			get { return _prop_BlinkingAllowed.Value; }
			set { _prop_BlinkingAllowed.Value = value; }
		}
		// @@END_CODE
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=29, MaxValue=29}
		public static readonly ObjectID MainBeam = new ObjectID("23e65ae0-2dad-450d-aa65-4aa5b8410ca1");
		/// <summary>
		/// Only some of these keys can be reached from text through getLightFunction. The rest have
		/// no entry in m_LightFunction and are obtained only by naming the constant.
		/// </summary>
		public static readonly ObjectID HeadLamp = new ObjectID("35a6748f-7a3e-46c2-8f74-013b79a7de0a");
		public static readonly ObjectID DippedBeam = new ObjectID("c4139ed6-ad27-48cf-a2f5-143d405c2130");
		public static readonly ObjectID SignalLamp = new ObjectID("8de060cd-516c-42b7-8593-fb7116a49987");
		public static readonly ObjectID StopLamp = new ObjectID("fff03eba-50cc-4e10-aaf1-e47b7dc753fb");
		public static readonly ObjectID TailLamp = new ObjectID("4ca56789-dfd1-4f9d-b511-bd7b9079e1fa");
		public static readonly ObjectID TurnSignal = new ObjectID("8bbde5dc-490c-4587-9cf4-c18e65389f46");
		public static readonly ObjectID FrontFogLamp = new ObjectID("fb3d5845-9212-4e8a-b0a7-7a06611eea8e");
		public static readonly ObjectID RearFogLamp = new ObjectID("ca321166-9fbe-4495-88e1-8b6cdf6aaf07");
		public static readonly ObjectID LicensePlate = new ObjectID("6d93eebd-35e0-4762-bfeb-400ce159915a");
		public static readonly ObjectID Retro = new ObjectID("bea2fec5-b80c-48ef-85b8-a3ab5f16c898");
		public static readonly ObjectID CargoLamp = new ObjectID("8e7cbd09-2d98-4b30-9357-1956bd063404");
		public static readonly ObjectID CorneringLamp = new ObjectID("88e2443d-9585-48db-80da-27ec7c213a98");
		public static readonly ObjectID DaytimeRunningLight = new ObjectID("756fbbd1-da0f-4a66-a6ed-4c3d0419fd33");
		public static readonly ObjectID DecorativeLamp = new ObjectID("245ddb6a-be76-4553-9428-cf541a17f343");
		public static readonly ObjectID FrontDirectionIndicator = new ObjectID("d2960d0a-c5a8-4b77-b406-0b8b1a57e982");
		public static readonly ObjectID ParkingLamp = new ObjectID("b1f1d68d-61b7-44f8-b9e9-fb4a419e1696");
		public static readonly ObjectID PositionLamp = new ObjectID("1bf564f2-93de-4742-8b0c-2da31586eb20");
		public static readonly ObjectID RearDirectionIndicator = new ObjectID("7d8ccf5b-dfe3-4821-806e-2194422d5218");
		public static readonly ObjectID ReversingLamp = new ObjectID("87347bf8-619c-458d-b3a3-ce2d5e641764");
		public static readonly ObjectID SideDirectionIndicator = new ObjectID("e0e78cb8-e0b8-48c0-a08d-92448f7e2aa4");
		public static readonly ObjectID SideMarkerLamp = new ObjectID("53af3fb8-00fd-4c76-aaac-1d790ce1943d");
		public static readonly ObjectID StreetLight = new ObjectID("8e2409de-153f-40d2-a987-7dd3530db32e");
		public static readonly ObjectID FloodLight = new ObjectID("ae32e96b-70a5-44ed-82b8-621c1189d705");
		public static readonly ObjectID SpotLight = new ObjectID("b31b6955-76f9-4a84-9145-a10708d449d7");
		public static readonly ObjectID DownLight = new ObjectID("d4d33112-4dc1-4268-8d92-0a7efba8cbad");
		public static readonly ObjectID WallWasher = new ObjectID("e3eb7c46-69d6-4494-acca-bc03767c9e2b");
		public static readonly ObjectID TwoPi = new ObjectID("c77b6154-08ca-4f91-be30-0b72fae6aa3c");
		public static readonly ObjectID FourPi = new ObjectID("ced2eedf-67f7-4354-a08d-8608bb9d2b62");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		private static readonly Dictionary<string, ObjectID> m_LightFunction = new Dictionary<string, ObjectID>
		{
			{ "headlamp", HeadLamp },
			{ "highbeam", MainBeam },
			{ "drivinigbeam", MainBeam },
			{ "lowbeam", DippedBeam },
			{ "passingbeam", DippedBeam },
			{ "signallamp", SignalLamp },
			{ "stoplamp", StopLamp },
			{ "taillamp", TailLamp },
			{ "turnsignal", TurnSignal },
			{ "frontfoglamp", FrontFogLamp },
			{ "rearfoglamp", RearFogLamp },
			{ "retro", Retro },
			{ "licenseplate", LicensePlate }
		};

		/// <summary>
		/// Normalises the text before the lookup by removing plain spaces and lowercasing with the
		/// invariant culture, so "Stop Lamp" and "STOPLAMP" both become "stoplamp" and return
		/// StopLamp. Several spellings share one key; for example "lowbeam" and "passingbeam" both
		/// give DippedBeam. Only the space character is removed, so tabs still block a match.
		/// testProgGroup must not be null, because Replace is called on it directly.
		/// </summary>
		public static ObjectID getLightFunction( string testProgGroup )
		{
			if( m_LightFunction == null )
			{
				return ObjectID.Null;
			}
			testProgGroup = testProgGroup.Replace( " ", "" ).ToLowerInvariant();
			ObjectID lightFunc;
			// The bool result of TryGetValue is not checked. On a miss, TryGetValue sets lightFunc
			// to default(ObjectID), and that value goes to the caller.
			m_LightFunction.TryGetValue( testProgGroup, out lightFunc );
			return lightFunc;
		}

		public LightFunction( IComplexProperty parent ) : base( parent )
		{ }

		public override void _Initialize()
		{
			base._Initialize();
		}
		// @@END_CODE

		// @@BEGIN_CODE:{FieldKey=StringID:, Source=_ClassID}
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=LimitAdjust}
	public class LimitAdjust : VELNENEX.Core.Singleton
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		public static readonly ObjectID _ClassID = new ObjectID("e57ac976-5452-44cd-bb9a-4fa3fa9eeb85");
		// @@END_CODE

		#region Properties
		// @@BEGIN_CODE:{Naming=Full}
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_MinimumAdjust;
		/// <summary>
		/// Minimum, maximum, text and colour are four separate wrappers, each created on first
		/// access. Nothing in this class relates the minimum to the maximum.
		/// </summary>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_MaximumAdjust;
		private VELNENEX.Core.IValueProperty<System.String> _m_prop_PassedText;
		private VELNENEX.Core.IValueProperty<System.Drawing.Color> _m_prop_PassedColor;
		// @@END_CODE

		// @@BEGIN_CODE:{summary=Property Field-Key: ;m_pName=MinimumAdjust}
		public static readonly System.Guid _fieldID_MinimumAdjust = new System.Guid("453f5325-07c3-4c36-9103-bdecb2e5861b");
		// @@END_CODE
		// @@BEGIN_CODE:{Naming=Full; PropertyKey=}
		public virtual VELNENEX.Core.IValueProperty<System.Single> _prop_MinimumAdjust
		{
			// First read calls _CreateProperty with _fieldID_MinimumAdjust and the backing field
			// by reference. MinimumAdjust then reads and writes that wrapper's Value.
			get
			{
				if( _m_prop_MinimumAdjust == null )
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<System.Single>>( _fieldID_MinimumAdjust, ref _m_prop_MinimumAdjust );
				}
				return _m_prop_MinimumAdjust;
			}
			set { _m_prop_MinimumAdjust = value; }
		}
		public float MinimumAdjust
		{
			get { return _prop_MinimumAdjust.Value; }
			set { _prop_MinimumAdjust.Value = value; }
		}
		// @@END_CODE

		// @@BEGIN_CODE:{summary=Property Field-Key: ;m_pName=MaximumAdjust}
		public static readonly System.Guid _fieldID_MaximumAdjust = new System.Guid("b5d3051a-f3f6-4622-af7d-4eadade55835");
		// @@END_CODE
		// @@BEGIN_CODE:{Naming=Full; PropertyKey=}
		public virtual VELNENEX.Core.IValueProperty<System.Single> _prop_MaximumAdjust
		{
			// Same pattern for the maximum, keyed by _fieldID_MaximumAdjust.
			get
			{
				if( _m_prop_MaximumAdjust == null )
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<System.Single>>( _fieldID_MaximumAdjust, ref _m_prop_MaximumAdjust );
				}
				return _m_prop_MaximumAdjust;
			}
			set { _m_prop_MaximumAdjust = value; }
		}
		public float MaximumAdjust
		{
			get { return _prop_MaximumAdjust.Value; }
			set { _prop_MaximumAdjust.Value = value; }
		}
		// @@END_CODE

		// @@BEGIN_CODE:{summary=Property Field-Key: LocalizedField;m_pName=PassedText}
		public static readonly System.Guid _fieldID_PassedText = new System.Guid("49fdac17-79d0-4c00-a122-269f80d211d6");
		// @@END_CODE
		// @@BEGIN_CODE:{Naming=Full; PropertyKey=LocalizedField}
		public virtual VELNENEX.Core.IValueProperty<System.String> _prop_PassedText
		{
			get
			{
				if( _m_prop_PassedText == null )
				{
					// Created on demand from _fieldID_PassedText. PassedText goes through this
					// wrapper on every get and set.
					_CreateProperty<VELNENEX.Core.IValueProperty<System.String>>( _fieldID_PassedText, ref _m_prop_PassedText );
				}
				return _m_prop_PassedText;
			}
			set { _m_prop_PassedText = value; }
		}
		public string PassedText
		{
			get { return _prop_PassedText.Value; }
			set { _prop_PassedText.Value = value; }
		}
		// @@END_CODE

		// @@BEGIN_CODE:{summary=Property Field-Key: ;m_pName=PassedColor}
		public static readonly System.Guid _fieldID_PassedColor = new System.Guid("e949a33e-1aae-49c4-ace1-eb57a51cab1b");
		// @@END_CODE
		// @@BEGIN_CODE:{Naming=Full; PropertyKey=}
		public virtual VELNENEX.Core.IValueProperty<System.Drawing.Color> _prop_PassedColor
		{
			get
			{
				if( _m_prop_PassedColor == null )
				{
					// Created on demand from _fieldID_PassedColor. PassedColor stores a
					// System.Drawing.Color value in the wrapper.
					_CreateProperty<VELNENEX.Core.IValueProperty<System.Drawing.Color>>( _fieldID_PassedColor, ref _m_prop_PassedColor );
				}
				return _m_prop_PassedColor;
			}
			set { _m_prop_PassedColor = value; }
		}
		public System.Drawing.Color PassedColor
		{
			get { return _prop_PassedColor.Value; }
			set { _prop_PassedColor.Value = value; }
		}
		// @@END_CODE
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=0, MaxValue=0}
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		public LimitAdjust( IComplexProperty parent ) : base( parent )
		{ }
		// @@END_CODE

		// @@BEGIN_CODE:{FieldKey=StringID:, Source=_ClassID}
		public const string _ClassIDString = "e57ac976-5452-44cd-bb9a-4fa3fa9eeb85";
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=LuminanceAngularField}
	public class LuminanceAngularField : VELNENEX.Core.Singleton
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		// @@END_CODE

		#region Properties
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=5, MaxValue=5}
		public static readonly ObjectID lumAFopt = new ObjectID("fd1659eb-565e-4363-bda2-696983e6a46e");
		/// <summary>
		/// These five keys are the inputs the static conversion helpers below recognise. The
		/// helpers map them to a head index, a label, a float and a double, and FromFloat maps a
		/// float back to a key.
		/// </summary>
		public static readonly ObjectID lumAF6M = new ObjectID("ac723c9d-c3d4-479d-a5ac-f638bfdfa18c");
		public static readonly ObjectID lumAF20M = new ObjectID("bae21d04-1067-47fd-9023-61e5caa1a9f5");
		public static readonly ObjectID lumAF1G = new ObjectID("e343c62c-5174-4279-9126-7f71ebccec4c");
		public static readonly ObjectID lumAF3G = new ObjectID("95fe6210-197e-456f-9fc2-c31ae4518991");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		public LuminanceAngularField( IComplexProperty parent ) : base( parent )
		{ }

		/// <summary>
		/// Maps each key to a fixed index: lumAF3G gives 0, lumAF1G 1, lumAF20M 2, lumAF6M 3 and
		/// lumAFopt 5. No key yields 4, and an unrecognised key returns -1, which must be checked
		/// before the result is used as an index.
		/// </summary>
		public static int CorrespondingHead( ObjectID angularID )
		{
			if( angularID.Equals( lumAF3G ) )
			{
				return 0;
			}
			else if( angularID.Equals( lumAF1G ) )
			{
				return 1;
			}
			else if( angularID.Equals( lumAF20M ) )
			{
				return 2;
			}
			else if( angularID.Equals( lumAF6M ) )
			{
				return 3;
			}
			else if( angularID.Equals( lumAFopt ) )
			{
				return 5;
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Static, with an ObjectID parameter, so it is an overload beside object.ToString() and
		/// not an override. Unrecognised keys return the text "unknown".
		/// </summary>
		public static string ToString( ObjectID angularID )
		{
			if( angularID.Equals( lumAF1G ) )
			{
				return "1°";
			}
			else if( angularID.Equals( lumAF3G ) )
			{
				return "3°";
			}
			else if( angularID.Equals( lumAF20M ) )
			{
				return "20'";
			}
			else if( angularID.Equals( lumAF6M ) )
			{
				return "6'";
			}
			else if( angularID.Equals( lumAFopt ) )
			{
				return "opt";
			}
			else
			{
				return "unknown";
			}
		}

		/// <summary>
		/// lumAF6M gives 1/10 = 0.1f and lumAF20M gives 0.3333f. lumAFopt and any unrecognised key
		/// also give 0.3333f, so the result alone cannot separate those three cases.
		/// </summary>
		public static float ToFloat( ObjectID angularID )
		{
			if( angularID.Equals( lumAF1G ) )
			{
				return 1.0f;
			}
			else if( angularID.Equals( lumAF3G ) )
			{
				return 3.0f;
			}
			else if( angularID.Equals( lumAF20M ) )
			{
				return 0.3333f;
			}
			else if( angularID.Equals( lumAF6M ) )
			{
				return ( 1.0f / 10.0f );
			}
			else if( angularID.Equals( lumAFopt ) )
			{
				return 0.3333f;
			}
			else
			{
				return 0.3333f;
			}
		}

		/// <summary>
		/// Chooses a key by half-open ranges checked in ascending order. Below 0.01 gives Null,
		/// [0.01, 0.2) gives lumAF6M, [0.2, 0.6) gives lumAF20M, [0.6, 1.5) gives lumAF1G, [1.5,
		/// 4.0) gives lumAF3G, and 4.0 or more gives Null. For example, ToFloat(lumAF20M) = 0.3333
		/// falls in [0.2, 0.6) and maps back to lumAF20M. lumAFopt is never produced, and NaN fails
		/// every comparison and ends at Null.
		/// </summary>
		public static ObjectID FromFloat( float angle )
		{
			if( angle < 0.01f )
			{
				return ObjectID.Null;
			}
			else if( angle < 0.2f )
			{
				return lumAF6M;
			}
			else if( angle < 0.6f )
			{
				return lumAF20M;
			}
			else if( angle < 1.5f )
			{
				return lumAF1G;
			}
			else if( angle < 4.0f )
			{
				return lumAF3G;
			}
			else
			{
				return ObjectID.Null;
			}
		}

		/// <summary>
		/// Returns 0 at once for a null key. Otherwise it compares with == (the other helpers use
		/// Equals), giving 3.0, 1.0, 1.0/3.0, 0.1, or -1.0 for lumAFopt. A non-null key matching
		/// none of them keeps the initial 0.
		/// </summary>
		public static double GetAngularField(ObjectID objectID)
		{
			double angle = 0;

			if (objectID.IsNull())
			{
				return 0;
			}

			// The value for lumAFopt is -1.0 here but 0.3333f in ToFloat, so the two helpers are
			// not interchangeable for that key.
			if (objectID == lumAF3G) angle = 3.0;
			else if (objectID == lumAF1G) angle = 1.0;
			else if (objectID == lumAF20M) angle = (1.0) / 3.0;
			else if (objectID == lumAF6M) angle = 0.1;
			else if (objectID == lumAFopt) angle = -1.0;
			return angle;
		}
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=MaximumSearch}
	public class MaximumSearch : VELNENEX.Core.Singleton
	{
		// @@BEGIN_CODE:{summary=Type Key: .}
		// @@END_CODE

		#region Properties
		#endregion

		// @@BEGIN_CODE:{summary=Enum-Key: .}
		// @@END_CODE

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=3, MaxValue=3}
		public static readonly ObjectID Slow = new ObjectID("ae2178b5-b7a1-4629-8eea-0a80555ed58d");
		/// <summary>
		/// Slow, Fast and Combination form this class's whole set of keys, and the class has no
		/// helper mapping them to anything else. Combination's Guid text is written in upper case.
		/// </summary>
		public static readonly ObjectID Fast = new ObjectID("9e93bbb5-ec63-4fe2-b678-4bbe03c0a619");
		public static readonly ObjectID Combination = new ObjectID("EC8D62E7-E9AA-4788-863B-76B538F8DB43");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		public MaximumSearch( IComplexProperty parent ) : base( parent )
		{ }

		/// <summary>
		/// Adds nothing to the base initialisation, which runs unchanged.
		/// </summary>
		public override void _Initialize()
		{
			base._Initialize();
		}
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}

namespace TORDAVAN.UserClient.Datatypes
{

	// @@BEGIN_CODE:{ClassName=VersionType}
	public class VersionType
	{
		#region Properties
		#endregion

		#region Consts
		// @@BEGIN_CODE:{VariableKey=count: , MinValue=11, MaxValue=11}
		public static readonly ObjectID AFS = new ObjectID("b60513dc-0f47-4e8e-8f11-466db6fbf59d");
		/// <summary>
		/// VersionType is a plain class, not a Singleton, with a parameterless constructor. Its
		/// eleven static keys can be used without any instance. The High, Mid and Base keys below
		/// sit in the same flat set as the technology keys, and nothing in the class groups them
		/// apart.
		/// </summary>
		public static readonly ObjectID BiXenon = new ObjectID("5a0bbfcd-2fa0-4db6-be61-a6ad87cf7cb1");
		public static readonly ObjectID FullLED = new ObjectID("e06dca65-2ecf-419b-8e85-edd4b18ebc8a");
		public static readonly ObjectID Halogen = new ObjectID("0eacc741-ae62-4123-837d-e243bf825d69");
		public static readonly ObjectID LED = new ObjectID("5fbefe2d-4edc-4e63-a3a9-7bd17435adca");
		public static readonly ObjectID Reflex = new ObjectID("d173b5f1-d509-4aa8-8bf0-366d5357c8eb");
		public static readonly ObjectID VLS = new ObjectID("edbb0fb3-1045-454e-bec1-bbf2d353b99e");
		public static readonly ObjectID Xenon = new ObjectID("268a8422-5b36-4b81-95ed-5eeabc133777");
		public static readonly ObjectID High = new ObjectID("0a48357a-612b-489f-9977-13a79bf880a2");
		public static readonly ObjectID Mid = new ObjectID("7b30dd43-23d4-4bbf-a6b2-2d995085dfee");
		public static readonly ObjectID Base = new ObjectID("5862e588-676b-4841-b9ed-0f4706fcb51e");
		// @@END_CODE
		#endregion

		#region Private Fields
		// @@BEGIN_CODE:{VariableKey=properties,methods,nested classes}
		public VersionType()
		{ }
		// @@END_CODE
		#endregion
	}
	// @@END_CODE
}
