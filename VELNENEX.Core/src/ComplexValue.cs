using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using VELNENEX.Core.Types;
using log4net;

namespace VELNENEX.Core
{
	/// <summary>
	/// This calls acts as the complex property within a complext class and contains all the properties a type may have.
	/// </summary>
	/// <remarks>
	/// This is a base class, many methods and properties used throughout Core Scripts and the system at large are actually
	/// defined here.
	/// </remarks>
	public class ComplexValue : INotifyPropertyChanged
	{
		private static readonly ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public ComplexValue(IComplexProperty parent)
		{
			_Property = parent;
		}

		#region _IsInitializing
		private bool	_m_IsInitializing;
		public bool		_IsInitializing
		{
			get { return _m_IsInitializing; }
			private set { _m_IsInitializing = value; }
		}

		#endregion

		#region _Initialize
		public virtual void		_Initialize()
		{
		}

		#endregion
		#region _Creating

		/// <summary>
		/// Flag to describe why this object is being created.
		/// </summary>
		public enum _CreateReason { New, Import, Copy }

		/// <summary>
		/// Called before an object is created but based on special circumstances the object type
		/// needs to be replaced in the creation process.
		/// </summary>
		public virtual void		_Creating(_CreateReason reason)
		{
		}

		#endregion


		/// <summary>
		/// Used by repository to initialize the object after it is created.
		/// </summary>
		public void _CallInitialize()
		{
			// The finally block resets the flag even if _Initialize throws, so the object never
			// stays marked as initializing.
			try
			{
				_IsInitializing = true;
				_Initialize();
			}
			finally
			{
				_IsInitializing = false;
			}
		}
		/// <summary>
		/// Used to initialize anything before the _PostVerify().  Operational only at root repository level.
		/// </summary>
		public virtual void	_InitPhase2()
		{
		}
		/// <summary>
		/// Used to call <see cref="M:VELNENEX.Core.ComplexValue._InitPhase2"/>.
		/// </summary>
		public void		_CallPostInitialize()
		{
			try
			{
				_IsInitializing = true;
				_InitPhase2();
			}
			finally
			{
				_IsInitializing = false;
			}
		}
		
		/// <summary>
		/// Used to check wither the <paramref name="typ"/> is a subclass of this type.
		/// </summary>
		/// <param name="typ">The type to be checked. May not be null.</param>
		/// <returns><code>True</code> is the type inherits from this type, false otherwise.</returns>
		public bool		IsInstanceOf(ComplexType typ)
		{
			return _Property.ComplexValueType.IsSubclassOf(typ);
		}
		
		/// <summary>
		/// Used to check whether the type described by the <paramref name="typeID"/> is a subclass of this type.
		/// </summary>
		/// <param name="typeID">The ID of the type that should be checked.</param>
		/// <returns><code>True</code> if the type inherits from this type, false otherwise.</returns>
		public bool		_IsInstanceOf(ObjectID typeID)
		{
			return _Property.ComplexValueType.IsSubclassOf(typeID);
		}
		
		/// <summary>
		/// Returns the type of this object.
		/// </summary>
		/// <value>
		/// The type of this object.
		/// </value>
		public ComplexType		_ComplexType
		{
			get { return _Property.ComplexValueType; }
		}

		#region _Property
		private IComplexProperty	_m_Property;
		/// <summary>
		/// Gets the complex property this value is attached to.
		/// </summary>
		public IComplexProperty	_Property
		{
			get { return _m_Property; }
			internal set { _m_Property = value; }
		}
		#endregion
		#region _This
		/// <summary>
		/// Gets the container that contains this value.
		/// </summary>
		/// <value>The object that contains this value or <code>null</code> if the value is not
		/// contained in an object.</value>
		/// <exception cref="Exception">If the container could not be determined.</exception>
		public Object	_This
		{
			get
			{
				if (_m_Property != null)
					return _m_Property._This;
				throw new Exception("Internal error: \"_Property\" not defined ! Unable to locate Object.");
			}
		}

		#endregion
		#region _Application
		/// <summary>
		/// Gets the application instance that this value belongs to.
		/// </summary>
		/// <value>The application instance.</value>
		public Application	_Application
		{
			get	{	return _Repository.BaseRepository._Application;	}
		}

