/*
 * Stores four identity fields on a repository object: product version, product name and database
 * ID as strings, and a creation date as a DateTime. Each field has a property object that is
 * created on first use from the field's GUID by _CreateProperty and then cached. The public
 * accessors read and write that object's Value. A static finder gets the instance from a fixed
 * path under the repository root.
 */
using System;
using VELNENEX.Core.Types.Basic;
using VELNENEX.Core.Types.Common;
using VELNENEX.Core.Types.Common.MCF;
using VELNENEX.Core.Types.Object_;
using static VELNENEX.Core.Types.Type;
using VELNENEX.Core.Types.Value;

namespace VELNENEX.Core
{
	using System.Runtime.CompilerServices;

    using Type = System.Type;

	/// <summary>
	/// Repository object that holds product and database identity information.
	/// </summary>
	public class DatabaseInfo :  Object
    {
		/// <summary>
		/// The new modifier hides the inherited members of the same names, so code that names
		/// DatabaseInfo._ClassID or _ClassIDString gets this type's values.
		/// </summary>
		new public const string _ClassIDString = "6a3f4303-d43d-4bcc-8baf-6ee504aed101";
		new public static readonly ObjectID _ClassID = new ObjectID (_ClassIDString);
        
		/// <summary>
		/// The _prop_ProductVersion getter passes this GUID to _CreateProperty, so changing it
		/// points the accessor at a different field.
		/// </summary>
		public static readonly Guid _fieldID_ProductVersion = new Guid("09fa8cae-f726-4653-a6e8-d3a87f6c339f");
		/// <summary>
		/// The three string fields carry this Type value and the DateTime field carries another, so
		/// the attribute has to match the field's value type.
		/// </summary>
		[ComplexValueProperty(Type="7136c40a-241f-49dc-8e95-53b98b406bf5")]
		IValueProperty<string> _m_prop_ProductVersion;

		public static readonly Guid _fieldID_Product = new Guid("c0691b87-5c82-45a2-8291-90628075eb71");
		[ComplexValueProperty(Type="7136c40a-241f-49dc-8e95-53b98b406bf5")]
		IValueProperty<string> _m_prop_Product;

		public static readonly Guid _fieldID_DatabaseID = new Guid("a10d33a3-6a23-4927-823d-af3547a13180");
		[ComplexValueProperty(Type="7136c40a-241f-49dc-8e95-53b98b406bf5")]
		IValueProperty<string> _m_prop_DatabaseID;

		public static readonly Guid _fieldID_DatabaseCreationDate = new Guid("3d92afdb-fa37-4ce1-893e-0a83189f681b");
		[ComplexValueProperty(Type="c868ab04-9c50-414d-8651-f595d86a75b7")]
		IValueProperty<DateTime> _m_prop_DatabaseCreationDate;

		#region Public Constructors
		/// <summary>
		/// Looks up Configuration/Info/DatabaseInfo under the repository root. Returns null when
		/// the repository or root is null, when nothing is found there, or when the object found is
		/// a different type.
		/// </summary>
		public static DatabaseInfo FindAtDefaultLocation (IRepository repository)
		{
			// The null-conditional operators yield null without calling _Find when the repository
			// or its root is null. The three path segments are searched in the order given.
			var configuration = repository?._Root?._Find (new string[] { "Configuration", "Info", "DatabaseInfo" });

			// The as cast gives null instead of throwing when the object found at the path is not
			// a DatabaseInfo.
			return configuration as DatabaseInfo;
		}

		/// <summary>
		/// The parent is passed through unchanged to Object's constructor.
		/// </summary>
		public DatabaseInfo(IComplexProperty parent): base(parent) { }

		#endregion
		#region Properties
		
		/// <summary> 
        /// P:DatabaseInfo.ProductVersion
        /// </summary>
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<string> _prop_ProductVersion 
        { 
            get 
            { 
                // Created on first access for this field ID. The same lazy pattern applies to each
                // _prop_ getter.
                if (_m_prop_ProductVersion == null)
					this._CreateProperty<IValueProperty<string>> (_fieldID_ProductVersion, ref _m_prop_ProductVersion); 

                return _m_prop_ProductVersion; 
            } 
            set
            { 
                // Replaces the cached property object. Assigning null makes the next get create it
                // again from the field ID.
                _m_prop_ProductVersion = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.DatabaseInfo.ProductVersion
        /// </summary>
		public string ProductVersion
		{
			get
			{
				// The read goes through _prop_ProductVersion, so the first read of the value also
				// creates the property object.
				return _prop_ProductVersion.Value; 
			}
			set
			{
				// The write uses the same lazily created property object, so a set before any get
				// also works.
				_prop_ProductVersion.Value = value; 
			}
		}

		/// <summary> 
        /// P:DatabaseInfo.Product
        /// </summary>
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<string> _prop_Product 
        { 
            get 
            { 
                if (_m_prop_Product == null)
					this._CreateProperty<IValueProperty<string>> (_fieldID_Product, ref _m_prop_Product); 

                return _m_prop_Product; 
            } 
            set
            { 
                // As with ProductVersion, a null here only clears the cache and the next get
                // rebuilds it.
                _m_prop_Product = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.DatabaseInfo.Product
        /// </summary>
		public string Product
		{
			get
			{
				return _prop_Product.Value; 
			}
			set
			{
				_prop_Product.Value = value; 
			}
		}

		/// <summary> 
        /// P:DatabaseInfo.DatabaseID
        /// </summary>
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<string> _prop_DatabaseID 
        { 
            get 
            { 
                if (_m_prop_DatabaseID == null)
					this._CreateProperty<IValueProperty<string>> (_fieldID_DatabaseID, ref _m_prop_DatabaseID); 

                return _m_prop_DatabaseID; 
            } 
            set
            { 
                // Assigning a different property object here redirects both DatabaseID accessors
                // to it.
                _m_prop_DatabaseID = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.DatabaseInfo.DatabaseID
        /// </summary>
		public string DatabaseID
		{
			get
			{
				// The database ID is kept as a string and is not parsed or checked here.
				return _prop_DatabaseID.Value; 
			}
			set
			{
				_prop_DatabaseID.Value = value; 
			}
		}

		/// <summary> 
        /// P:DatabaseInfo.DatabaseCreationDate
        /// </summary>
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IValueProperty<DateTime> _prop_DatabaseCreationDate 
        { 
            get 
            { 
                if (_m_prop_DatabaseCreationDate == null)
					this._CreateProperty<IValueProperty<DateTime>> (_fieldID_DatabaseCreationDate, ref _m_prop_DatabaseCreationDate); 

                return _m_prop_DatabaseCreationDate; 
            } 
            set
            { 
                // Setting null leaves the next read of DatabaseCreationDate to create the property
                // again for _fieldID_DatabaseCreationDate.
                _m_prop_DatabaseCreationDate = value; 
            } 
        }
        /// <summary> 
        /// P:VELNENEX.Core.DatabaseInfo.DatabaseCreationDate
        /// </summary>
		public DateTime DatabaseCreationDate
		{
			get
			{
				return _prop_DatabaseCreationDate.Value; 
			}
			set
			{
				_prop_DatabaseCreationDate.Value = value; 
			}
		}
		#endregion
	}
}
