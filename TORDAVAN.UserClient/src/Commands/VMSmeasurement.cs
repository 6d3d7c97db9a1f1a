/*
 * Defines a measurement record whose values live in typed property objects from the VELNENEX.Core
 * object model, each identified by a fixed Guid. Every value follows one pattern: a static Guid
 * names the field, a private IValueProperty<T> backing field is filled by a virtual getter on
 * first read through the inherited _CreateProperty, and a plain typed property reads and writes
 * that object's Value. In this class the backing fields are filled only by those getters or by the
 * _prop setters, and neither the constructor nor _Initialize touches them. The one step beyond
 * storage is _SetOffset, which passes HorOffset and VerOffset to a goniometer device as its
 * relative zero.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	/// Subclass of Measurement whose state sits entirely in the property objects declared below.
	/// Each value is typed as string, float, int or bool. The plain properties never touch the
	/// backing fields directly and always go through the matching virtual _prop getter, so
	/// overriding that getter changes what the plain property reads and writes.
	/// </summary>
	public class VMSmeasurement : Measurement
	{
		/// <summary>
		/// The ID of the class object as string.
		/// </summary>
		public const string _ClassIDString = "4150b61c-d166-46df-8b20-e917a1b54596";

		/// <summary>
		/// The ID of the class object.
		/// </summary>
		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("4150b61c-d166-46df-8b20-e917a1b54596");


		/// <summary>
		/// The ID of the _prop_Optics field (Optics)
		/// </summary>
		public static readonly Guid _fieldID_Optics = new Guid("c029bc2f-605a-48ce-a7ac-a36effded39b");
		/// <summary>
		/// Stays null until the first read of _prop_Optics. Each instance has its own backing
		/// field, while _fieldID_Optics is static and shared by every instance of the class.
		/// </summary>
		private VELNENEX.Core.IValueProperty<string> _m_prop_Optics;
		/// <summary>
		/// Virtual, so a derived class can supply a different property object. The Optics wrapper
		/// reaches the value only through this getter, so it would pick up such an override.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_Optics
		{
			get
			{
				// Lazy creation: only the first read, or the first read after the setter stored
				// null, reaches _CreateProperty. Later reads return the cached object without
				// calling it again.
				if(_m_prop_Optics == null)
				{
					// The ref argument lets the inherited _CreateProperty write the new object
					// straight into the backing field, which is why nothing is assigned here. The
					// Guid tells it which field is meant, and the type argument must match the
					// field's declared IValueProperty type or the call will not compile.
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_Optics, ref _m_prop_Optics);
				}
				// Returns whatever the backing field holds after the call above, so the result
				// depends on _CreateProperty having stored an object through the ref argument.
				return _m_prop_Optics;
			}
			set
			{
				// Replaces the cached object without any check. Assigning null is accepted, and
				// the next read then goes through _CreateProperty again instead of failing.
				_m_prop_Optics = value;
			}
		}

		/// <summary>
		/// Typed shortcut over _prop_Optics. Example: on a new instance, setting Optics first runs
		/// the lazy getter, which creates the object keyed by _fieldID_Optics, then hands the
		/// string to its Value; a second assignment reuses the same object and skips creation.
		/// </summary>
		public string Optics
		{
			get
			{
				// Reading also goes through the lazy getter, so simply reading Optics on a new
				// instance is enough to create its property object.
				return _prop_Optics.Value;
			}
			set
			{
				_prop_Optics.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Colour1 field (Colour1)
		/// </summary>
		public static readonly Guid _fieldID_Colour1 = new Guid("b87bfb2d-c005-4fe6-b2f4-9ea1f896dc9e");
		/// <summary>
		/// Backing field for Colour1, the first of three string colour fields. Colour2 and Colour3
		/// repeat the same lazy pattern with their own Guids, so each of the three is created
		/// independently of the others.
		/// </summary>
		private VELNENEX.Core.IValueProperty<string> _m_prop_Colour1;
		public virtual VELNENEX.Core.IValueProperty<string> _prop_Colour1
		{
			get
			{
				if(_m_prop_Colour1 == null)
				{
					// Keyed by _fieldID_Colour1 only; passing another field's Guid here would link
					// this backing field to that other field's identity.
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_Colour1, ref _m_prop_Colour1);
				}
				return _m_prop_Colour1;
			}
			set
			{
				_m_prop_Colour1 = value;
			}
		}

		/// <summary>
		/// Reading or writing Colour1 never creates Colour2 or Colour3; each wrapper triggers
		/// creation only for its own property object.
		/// </summary>
		public string Colour1
		{
			get
			{
				return _prop_Colour1.Value;
			}
			set
			{
				_prop_Colour1.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Colour2 field (Colour2)
		/// </summary>
		public static readonly Guid _fieldID_Colour2 = new Guid("b8c353a2-3fa9-40ae-a575-9641cdf40d6b");
		private VELNENEX.Core.IValueProperty<string> _m_prop_Colour2;
		/// <summary>
		/// Same shape as _prop_Colour1: a null check, one _CreateProperty call keyed by
		/// _fieldID_Colour2, then the cached object is returned.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_Colour2
		{
			get
			{
				if(_m_prop_Colour2 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_Colour2, ref _m_prop_Colour2);
				}
				return _m_prop_Colour2;
			}
			set
			{
				_m_prop_Colour2 = value;
			}
		}

		/// <summary>
		/// String wrapper; the value passes to the property object unchanged, with no trimming or
		/// null check in this class.
		/// </summary>
		public string Colour2
		{
			get
			{
				return _prop_Colour2.Value;
			}
			set
			{
				_prop_Colour2.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Colour3 field (Colour3)
		/// </summary>
		public static readonly Guid _fieldID_Colour3 = new Guid("97e38f5b-abe8-48c5-ab4e-c99c76caf3c8");
		private VELNENEX.Core.IValueProperty<string> _m_prop_Colour3;
		/// <summary>
		/// Third colour slot, created on first read just like Colour1 and Colour2.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_Colour3
		{
			get
			{
				if(_m_prop_Colour3 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_Colour3, ref _m_prop_Colour3);
				}
				return _m_prop_Colour3;
			}
			set
			{
				_m_prop_Colour3 = value;
			}
		}

		/// <summary>
		/// Assigning null here forwards null to Value; this class adds no check, so how a null
		/// string is handled depends on the property object.
		/// </summary>
		public string Colour3
		{
			get
			{
				return _prop_Colour3.Value;
			}
			set
			{
				_prop_Colour3.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDboard field (LEDboard)
		/// </summary>
		public static readonly Guid _fieldID_LEDboard = new Guid("18681934-07cf-44b6-a83d-4d6f37ac0ce9");
		/// <summary>
		/// Holds the property object for LEDboard, filled on first read of _prop_LEDboard.
		/// </summary>
		private VELNENEX.Core.IValueProperty<string> _m_prop_LEDboard;
		public virtual VELNENEX.Core.IValueProperty<string> _prop_LEDboard
		{
			get
			{
				if(_m_prop_LEDboard == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_LEDboard, ref _m_prop_LEDboard);
				}
				return _m_prop_LEDboard;
			}
			set
			{
				_m_prop_LEDboard = value;
			}
		}

		/// <summary>
		/// Plain string wrapper. Because both accessors go through _prop_LEDboard, replacing that
		/// object through its setter redirects all later LEDboard reads and writes to the new
		/// object.
		/// </summary>
		public string LEDboard
		{
			get
			{
				return _prop_LEDboard.Value;
			}
			set
			{
				_prop_LEDboard.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDtype field (LEDtype)
		/// </summary>
		public static readonly Guid _fieldID_LEDtype = new Guid("32f69e6f-6947-4d51-ab60-f10e5018ee6e");
		private VELNENEX.Core.IValueProperty<string> _m_prop_LEDtype;
		/// <summary>
		/// Virtual getter for LEDtype; its lazy creation works the same way as the Optics one,
		/// keyed by _fieldID_LEDtype.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_LEDtype
		{
			get
			{
				if(_m_prop_LEDtype == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_LEDtype, ref _m_prop_LEDtype);
				}
				return _m_prop_LEDtype;
			}
			set
			{
				_m_prop_LEDtype = value;
			}
		}

		/// <summary>
		/// String value forwarded unchanged to the LEDtype property object.
		/// </summary>
		public string LEDtype
		{
			get
			{
				return _prop_LEDtype.Value;
			}
			set
			{
				_prop_LEDtype.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_ElementSpacing field (ElementSpacing)
		/// </summary>
		public static readonly Guid _fieldID_ElementSpacing = new Guid("e228d26a-0eee-46f2-8c9b-69c014bd5a24");
		/// <summary>
		/// First float-typed field. Its _CreateProperty call uses IValueProperty&lt;float&gt; as
		/// the type argument, matching this field's declared type.
		/// </summary>
		private VELNENEX.Core.IValueProperty<float> _m_prop_ElementSpacing;
		public virtual VELNENEX.Core.IValueProperty<float> _prop_ElementSpacing
		{
			get
			{
				if(_m_prop_ElementSpacing == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_ElementSpacing, ref _m_prop_ElementSpacing);
				}
				return _m_prop_ElementSpacing;
			}
			set
			{
				_m_prop_ElementSpacing = value;
			}
		}

		/// <summary>
		/// Example: ElementSpacing = 2.5f passes 2.5 to the float property's Value, and an int such
		/// as 3 converts implicitly to 3.0f before it is stored.
		/// </summary>
		public float ElementSpacing
		{
			get
			{
				return _prop_ElementSpacing.Value;
			}
			set
			{
				_prop_ElementSpacing.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_NoElements field (NoElements)
		/// </summary>
		public static readonly Guid _fieldID_NoElements = new Guid("969625f5-2515-48f5-a1be-a671e632d65b");
		/// <summary>
		/// Int-typed backing field; the matching _CreateProperty call below uses
		/// IValueProperty&lt;int&gt;.
		/// </summary>
		private VELNENEX.Core.IValueProperty<int> _m_prop_NoElements;
		public virtual VELNENEX.Core.IValueProperty<int> _prop_NoElements
		{
			get
			{
				if(_m_prop_NoElements == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_NoElements, ref _m_prop_NoElements);
				}
				return _m_prop_NoElements;
			}
			set
			{
				_m_prop_NoElements = value;
			}
		}

		/// <summary>
		/// Int wrapper: assigning 2.5f does not compile without an explicit cast, and (int)2.5f
		/// gives 2, because C# truncates toward zero. The value is stored as given, with no range
		/// check in this class, so zero or negative numbers pass through unchanged.
		/// </summary>
		public int NoElements
		{
			get
			{
				return _prop_NoElements.Value;
			}
			set
			{
				_prop_NoElements.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_FreeLabel1 field (FreeLabel1)
		/// </summary>
		public static readonly Guid _fieldID_FreeLabel1 = new Guid("924390df-c638-4d21-a828-69431b600339");
		/// <summary>
		/// First of two label and text pairs; FreeLabel1, FreeText1, FreeLabel2 and FreeText2 each
		/// have their own Guid and backing field.
		/// </summary>
		private VELNENEX.Core.IValueProperty<string> _m_prop_FreeLabel1;
		public virtual VELNENEX.Core.IValueProperty<string> _prop_FreeLabel1
		{
			get
			{
				if(_m_prop_FreeLabel1 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_FreeLabel1, ref _m_prop_FreeLabel1);
				}
				return _m_prop_FreeLabel1;
			}
			set
			{
				_m_prop_FreeLabel1 = value;
			}
		}

		/// <summary>
		/// String wrapper for FreeLabel1. It is independent of FreeText1, so setting one never
		/// reads or creates the other.
		/// </summary>
		public string FreeLabel1
		{
			get
			{
				return _prop_FreeLabel1.Value;
			}
			set
			{
				_prop_FreeLabel1.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_FreeText1 field (FreeText1)
		/// </summary>
		public static readonly Guid _fieldID_FreeText1 = new Guid("951f647f-e1f1-4c61-a18c-4472f063080b");
		private VELNENEX.Core.IValueProperty<string> _m_prop_FreeText1;
		/// <summary>
		/// Lazy getter for FreeText1, keyed by _fieldID_FreeText1.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_FreeText1
		{
			get
			{
				if(_m_prop_FreeText1 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_FreeText1, ref _m_prop_FreeText1);
				}
				return _m_prop_FreeText1;
			}
			set
			{
				_m_prop_FreeText1 = value;
			}
		}

		/// <summary>
		/// Forwards the text unchanged; no length limit is applied in this class.
		/// </summary>
		public string FreeText1
		{
			get
			{
				return _prop_FreeText1.Value;
			}
			set
			{
				_prop_FreeText1.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_FreeLabel2 field (FreeLabel2)
		/// </summary>
		public static readonly Guid _fieldID_FreeLabel2 = new Guid("8c6d3c6a-193a-4199-aeff-69bdc862fa87");
		private VELNENEX.Core.IValueProperty<string> _m_prop_FreeLabel2;
		/// <summary>
		/// Second label slot, with the same lazy creation on first read.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_FreeLabel2
		{
			get
			{
				if(_m_prop_FreeLabel2 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_FreeLabel2, ref _m_prop_FreeLabel2);
				}
				return _m_prop_FreeLabel2;
			}
			set
			{
				_m_prop_FreeLabel2 = value;
			}
		}

		/// <summary>
		/// String wrapper over _prop_FreeLabel2.
		/// </summary>
		public string FreeLabel2
		{
			get
			{
				return _prop_FreeLabel2.Value;
			}
			set
			{
				_prop_FreeLabel2.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_FreeText2 field (FreeText2)
		/// </summary>
		public static readonly Guid _fieldID_FreeText2 = new Guid("80b09860-843b-4c7d-94da-5339084fb089");
		private VELNENEX.Core.IValueProperty<string> _m_prop_FreeText2;
		/// <summary>
		/// Second text slot; its Guid differs from FreeText1's, so the two are created as separate
		/// property objects.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_FreeText2
		{
			get
			{
				if(_m_prop_FreeText2 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_FreeText2, ref _m_prop_FreeText2);
				}
				return _m_prop_FreeText2;
			}
			set
			{
				_m_prop_FreeText2 = value;
			}
		}

		/// <summary>
		/// String wrapper over _prop_FreeText2.
		/// </summary>
		public string FreeText2
		{
			get
			{
				return _prop_FreeText2.Value;
			}
			set
			{
				_prop_FreeText2.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_MaxBrightness field (MaxBrightness)
		/// </summary>
		public static readonly Guid _fieldID_MaxBrightness = new Guid("0e4f9bda-6b6b-4fa8-8271-39e8156b188c");
		/// <summary>
		/// MaxBrightness is held as a string, not a number, so this class does no parsing and no
		/// range check. Any numeric meaning is left to the code that reads it.
		/// </summary>
		private VELNENEX.Core.IValueProperty<string> _m_prop_MaxBrightness;
		public virtual VELNENEX.Core.IValueProperty<string> _prop_MaxBrightness
		{
			get
			{
				if(_m_prop_MaxBrightness == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_MaxBrightness, ref _m_prop_MaxBrightness);
				}
				return _m_prop_MaxBrightness;
			}
			set
			{
				_m_prop_MaxBrightness = value;
			}
		}

		/// <summary>
		/// Example: setting MaxBrightness to "80" stores the two-character text "80" exactly as
		/// given; no conversion to a number takes place here.
		/// </summary>
		public string MaxBrightness
		{
			get
			{
				return _prop_MaxBrightness.Value;
			}
			set
			{
				_prop_MaxBrightness.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDcolours1 field (LEDcolours1)
		/// </summary>
		public static readonly Guid _fieldID_LEDcolours1 = new Guid("e0c34ff8-f045-43e9-aecb-1d29ca30ceff");
		private VELNENEX.Core.IValueProperty<string> _m_prop_LEDcolours1;
		/// <summary>
		/// First of three LEDcolours string fields, each with its own Guid and its own lazy
		/// creation.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_LEDcolours1
		{
			get
			{
				if(_m_prop_LEDcolours1 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_LEDcolours1, ref _m_prop_LEDcolours1);
				}
				return _m_prop_LEDcolours1;
			}
			set
			{
				_m_prop_LEDcolours1 = value;
			}
		}

		/// <summary>
		/// String wrapper over _prop_LEDcolours1.
		/// </summary>
		public string LEDcolours1
		{
			get
			{
				return _prop_LEDcolours1.Value;
			}
			set
			{
				_prop_LEDcolours1.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDcolours2 field (LEDcolours2)
		/// </summary>
		public static readonly Guid _fieldID_LEDcolours2 = new Guid("8c371e6c-43ba-4846-a251-ba372f95c882");
		private VELNENEX.Core.IValueProperty<string> _m_prop_LEDcolours2;
		/// <summary>
		/// Same lazy pattern as _prop_LEDcolours1, keyed by _fieldID_LEDcolours2.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_LEDcolours2
		{
			get
			{
				if(_m_prop_LEDcolours2 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_LEDcolours2, ref _m_prop_LEDcolours2);
				}
				return _m_prop_LEDcolours2;
			}
			set
			{
				_m_prop_LEDcolours2 = value;
			}
		}

		public string LEDcolours2
		{
			get
			{
				return _prop_LEDcolours2.Value;
			}
			set
			{
				_prop_LEDcolours2.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDcolours3 field (LEDcolours3)
		/// </summary>
		public static readonly Guid _fieldID_LEDcolours3 = new Guid("d2e6d3c8-ac6e-4554-b4f4-89f8cafdd34e");
		private VELNENEX.Core.IValueProperty<string> _m_prop_LEDcolours3;
		/// <summary>
		/// Third LEDcolours slot, created on first read.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_LEDcolours3
		{
			get
			{
				if(_m_prop_LEDcolours3 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_LEDcolours3, ref _m_prop_LEDcolours3);
				}
				return _m_prop_LEDcolours3;
			}
			set
			{
				_m_prop_LEDcolours3 = value;
			}
		}

		/// <summary>
		/// String wrapper over _prop_LEDcolours3.
		/// </summary>
		public string LEDcolours3
		{
			get
			{
				return _prop_LEDcolours3.Value;
			}
			set
			{
				_prop_LEDcolours3.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDmaxCurrent1 field (LEDmaxCurrent1)
		/// </summary>
		public static readonly Guid _fieldID_LEDmaxCurrent1 = new Guid("b663a0ab-30dc-42e3-9119-89bfcdf27c29");
		/// <summary>
		/// Int-typed backing field for LEDmaxCurrent1; the two fields that follow use the same
		/// type.
		/// </summary>
		private VELNENEX.Core.IValueProperty<int> _m_prop_LEDmaxCurrent1;
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LEDmaxCurrent1
		{
			get
			{
				if(_m_prop_LEDmaxCurrent1 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LEDmaxCurrent1, ref _m_prop_LEDmaxCurrent1);
				}
				return _m_prop_LEDmaxCurrent1;
			}
			set
			{
				_m_prop_LEDmaxCurrent1 = value;
			}
		}

		/// <summary>
		/// Int wrapper: values are forwarded as whole numbers, and this class applies no bounds, so
		/// zero and negative values pass through unchanged.
		/// </summary>
		public int LEDmaxCurrent1
		{
			get
			{
				return _prop_LEDmaxCurrent1.Value;
			}
			set
			{
				_prop_LEDmaxCurrent1.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDmaxCurrent2 field (LEDmaxCurrent2)
		/// </summary>
		public static readonly Guid _fieldID_LEDmaxCurrent2 = new Guid("35944f8d-e25f-48a0-9870-ab1f47e906f0");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LEDmaxCurrent2;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LEDmaxCurrent2.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LEDmaxCurrent2
		{
			get
			{
				if(_m_prop_LEDmaxCurrent2 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LEDmaxCurrent2, ref _m_prop_LEDmaxCurrent2);
				}
				return _m_prop_LEDmaxCurrent2;
			}
			set
			{
				_m_prop_LEDmaxCurrent2 = value;
			}
		}

		public int LEDmaxCurrent2
		{
			get
			{
				return _prop_LEDmaxCurrent2.Value;
			}
			set
			{
				_prop_LEDmaxCurrent2.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LEDmaxCurrent3 field (LEDmaxCurrent3)
		/// </summary>
		public static readonly Guid _fieldID_LEDmaxCurrent3 = new Guid("134f39f7-8109-4701-b4f1-a5f3bde6c3e0");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LEDmaxCurrent3;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LEDmaxCurrent3.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LEDmaxCurrent3
		{
			get
			{
				if(_m_prop_LEDmaxCurrent3 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LEDmaxCurrent3, ref _m_prop_LEDmaxCurrent3);
				}
				return _m_prop_LEDmaxCurrent3;
			}
			set
			{
				_m_prop_LEDmaxCurrent3 = value;
			}
		}

		public int LEDmaxCurrent3
		{
			get
			{
				return _prop_LEDmaxCurrent3.Value;
			}
			set
			{
				_prop_LEDmaxCurrent3.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_DAC1 field (DAC1)
		/// </summary>
		public static readonly Guid _fieldID_DAC1 = new Guid("d6ce7303-52ae-473c-8a1d-612b85953e55");
		private VELNENEX.Core.IValueProperty<int> _m_prop_DAC1;
		/// <summary>
		/// DAC1, DAC2 and DAC3 are int-typed fields that each follow the lazy pattern with their
		/// own Guid.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_DAC1
		{
			get
			{
				if(_m_prop_DAC1 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_DAC1, ref _m_prop_DAC1);
				}
				return _m_prop_DAC1;
			}
			set
			{
				_m_prop_DAC1 = value;
			}
		}

		/// <summary>
		/// Int wrapper over _prop_DAC1; a long value needs an explicit cast, and an unchecked cast
		/// of a value above int.MaxValue wraps around.
		/// </summary>
		public int DAC1
		{
			get
			{
				return _prop_DAC1.Value;
			}
			set
			{
				_prop_DAC1.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_DAC2 field (DAC2)
		/// </summary>
		public static readonly Guid _fieldID_DAC2 = new Guid("1f92071a-35e5-4c65-baf8-c0d40cc8f636");
		private VELNENEX.Core.IValueProperty<int> _m_prop_DAC2;
		/// <summary>
		/// Lazy getter keyed by _fieldID_DAC2.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_DAC2
		{
			get
			{
				if(_m_prop_DAC2 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_DAC2, ref _m_prop_DAC2);
				}
				return _m_prop_DAC2;
			}
			set
			{
				_m_prop_DAC2 = value;
			}
		}

		public int DAC2
		{
			get
			{
				return _prop_DAC2.Value;
			}
			set
			{
				_prop_DAC2.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_DAC3 field (DAC3)
		/// </summary>
		public static readonly Guid _fieldID_DAC3 = new Guid("0a8e32b6-aa19-40de-a85f-7e4ecb8c9046");
		private VELNENEX.Core.IValueProperty<int> _m_prop_DAC3;
		/// <summary>
		/// Lazy getter keyed by _fieldID_DAC3.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_DAC3
		{
			get
			{
				if(_m_prop_DAC3 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_DAC3, ref _m_prop_DAC3);
				}
				return _m_prop_DAC3;
			}
			set
			{
				_m_prop_DAC3 = value;
			}
		}

		public int DAC3
		{
			get
			{
				return _prop_DAC3.Value;
			}
			set
			{
				_prop_DAC3.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_BitmapColour1 field (BitmapColour1)
		/// </summary>
		public static readonly Guid _fieldID_BitmapColour1 = new Guid("a967cd0e-1d97-4bc2-a892-f037ff3151a2");
		private VELNENEX.Core.IValueProperty<int> _m_prop_BitmapColour1;
		/// <summary>
		/// BitmapColour1 is typed int, unlike the string-typed Colour and LEDcolours fields above,
		/// so its value is a number rather than text.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_BitmapColour1
		{
			get
			{
				if(_m_prop_BitmapColour1 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_BitmapColour1, ref _m_prop_BitmapColour1);
				}
				return _m_prop_BitmapColour1;
			}
			set
			{
				_m_prop_BitmapColour1 = value;
			}
		}

		/// <summary>
		/// Int wrapper; a colour held in any other form has to be converted to int before it is
		/// assigned here.
		/// </summary>
		public int BitmapColour1
		{
			get
			{
				return _prop_BitmapColour1.Value;
			}
			set
			{
				_prop_BitmapColour1.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_BitmapColour2 field (BitmapColour2)
		/// </summary>
		public static readonly Guid _fieldID_BitmapColour2 = new Guid("3655ce6c-5f8a-4b18-a299-82f1764f64a0");
		private VELNENEX.Core.IValueProperty<int> _m_prop_BitmapColour2;
		/// <summary>
		/// Lazy getter keyed by _fieldID_BitmapColour2.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_BitmapColour2
		{
			get
			{
				if(_m_prop_BitmapColour2 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_BitmapColour2, ref _m_prop_BitmapColour2);
				}
				return _m_prop_BitmapColour2;
			}
			set
			{
				_m_prop_BitmapColour2 = value;
			}
		}

		public int BitmapColour2
		{
			get
			{
				return _prop_BitmapColour2.Value;
			}
			set
			{
				_prop_BitmapColour2.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_BitmapColour3 field (BitmapColour3)
		/// </summary>
		public static readonly Guid _fieldID_BitmapColour3 = new Guid("c7f8f944-6534-4058-9178-8d9d3e4cf268");
		private VELNENEX.Core.IValueProperty<int> _m_prop_BitmapColour3;
		/// <summary>
		/// Lazy getter keyed by _fieldID_BitmapColour3.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_BitmapColour3
		{
			get
			{
				if(_m_prop_BitmapColour3 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_BitmapColour3, ref _m_prop_BitmapColour3);
				}
				return _m_prop_BitmapColour3;
			}
			set
			{
				_m_prop_BitmapColour3 = value;
			}
		}

		public int BitmapColour3
		{
			get
			{
				return _prop_BitmapColour3.Value;
			}
			set
			{
				_prop_BitmapColour3.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current11 field (Current11)
		/// </summary>
		public static readonly Guid _fieldID_Current11 = new Guid("1c70e3ae-c2fb-47d6-915a-7f204f43004a");
		private VELNENEX.Core.IValueProperty<float> _m_prop_Current11;
		/// <summary>
		/// Current11, Current12 and Current13 are float-typed; Current14, the fourth member of this
		/// numbered group, is declared with int.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Current11
		{
			get
			{
				if(_m_prop_Current11 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Current11, ref _m_prop_Current11);
				}
				return _m_prop_Current11;
			}
			set
			{
				_m_prop_Current11 = value;
			}
		}

		/// <summary>
		/// Float wrapper; an int such as 12 converts implicitly to 12.0f on assignment.
		/// </summary>
		public float Current11
		{
			get
			{
				return _prop_Current11.Value;
			}
			set
			{
				_prop_Current11.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current12 field (Current12)
		/// </summary>
		public static readonly Guid _fieldID_Current12 = new Guid("d26bc6fe-2d2a-430c-a7c7-9c3547ac5986");
		private VELNENEX.Core.IValueProperty<float> _m_prop_Current12;
		/// <summary>
		/// Lazy getter keyed by _fieldID_Current12.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Current12
		{
			get
			{
				if(_m_prop_Current12 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Current12, ref _m_prop_Current12);
				}
				return _m_prop_Current12;
			}
			set
			{
				_m_prop_Current12 = value;
			}
		}

		public float Current12
		{
			get
			{
				return _prop_Current12.Value;
			}
			set
			{
				_prop_Current12.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current13 field (Current13)
		/// </summary>
		public static readonly Guid _fieldID_Current13 = new Guid("9bcb4da5-b311-4afa-91e0-bfcbe7bf462a");
		private VELNENEX.Core.IValueProperty<float> _m_prop_Current13;
		/// <summary>
		/// Lazy getter keyed by _fieldID_Current13.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Current13
		{
			get
			{
				if(_m_prop_Current13 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Current13, ref _m_prop_Current13);
				}
				return _m_prop_Current13;
			}
			set
			{
				_m_prop_Current13 = value;
			}
		}

		public float Current13
		{
			get
			{
				return _prop_Current13.Value;
			}
			set
			{
				_prop_Current13.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current14 field (Current14)
		/// </summary>
		public static readonly Guid _fieldID_Current14 = new Guid("2c73a04e-a345-4656-8117-5c33e1b43a43");
		private VELNENEX.Core.IValueProperty<int> _m_prop_Current14;
		/// <summary>
		/// Unlike Current11 to Current13, this field is typed int, so its _CreateProperty call uses
		/// IValueProperty&lt;int&gt;.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_Current14
		{
			get
			{
				if(_m_prop_Current14 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_Current14, ref _m_prop_Current14);
				}
				return _m_prop_Current14;
			}
			set
			{
				_m_prop_Current14 = value;
			}
		}

		/// <summary>
		/// Because the type is int, a float has to be cast explicitly before assignment; for
		/// example, (int)1.9f becomes 1 by truncation.
		/// </summary>
		public int Current14
		{
			get
			{
				return _prop_Current14.Value;
			}
			set
			{
				_prop_Current14.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current21 field (Current21)
		/// </summary>
		public static readonly Guid _fieldID_Current21 = new Guid("6415bb2c-f793-48ee-90ff-b48292300fb4");
		private VELNENEX.Core.IValueProperty<float> _m_prop_Current21;
		/// <summary>
		/// Current21 to Current23 are float-typed and follow the same lazy pattern as Current11 to
		/// Current13.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Current21
		{
			get
			{
				if(_m_prop_Current21 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Current21, ref _m_prop_Current21);
				}
				return _m_prop_Current21;
			}
			set
			{
				_m_prop_Current21 = value;
			}
		}

		/// <summary>
		/// Float wrapper over _prop_Current21.
		/// </summary>
		public float Current21
		{
			get
			{
				return _prop_Current21.Value;
			}
			set
			{
				_prop_Current21.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current22 field (Current22)
		/// </summary>
		public static readonly Guid _fieldID_Current22 = new Guid("a67f3120-9fb8-48ad-83fa-38962264b18b");
		private VELNENEX.Core.IValueProperty<float> _m_prop_Current22;
		/// <summary>
		/// Lazy getter keyed by _fieldID_Current22.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Current22
		{
			get
			{
				if(_m_prop_Current22 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Current22, ref _m_prop_Current22);
				}
				return _m_prop_Current22;
			}
			set
			{
				_m_prop_Current22 = value;
			}
		}

		public float Current22
		{
			get
			{
				return _prop_Current22.Value;
			}
			set
			{
				_prop_Current22.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current23 field (Current23)
		/// </summary>
		public static readonly Guid _fieldID_Current23 = new Guid("2d5d72d0-230b-4421-94ba-cb160f917f51");
		private VELNENEX.Core.IValueProperty<float> _m_prop_Current23;
		/// <summary>
		/// Lazy getter keyed by _fieldID_Current23.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Current23
		{
			get
			{
				if(_m_prop_Current23 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Current23, ref _m_prop_Current23);
				}
				return _m_prop_Current23;
			}
			set
			{
				_m_prop_Current23 = value;
			}
		}

		public float Current23
		{
			get
			{
				return _prop_Current23.Value;
			}
			set
			{
				_prop_Current23.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_Current24 field (Current24)
		/// </summary>
		public static readonly Guid _fieldID_Current24 = new Guid("2cbe0933-4a79-462b-9b50-6fa0935c5a6c");
		private VELNENEX.Core.IValueProperty<int> _m_prop_Current24;
		/// <summary>
		/// Int-typed like Current14, and unlike Current21 to Current23, so the _CreateProperty call
		/// below is made with IValueProperty&lt;int&gt;.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_Current24
		{
			get
			{
				if(_m_prop_Current24 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_Current24, ref _m_prop_Current24);
				}
				return _m_prop_Current24;
			}
			set
			{
				_m_prop_Current24 = value;
			}
		}

		/// <summary>
		/// Int wrapper; fractional values are lost once they are cast to int before assignment.
		/// </summary>
		public int Current24
		{
			get
			{
				return _prop_Current24.Value;
			}
			set
			{
				_prop_Current24.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim41 field (CurrentDim41)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim41 = new Guid("d048b0cf-0236-4f3d-a895-67e99ea17e88");
		private VELNENEX.Core.IValueProperty<float> _m_prop_CurrentDim41;
		/// <summary>
		/// CurrentDim41 to CurrentDim43 are float-typed, and CurrentDim44 is int-typed, matching
		/// the split used in the Current groups.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_CurrentDim41
		{
			get
			{
				if(_m_prop_CurrentDim41 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_CurrentDim41, ref _m_prop_CurrentDim41);
				}
				return _m_prop_CurrentDim41;
			}
			set
			{
				_m_prop_CurrentDim41 = value;
			}
		}

		/// <summary>
		/// Float wrapper over _prop_CurrentDim41.
		/// </summary>
		public float CurrentDim41
		{
			get
			{
				return _prop_CurrentDim41.Value;
			}
			set
			{
				_prop_CurrentDim41.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim42 field (CurrentDim42)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim42 = new Guid("0861808b-86cd-4639-b565-6879d05d513c");
		private VELNENEX.Core.IValueProperty<float> _m_prop_CurrentDim42;
		/// <summary>
		/// Lazy getter keyed by _fieldID_CurrentDim42.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_CurrentDim42
		{
			get
			{
				if(_m_prop_CurrentDim42 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_CurrentDim42, ref _m_prop_CurrentDim42);
				}
				return _m_prop_CurrentDim42;
			}
			set
			{
				_m_prop_CurrentDim42 = value;
			}
		}

		public float CurrentDim42
		{
			get
			{
				return _prop_CurrentDim42.Value;
			}
			set
			{
				_prop_CurrentDim42.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim43 field (CurrentDim43)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim43 = new Guid("42a0cd24-66d0-46ae-8020-c5cef339f24c");
		private VELNENEX.Core.IValueProperty<float> _m_prop_CurrentDim43;
		/// <summary>
		/// Lazy getter keyed by _fieldID_CurrentDim43.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_CurrentDim43
		{
			get
			{
				if(_m_prop_CurrentDim43 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_CurrentDim43, ref _m_prop_CurrentDim43);
				}
				return _m_prop_CurrentDim43;
			}
			set
			{
				_m_prop_CurrentDim43 = value;
			}
		}

		public float CurrentDim43
		{
			get
			{
				return _prop_CurrentDim43.Value;
			}
			set
			{
				_prop_CurrentDim43.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim44 field (CurrentDim44)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim44 = new Guid("b0024681-0bec-48b1-aa52-2b4d13d10768");
		private VELNENEX.Core.IValueProperty<int> _m_prop_CurrentDim44;
		/// <summary>
		/// Int-typed fourth member of the CurrentDim4 group; its creation call uses
		/// IValueProperty&lt;int&gt;.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_CurrentDim44
		{
			get
			{
				if(_m_prop_CurrentDim44 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_CurrentDim44, ref _m_prop_CurrentDim44);
				}
				return _m_prop_CurrentDim44;
			}
			set
			{
				_m_prop_CurrentDim44 = value;
			}
		}

		/// <summary>
		/// Int wrapper over _prop_CurrentDim44.
		/// </summary>
		public int CurrentDim44
		{
			get
			{
				return _prop_CurrentDim44.Value;
			}
			set
			{
				_prop_CurrentDim44.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim61 field (CurrentDim61)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim61 = new Guid("a20e88d2-c439-44d1-8ec5-92f0a8618cec");
		private VELNENEX.Core.IValueProperty<float> _m_prop_CurrentDim61;
		/// <summary>
		/// The CurrentDim61 to CurrentDim64 group repeats the CurrentDim4 layout: three float-typed
		/// fields followed by one int-typed field.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_CurrentDim61
		{
			get
			{
				if(_m_prop_CurrentDim61 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_CurrentDim61, ref _m_prop_CurrentDim61);
				}
				return _m_prop_CurrentDim61;
			}
			set
			{
				_m_prop_CurrentDim61 = value;
			}
		}

		/// <summary>
		/// Float wrapper over _prop_CurrentDim61.
		/// </summary>
		public float CurrentDim61
		{
			get
			{
				return _prop_CurrentDim61.Value;
			}
			set
			{
				_prop_CurrentDim61.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim62 field (CurrentDim62)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim62 = new Guid("0e40a4a5-529e-405f-8d50-59786096ac74");
		private VELNENEX.Core.IValueProperty<float> _m_prop_CurrentDim62;
		/// <summary>
		/// Lazy getter keyed by _fieldID_CurrentDim62.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_CurrentDim62
		{
			get
			{
				if(_m_prop_CurrentDim62 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_CurrentDim62, ref _m_prop_CurrentDim62);
				}
				return _m_prop_CurrentDim62;
			}
			set
			{
				_m_prop_CurrentDim62 = value;
			}
		}

		public float CurrentDim62
		{
			get
			{
				return _prop_CurrentDim62.Value;
			}
			set
			{
				_prop_CurrentDim62.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim63 field (CurrentDim63)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim63 = new Guid("fe76b6e3-c0f6-47fd-8808-f6ded8c38463");
		private VELNENEX.Core.IValueProperty<float> _m_prop_CurrentDim63;
		/// <summary>
		/// Lazy getter keyed by _fieldID_CurrentDim63.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_CurrentDim63
		{
			get
			{
				if(_m_prop_CurrentDim63 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_CurrentDim63, ref _m_prop_CurrentDim63);
				}
				return _m_prop_CurrentDim63;
			}
			set
			{
				_m_prop_CurrentDim63 = value;
			}
		}

		public float CurrentDim63
		{
			get
			{
				return _prop_CurrentDim63.Value;
			}
			set
			{
				_prop_CurrentDim63.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_CurrentDim64 field (CurrentDim64)
		/// </summary>
		public static readonly Guid _fieldID_CurrentDim64 = new Guid("8d09960f-296a-4ff9-8f13-31491e293935");
		private VELNENEX.Core.IValueProperty<int> _m_prop_CurrentDim64;
		/// <summary>
		/// Int-typed fourth member of the CurrentDim6 group.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_CurrentDim64
		{
			get
			{
				if(_m_prop_CurrentDim64 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_CurrentDim64, ref _m_prop_CurrentDim64);
				}
				return _m_prop_CurrentDim64;
			}
			set
			{
				_m_prop_CurrentDim64 = value;
			}
		}

		/// <summary>
		/// Int wrapper over _prop_CurrentDim64.
		/// </summary>
		public int CurrentDim64
		{
			get
			{
				return _prop_CurrentDim64.Value;
			}
			set
			{
				_prop_CurrentDim64.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_FlickerOK field (FlickerOK)
		/// </summary>
		public static readonly Guid _fieldID_FlickerOK = new Guid("72c45aa0-66ae-4f6d-b1e8-a0d5978eefb7");
		/// <summary>
		/// The only bool-typed field in this class; its creation call uses
		/// IValueProperty&lt;bool&gt;.
		/// </summary>
		private VELNENEX.Core.IValueProperty<bool> _m_prop_FlickerOK;
		public virtual VELNENEX.Core.IValueProperty<bool> _prop_FlickerOK
		{
			get
			{
				if(_m_prop_FlickerOK == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<bool>>(_fieldID_FlickerOK, ref _m_prop_FlickerOK);
				}
				return _m_prop_FlickerOK;
			}
			set
			{
				_m_prop_FlickerOK = value;
			}
		}

		/// <summary>
		/// Bool wrapper; the value it returns before any assignment is whatever the created
		/// property object reports, because this class sets no initial value.
		/// </summary>
		public bool FlickerOK
		{
			get
			{
				return _prop_FlickerOK.Value;
			}
			set
			{
				_prop_FlickerOK.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB101 field (LB101)
		/// </summary>
		public static readonly Guid _fieldID_LB101 = new Guid("a346cccd-3c32-4613-b0ae-abb4dafd4f8c");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB101;
		/// <summary>
		/// LB101 to LB104 and LB051 to LB054 are eight int-typed fields, each with its own Guid and
		/// its own lazy creation.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB101
		{
			get
			{
				if(_m_prop_LB101 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB101, ref _m_prop_LB101);
				}
				return _m_prop_LB101;
			}
			set
			{
				_m_prop_LB101 = value;
			}
		}

		/// <summary>
		/// Int wrapper over _prop_LB101.
		/// </summary>
		public int LB101
		{
			get
			{
				return _prop_LB101.Value;
			}
			set
			{
				_prop_LB101.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB102 field (LB102)
		/// </summary>
		public static readonly Guid _fieldID_LB102 = new Guid("16b7be0b-51ac-46e7-9a28-7feb1145692a");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB102;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LB102.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB102
		{
			get
			{
				if(_m_prop_LB102 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB102, ref _m_prop_LB102);
				}
				return _m_prop_LB102;
			}
			set
			{
				_m_prop_LB102 = value;
			}
		}

		public int LB102
		{
			get
			{
				return _prop_LB102.Value;
			}
			set
			{
				_prop_LB102.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB103 field (LB103)
		/// </summary>
		public static readonly Guid _fieldID_LB103 = new Guid("17077a42-4a03-4e9f-a316-e4cac7ba79bc");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB103;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LB103.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB103
		{
			get
			{
				if(_m_prop_LB103 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB103, ref _m_prop_LB103);
				}
				return _m_prop_LB103;
			}
			set
			{
				_m_prop_LB103 = value;
			}
		}

		public int LB103
		{
			get
			{
				return _prop_LB103.Value;
			}
			set
			{
				_prop_LB103.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB104 field (LB104)
		/// </summary>
		public static readonly Guid _fieldID_LB104 = new Guid("1a55e5c1-d7c4-4611-9037-738332cc3669");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB104;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LB104.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB104
		{
			get
			{
				if(_m_prop_LB104 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB104, ref _m_prop_LB104);
				}
				return _m_prop_LB104;
			}
			set
			{
				_m_prop_LB104 = value;
			}
		}

		public int LB104
		{
			get
			{
				return _prop_LB104.Value;
			}
			set
			{
				_prop_LB104.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB051 field (LB051)
		/// </summary>
		public static readonly Guid _fieldID_LB051 = new Guid("f4dac089-8db5-4965-aab3-42986c99d4c4");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB051;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LB051; this field is separate from LB101 even though the
		/// two names end in the same digit.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB051
		{
			get
			{
				if(_m_prop_LB051 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB051, ref _m_prop_LB051);
				}
				return _m_prop_LB051;
			}
			set
			{
				_m_prop_LB051 = value;
			}
		}

		/// <summary>
		/// Int wrapper over _prop_LB051.
		/// </summary>
		public int LB051
		{
			get
			{
				return _prop_LB051.Value;
			}
			set
			{
				_prop_LB051.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB052 field (LB052)
		/// </summary>
		public static readonly Guid _fieldID_LB052 = new Guid("39f5e4c9-20cf-4106-9a78-c32c092e7773");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB052;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LB052.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB052
		{
			get
			{
				if(_m_prop_LB052 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB052, ref _m_prop_LB052);
				}
				return _m_prop_LB052;
			}
			set
			{
				_m_prop_LB052 = value;
			}
		}

		public int LB052
		{
			get
			{
				return _prop_LB052.Value;
			}
			set
			{
				_prop_LB052.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB053 field (LB053)
		/// </summary>
		public static readonly Guid _fieldID_LB053 = new Guid("7f610dbf-8b8d-4ec5-9278-d8c6642a394d");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB053;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LB053.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB053
		{
			get
			{
				if(_m_prop_LB053 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB053, ref _m_prop_LB053);
				}
				return _m_prop_LB053;
			}
			set
			{
				_m_prop_LB053 = value;
			}
		}

		public int LB053
		{
			get
			{
				return _prop_LB053.Value;
			}
			set
			{
				_prop_LB053.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_LB054 field (LB054)
		/// </summary>
		public static readonly Guid _fieldID_LB054 = new Guid("911292c1-9a8d-4b3f-8df2-817a19e1098e");
		private VELNENEX.Core.IValueProperty<int> _m_prop_LB054;
		/// <summary>
		/// Lazy getter keyed by _fieldID_LB054.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_LB054
		{
			get
			{
				if(_m_prop_LB054 == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_LB054, ref _m_prop_LB054);
				}
				return _m_prop_LB054;
			}
			set
			{
				_m_prop_LB054 = value;
			}
		}

		public int LB054
		{
			get
			{
				return _prop_LB054.Value;
			}
			set
			{
				_prop_LB054.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_HorOffset field (HorOffset)
		/// </summary>
		public static readonly Guid _fieldID_HorOffset = new Guid("7f33ab9f-791f-4b52-9cec-7013af1a45d1");
		private VELNENEX.Core.IValueProperty<float> _m_prop_HorOffset;
		/// <summary>
		/// Float-typed backing field for HorOffset, one of the two values that _SetOffset reads.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_HorOffset
		{
			get
			{
				if(_m_prop_HorOffset == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_HorOffset, ref _m_prop_HorOffset);
				}
				return _m_prop_HorOffset;
			}
			set
			{
				_m_prop_HorOffset = value;
			}
		}

		/// <summary>
		/// Read by _SetOffset as the horizontal argument. If nothing has touched this property
		/// before, that read creates its property object.
		/// </summary>
		public float HorOffset
		{
			get
			{
				return _prop_HorOffset.Value;
			}
			set
			{
				_prop_HorOffset.Value = value;
			}
		}

		/// <summary>
		/// The ID of the _prop_VerOffset field (VerOffset)
		/// </summary>
		public static readonly Guid _fieldID_VerOffset = new Guid("ae528138-0839-4365-9bbd-114a1ad658a2");
		private VELNENEX.Core.IValueProperty<float> _m_prop_VerOffset;
		/// <summary>
		/// Float-typed backing field for VerOffset, the second value that _SetOffset reads.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_VerOffset
		{
			get
			{
				if(_m_prop_VerOffset == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_VerOffset, ref _m_prop_VerOffset);
				}
				return _m_prop_VerOffset;
			}
			set
			{
				_m_prop_VerOffset = value;
			}
		}

		/// <summary>
		/// Passed second to _SetAsRelativeZero. Example: HorOffset 1.5f and VerOffset -0.25f lead
		/// to _SetAsRelativeZero(1.5f, -0.25f).
		/// </summary>
		public float VerOffset
		{
			get
			{
				return _prop_VerOffset.Value;
			}
			set
			{
				_prop_VerOffset.Value = value;
			}
		}

		/// <summary>
		/// Creates no property objects of its own; it only passes the parent to the Measurement
		/// base, and every field stays null until first read.
		/// </summary>
		public VMSmeasurement(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary>
		/// Initialize All Properties 
		/// </summary>
		public override void _Initialize()
		{
			// Adds no step beyond the base initialization; the properties of this class are
			// created lazily by their getters rather than here.
			base._Initialize();
		}

		#region protected override methods

		/// <summary>
		/// Override called with a device measurement. It acts only when that object is also a
		/// goniometer and otherwise does nothing.
		/// </summary>
		protected override void _SetOffset(Devices.ILaborMeasurement laborMeasurement)
		{
			// The pattern match is false for null as well as for other device types, so in both
			// cases no call is made. When it matches, HorOffset and VerOffset are read at call
			// time, in that order, and passed as the relative zero.
			if (laborMeasurement is Devices.ILaborGoniometer laborGoniometer)
				laborGoniometer._SetAsRelativeZero(HorOffset, VerOffset);
		}

		#endregion protected override methods
	}
}