		#endregion
		#region _Repository
		/// <summary>
		/// Gets the repository where this values lives in.
		/// </summary>
		/// <value>The repository instance.</value>
		/// <exception cref="Exception">If the repository could not be determined.</exception>
		public IRepository	_Repository
		{
			get
			{
				if (_m_Property != null)
					return _m_Property._Repository;
				throw new Exception("Internal error: \"_Property\" not defined ! Unable to locate the repository.");
			}
		}

		#endregion

		/// <summary>
		/// Synchronizes the associated repository.
		/// </summary>
		/// <seealso cref="VELNENEX.Core.IRepository._Synchronize"/>
		public virtual void		_Synchronize()
		{
			_Repository._Synchronize();
		}

		#region _DistinguishedProperty
		public virtual IPropertyBase	_DistinguishedProperty
		{
			get	{	return null;	}
		}

		[Obsolete("Currently not used anywhere and probably never will. Use _DistinguishedProperty instead.")]
		public virtual IPropertyBase[]	_DistinguishedProperties
		{
			get	{	return new IPropertyBase [] {_DistinguishedProperty};	}
		}

		#endregion
		#region _CreateProperty<T>
		/// <summary>
		/// Creates the property described by the 'field'. Allocates a new property of type 'T', and assigns it
		/// to this value.
		/// </summary>
		public void		_CreatePropertyFromField<T>(ComplexField field, ref T prop)
			where T : class, IPropertyBase
		{
			// create the property
			field._DelegateCreateProperty<T>(null, _Property, typeof(Guid), field._FieldID, ref prop);
			if (prop == null)
				throw new Exception("ERROR:  (ComlexValue._CreateProperty<T>) Property not created!");
		}

		#endregion
		/// <summary>
		/// Creates a value property for a given field ID or throws an exception.
		/// </summary>
		/// <param name="fieldID">The ID of the to be property-ized field.</param>
		/// <param name="prop">The resulting field or null if none could not be found.</param>
		/// <exception cref="PropertyCreationException">If no instance could been created.</exception>
		public void		_CreateProperty<T>(Guid fieldID, ref T prop)
			where T : class, IPropertyBase
		{
			ComplexField field;
			// The field must be declared on this value's complex type. An unknown id is logged
			// with the object and class paths and raised as PropertyCreationException; the method
			// does not return a null property.
			if (_Property.ComplexValueType._FieldIDTable.TryGetValue(fieldID, out field))
			{
				_CreatePropertyFromField(field, ref prop);
			}
			else
			{
				Object               thisObject = _This;
				Object               type       = _Property.PropertyType;
				string               message    = string.Format("Property creation failed ! Object: {0}[{1}] Class: {2}[{3}] Field-ID {4}",
				                                     thisObject.FullPath(), thisObject.ObjectID,
				                                     type.FullPath(), type.ObjectID, fieldID);
				Log.Error(message);
				throw new PropertyCreationException(type.ObjectID, type.Name, fieldID);
			}
		}
		/// <summary>
		/// Prototyped.
		/// </summary>
		public void		_CreateProperty(ComplexField field, ref IPropertyBase prop)
		{
			try
			{
				// The property type is only known at run time, so the generic
				// _CreatePropertyFromField is bound through reflection to IValueProperty<T>, where
				// T is the field's underlying value type.
				System.Type genericType     = typeof (IValueProperty<>).MakeGenericType(field._UnderlyingFieldValueType);
				var        thisType        = GetType();
				MethodInfo method          = thisType.GetMethod("_CreatePropertyFromField");
				MethodInfo generic         = method.MakeGenericMethod(genericType);
				object[]   genericArgument = new object[] { field, prop };
				generic.Invoke(this, genericArgument);
				// Reflection passes a ref argument through the argument array, so the created
				// property has to be read back from slot 1.
				prop = genericArgument [1] as IPropertyBase;
			}
			catch (Exception e)
			{
				Log.Error(".CreateProperty() " + e.Message);
				Log.Error(string.Format("... fieldID={0}  fieldName={1}", field.FieldID, field.Name));
			}
		}

		#region _GetObject
		/// <summary>
		/// Returns the object with the specified ID
		/// </summary>
		/// <param name="objectID">The ID of the to be retrieved object.</param>
		/// <returns>The object with the specified ID or <see langword="null"/>.</returns>
		public Object _GetObject(ObjectID objectID)
		{
			object result = _Repository.TryGet<Object>(objectID);
			return (Object) result;
		}
		#endregion 

		#region _DynamicProperties
		/// <summary>
		/// A table containing dynamic fields by their IDs.  Returns the property
		/// bound to the dynamic field identified by the given ID if present
		/// or null if the ID is not part of the non-static fields of this type.
		/// </summary>
		/// <remarks>If the property is null it is created on the fly.</remarks>
		private	Dictionary<Guid, IPropertyBase> 	_m_DynamicProperties = null;
		public Dictionary<Guid, IPropertyBase> 	_DynamicProperties
		{
			get
			{
				if (_m_DynamicProperties == null)
					_m_DynamicProperties = new Dictionary<Guid, IPropertyBase>();
				return _m_DynamicProperties;
			}
			// The setter ignores its value; the table can only be reached through the lazy getter.
			private set {}
		}

		#endregion
		#region Property []

		/// <summary>
		/// The complex field type accessor on the object.
		/// </summary>
		/// <value>Property type.</value>
		public IPropertyBase	this[Guid index]
		{
			get
			{
				IPropertyBase prop = null;
				ComplexField field;
				if (_ComplexType._FieldIDTable.TryGetValue(index, out field))
				{
					// A field that is backed by a CLR property is read through that property,
					// which creates it lazily. Fields with no CLR property are created once and
					// cached in _DynamicProperties.
					PropertyInfo pi = field._PropertyInfo;
					if (pi != null)
					{
						try
						{
							prop = pi.GetValue(this, null) as IPropertyBase;
						}
						catch (TargetInvocationException tiex)
						{
                            Log.Error($"PropertyInfo.GetValue FieldID: {index}  --  {tiex.InnerException.Message}\n{tiex.InnerException.StackTrace}");
						}
						catch (Exception ex)
						{
                            Log.Error($"PropertyInfo.GetValue FieldID: {index}  --  {ex.Message}\n{ex.StackTrace}");
							Object obj = this as Object;
							if (obj != null)
								Log.Error($"{pi} is NOT property of {obj.FullPath()}, maybe wrong inheritance");
						}
					}
					else if (!_DynamicProperties.TryGetValue(index, out prop))
					{
						this._CreateProperty(field, ref prop);
						if (prop != null) _DynamicProperties.Add(field._FieldID, prop);
					}
				}
				else
				{
					prop = null;
					// A lookup with Guid.Empty returns null without a warning.
					if (!index.Equals(Guid.Empty))
					{
						Log.Warn($"Field not found. ID : {index} in Object {_This._ComplexType.Name}[{_This.Name}] {_This.ObjectID}");
					}
				}
				return prop;
			}
		}
		/// <summary>
		/// The complex field type accessor on the object.
		/// </summary>
		/// <value>Property type.</value>
		public IPropertyBase	this[string index]
		{
			get	{
				ComplexField field;
				// An unknown name returns null rather than going to the Guid indexer.
				return _ComplexType._FieldNameTable.TryGetValue(index, out field) ? this[field._FieldID] : null;
			}
		}
		#endregion


		#region INotifyProperty

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				lock (_propertyChangedLock)
				{
					// The first subscriber triggers the reflection scan that attaches the relays.
					// This happens once, under the same lock as the handler change.
					InitializePropertyChanged();
					_propertyChangedHandler += value;
				}
			}
			remove
			{
				lock (_propertyChangedLock)
				{
					// Removing a multicast delegate only removes a matching contiguous sequence of
					// the invocation list, which is why a warning is logged here.
					if (value.GetInvocationList().Length != 1)
					{
						Log.Warn($"{nameof(PropertyChanged)}.remove: Argument is a multi-cast delegate. " +
						         "This can lead to unexpected results.");
                    }
					_propertyChangedHandler -= value;
				}
			}
		}

		internal ComplexValue()
			: this(null) { }

		private readonly object _propertyChangedLock = new object();
		private PropertyChangedEventHandler _propertyChangedHandler;
		private bool _propertyChangedInitialized;
		private Dictionary<string, PropertyNotificationRelay> _propertyNotificationRelays;

		private void NotifyPropertyChanged(string propertyName)
		{
			// Copying to a local before invoking avoids a race with a concurrent unsubscribe.
			// Nothing is raised until someone subscribes.
			_propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void AttachPropertyChangedNotification(string propertyName, INotificationProperty property)
		{
			// "_prop_Name" is relayed as "Name", so listeners see the public property name.
			if (propertyName.StartsWith("_prop_"))
			{
				// skip the prefix, because "_prop_" has a length of 6
				propertyName = propertyName.Substring(6);
			}

			if (_propertyNotificationRelays == null)
			{
				_propertyNotificationRelays = new Dictionary<string, PropertyNotificationRelay>();
			}

			// Only one relay is kept per name, so the same property's ValueChanged is never
			// subscribed twice.
			if (!_propertyNotificationRelays.ContainsKey(propertyName))
			{
				_propertyNotificationRelays[propertyName] = new PropertyNotificationRelay(this, propertyName, property);
			}
		}

		/// <summary>
		/// <para>
		/// Does the magic of attaching <see cref="INotifyPropertyChanged"/> and relaying the
		/// notifications to our event, making VELNENEX.Core <see cref="ComplexValue"/> subclasses compatible
		/// with systems that work with <see cref="INotifyPropertyChanged"/> instead of events.
		/// </para>
		/// <para>
		/// Do not call this method from your constructor.
		/// Instead, we do it "lazily" via the first subscription to the property changed event, so that
		/// the observer segment of the system is not affected when the XMLDB loads the object from the
		/// database. Subscription of <see cref="PropertyChanged"/> implies some interest in
		/// tracking changes, so that's when we kick in.
		/// </para>
		/// </summary>
		private void InitializePropertyChanged()
		{
			if (_propertyChangedInitialized)
			{
				return;
			}
			
			// The flag is set before the scan, so a failure partway through is not retried on
			// later subscriptions.
			_propertyChangedInitialized = true;

			// Search for all properties with a name starting "_prop_" and implemnting
			// INotificationProperty. Attach to the event of that property, and relay its signals.
			var properties = GetType().GetProperties();
			var fields = properties
				.Where(p => p.Name.StartsWith("_prop_"))
				.Where(p => typeof(INotificationProperty).IsAssignableFrom(p.PropertyType))
				.ToList();

			foreach (var field in fields)
			{
				InitializePropertyChanged(field);
			}
		}

		private void InitializePropertyChanged(PropertyInfo propertyInfo)
		{
			INotificationProperty property;
			try
			{
				// Reading the property value runs its lazy getter, so each notifying property is
				// created here if it did not exist yet.
				property = propertyInfo.GetValue(this, null) as INotificationProperty;
			}
			catch (Exception e) 
			{
				Log.Error($"Cannot get {nameof(INotificationProperty)} " +
				          $"for {propertyInfo.Name} in {GetType()} to attach {nameof(INotifyPropertyChanged)}.", e);
				return;
			}

			if (property == null)
			{
				Log.Error($"{propertyInfo} is null. Cannot attach System.ComponentModel.INotifyPropertyChanged relay.");
				return;
			}

			AttachPropertyChangedNotification(propertyInfo.Name,
				property);
		}

		/// <summary>
		/// Contains data used to relay a property notification event to
		/// an <see cref="INotifyPropertyChanged"/> interface.
		/// </summary>
		private class PropertyNotificationRelay : IDisposable
		{
			private readonly ComplexValue _complexValue;
			private readonly string _name;
			private readonly INotificationProperty _property;
			
			public PropertyNotificationRelay(ComplexValue complexValue, string name, INotificationProperty property)
			{
				_complexValue = complexValue;
				_name = name;
				_property = property;

				_property.ValueChanged += Invoke;
			}
			
			private void Invoke(IPropertyBase sender, ValueChangedEventArgs e)
			{
				// The property earlier used to construct this class is actually only used to attach to the property changed
				// event. The sender is not relevant here for the notification, because we assume that in a ComplexValue (where
				// INotifyPropertyChanged is intended to be used) we should design event raising in a way that the actal changed
				// context is always the whole object, if needed. The INotifyPropertyChanged interface deals only in names, but not
				// in the details of which specific property sent the event. 
				// Also, we cannot attach INotifyPropertyChanged to nested properties, because they do not have names, but only paths
				// which may change during a potential ACL failure.
				// Therefore we ignore the details of the property here.
				_complexValue.NotifyPropertyChanged(_name);
			}

			public void Dispose()
			{
				_property.ValueChanged -= Invoke;
			}
		}

		#endregion

    #region GetObjectReferences

        /// <summary>
        /// <para>
        /// Searches for all references to other objects in this value instance and behaves like a "where
        /// does something point to" query.
        /// </para>
        /// <para>
        /// This method is primarily intended to be used by the ComplexValue subclass itself. It can
        /// be recursively called on nested ComplexValue. In such cases, the method should
        /// typically either be called with the same <see cref="ReferenceSearchOptions"/> as the
        /// original caller, or with an instance of ReferenceSearchOptions that have been
        /// modified for deeper recursion levels, for example by limiting which types of containers
        /// should be included.
        /// </para>
        /// </summary>
        /// <param name="options">
        /// Optional options to further configure which objects should be returned. If no value is supplied,
        /// the default set of options will be used. See the documentation for <see cref="ReferenceSearchOptions"/>
        /// for more details.
        /// </param>
        /// <returns>All found referenced objects.</returns>
        public IEnumerable<ObjectID> GetObjectReferences(ReferenceSearchOptions options = null)
        {
            // Duplicates are removed only at the top level. A reference found in several fields or
            // nested values is returned once.
            return GetObjectReferences(options, 0).Distinct();
        }

        private IEnumerable<ObjectID> GetObjectReferences(ReferenceSearchOptions options, int depth)
        {
            // Nesting deeper than 10 levels stops the search with a warning and returns nothing
            // for that branch. Depths 0 to 10 are searched, so a cycle of nested values cannot
            // recurse without end.
            if (depth > 10)
            {
                Log.Warn("Max nesting depth reached in GetObjectReferences");

                return new ObjectID[] { };
            }

            if (options == null)
            {
                options = new ReferenceSearchOptions();
            }

            var properties = _ComplexType.AllFields.Where(field => options.IsFieldIncluded(field))
                .Select(field => this[field.FieldID]);
            Func<IPropertyBase, IEnumerable<ObjectID>> parsePropertyForReferences = property => GetObjectReferencesFromProperty(property, options, depth);
            return properties.SelectMany(parsePropertyForReferences);
        }

        private IEnumerable<ObjectID> GetObjectReferencesFromProperty(IPropertyBase property, ReferenceSearchOptions options, int depth)
        {
            // If it is a reference...
            if (property is IValueProperty<ObjectID> oidProperty)
            {
                return GetDirectObjectReference(oidProperty);
            }
            // if it is a container of references
            else if (property is IContainerValueProperty<ObjectID> oidContainerProperty && options.IncludeContainers)
            {
                return GetObjectReferencesInContainer(oidContainerProperty);
            }
            else if (property is IComplexProperty complexProperty && options.IncludeNestedComplexValues)
            {
              	var nestedComplexValue = complexProperty.ComplexValue as ComplexValue;

	            // A nested value that is this same value is skipped, so the search does not
	            // recurse into itself.
	            if (nestedComplexValue != null && nestedComplexValue != this)
	            {
					return nestedComplexValue.GetObjectReferences(options, depth + 1);
	            }
            }

            return new ObjectID[]{};
        }

        private IEnumerable<ObjectID> GetDirectObjectReference(IValueProperty<ObjectID> property)
        {
            var id = property.Value;
            // Invalid ids, such as unset references, are never returned.
            if (id.IsValid())
            {
                yield return id;
            }
        }

        private IEnumerable<ObjectID> GetObjectReferencesInContainer(IContainerValueProperty<ObjectID> property)
        {
            foreach (var id in property)
            {
                if (id.IsValid())
                {
                    yield return id;
                }
            }
        }

	    #endregion
    }
}
