/*
 * Models a user-defined record type: a repository object that holds an ordered list of fields, an
 * optional base type, implemented interfaces, overrides and usings, and that walks this chain to
 * act on the field values of its instances. Most member operations, such as analysis, copying,
 * traversal, export, XML import, reorganisation and binary serialization, enumerate the fields
 * root type first and hand each member property to its field, found by field ID. Lookup tables by
 * field ID and by name, plus the resolved base and root types, are built lazily and cleared when
 * this type's or a base type's field list changes. The type can also emit a runtime class for
 * itself through Reflection.Emit, or write C# partial class source.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Tools.General.Strings;

namespace VELNENEX.Core.Types
{
  /// <summary>
  /// Enumerating a ComplexType directly yields each field property of the whole inheritance chain,
  /// root type first (see FullIterator), so the foreach loops below cover inherited fields as well
  /// as this type's own fields.
  /// </summary>
  public class ComplexType : Type, System.Collections.IEnumerable
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Cache for the generic _CreateProperty method looked up by _CreatePropertyMethodInfo; it
    /// stays null until that property is first read.
    /// </summary>
    System.Reflection.MethodInfo _m_CreatePropertyMethodInfo = null;

    /// <summary>
    /// Static list shared by every ComplexType, filled on the first _AnalyseFields call with the
    /// bookkeeping field IDs (class, parent, group, dates, ACL, usings, ORL) that analysis skips.
    /// </summary>
    static List<Guid> m_ExcludeFields = null;

    #region m_IsDictionary

    /// <summary>
    /// Null until IsDictionary first runs; after that the answer is cached for the lifetime of this
    /// instance.
    /// </summary>
    bool? m_IsDictionary = null;

    #endregion

    public ComplexType(
      IComplexProperty parent)
      : base(parent)
    {
    }

    public ComplexType(
      IComplexProperty parent,
      System.Type underlyingType)
      : base(parent, underlyingType)
    {
    }

    /// <summary>
    /// The objectID argument is not used here; only the name is stored after the parent-only
    /// constructor runs.
    /// </summary>
    public ComplexType(
      IComplexProperty parent,
      ObjectID objectID,
      string name)
      : this(parent)
    {
      Name = name;
    }

    public override bool IsComplexType()
    {
      return true;
    }

    /// <summary>
    /// Answers whether the standard dictionary class is this type or one of its ancestors, by using
    /// the ObjectID overload of IsSubclassOf.
    /// </summary>
    public override bool IsDictionary()
    {
      if (m_IsDictionary.HasValue == false)
      {
        m_IsDictionary = IsSubclassOf(Standard.DictionaryClassID);
      }
      return m_IsDictionary.Value;
    }

    /// <summary>
    /// Runs analysis over each field of the inheritance chain whose ID is not in the shared
    /// exclusion list and whose member value is not empty under the field's own type. A null
    /// compProp does nothing.
    /// </summary>
    public void _AnalyseFields(
      AnalyseContext context,
      IComplexProperty compProp,
      AnalyseObject myParent)
    {
      if (
        compProp != null)
      {
        // Lazy static fill; the list is built once and then reused by every instance.
        if (m_ExcludeFields == null)
        {
          m_ExcludeFields = new List<Guid>();
          m_ExcludeFields.Add(Object._fieldID_Class);
          m_ExcludeFields.Add(Object._fieldID_Parent);
          m_ExcludeFields.Add(Object._fieldID_Group);
          m_ExcludeFields.Add(Object._fieldID_CreationDate);
          m_ExcludeFields.Add(Object._fieldID_ModificationDate);
          m_ExcludeFields.Add(Object._fieldID_ACL);
          m_ExcludeFields.Add(_fieldID_Usings);
          m_ExcludeFields.Add(Standard.Object_ORL_FieldID);
        }
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          if (m_ExcludeFields.Contains(item.Value._FieldID) == false)
          {
            ComplexField field = item.Value;
            // The member is looked up by field ID, so it resolves the same way for inherited
            // fields as for this type's own fields.
            IPropertyBase member = compProp[field._FieldID];
            if (
              field._FieldType.IsEmpty(member) == false)
            {
              field._FieldType._Analyse(context, member, myParent);
            }
          }
        }
      }
    }

    /// <summary>
    /// Only complex properties are analysed; any other property kind is ignored without an error.
    /// </summary>
    public override void _Analyse(
      AnalyseContext context,
      IPropertyBase prop,
      AnalyseObject myParent)
    {
      IComplexProperty complexProperty = prop as IComplexProperty;
      if (
        complexProperty != null)
      {
        _AnalyseFields(context, complexProperty, myParent);
      }
    }

    /// <summary>
    /// Walks from this type through _BaseType up to the root and compares ObjectIDs. The start type
    /// counts as a match, so A.IsSubclassOf(A) is true. For a chain C -&gt; B -&gt; A,
    /// C.IsSubclassOf(A) checks C, then B, then A and returns true. A null argument returns false.
    /// </summary>
    public bool IsSubclassOf (
      ComplexType typ)
    {
      bool isSubclass = false;
      if (
        typ != null)
      {
        ComplexType ct = this ;
        while ((isSubclass == false) && (ct != null))
        {
          if (ct.ObjectID == typ.ObjectID)
          {
            isSubclass = true ;
          }
          else
          {
            ct = ct._BaseType ;
          }
        }
      }
      return isSubclass ;
    }

    /// <summary>
    /// Same walk as the overload above, but keyed by ID. An invalid ID returns false without
    /// walking the chain.
    /// </summary>
    public bool IsSubclassOf(
      ObjectID typeID)
    {
      bool isSubclass = false;
      if (
        typeID.IsValid())
      {
        ComplexType ct = this;
        while ((isSubclass == false) && (ct != null))
        {
          if (ct.ObjectID == typeID)
          {
            isSubclass = true;
          }
          else
          {
            ct = ct._BaseType;
          }
        }
      }
      return isSubclass;
    }

    #region _BaseType

    /// <summary>
    /// Cached resolution of the BaseType ID. It is cleared by _FieldsModified when fields or the
    /// base type change.
    /// </summary>
    ComplexType _m_BaseType = null;

    /// <summary>
    /// Resolves BaseType through the repository the first time and caches the ComplexType found.
    /// The result is null when BaseType is null or the object is not a complex property holding a
    /// ComplexType. Because only a non-null result is cached, a failed lookup is repeated on every
    /// read.
    /// </summary>
    public ComplexType _BaseType
    {
      get
      {
        if (_m_BaseType == null)
        {
          if (
            BaseType.IsNull() == false)
          {
            IComplexProperty bt = _Repository.getObject(BaseType) as IComplexProperty;
            if (
              bt != null)
            {
              _m_BaseType = bt.ComplexValue as ComplexType;
            }
          }
        }
        return _m_BaseType;
      }
      set => _m_BaseType = value;
    }

    #endregion

    #region _RootType

    ComplexType _m_RootType = null;

    /// <summary>
    /// Follows _BaseType until it returns null and keeps the last type seen. For C -&gt; B -&gt; A
    /// the result is A, and a type with no base returns itself. The result is cached until
    /// _FieldsModified clears it.
    /// </summary>
    public ComplexType _RootType
    {
      get
      {
        if (_m_RootType == null)
        {
          for (
            ComplexType t = this;
            t != null;
            t = t._BaseType)
          {
            _m_RootType = t;
          }
        }
        return _m_RootType;
      }
    }

    #endregion

    #region  _UnderlyingType

    /// <summary>
    /// When no runtime type is stored yet, this uses the base implementation's value if it has one
    /// and then reads the base type's underlying type so that the ancestor is resolved too.
    /// Otherwise it calls Compile(), which emits a class derived from the base's runtime type, and
    /// stores the result. Once a type is stored, the base value is returned directly.
    /// </summary>
    public override System.Type _UnderlyingType
    {
      get
      {
        System.Type ut;
        if (
          _m_UnderlyingType == null)
        {
          ut = base._UnderlyingType;
          if (
            ut != null)
          {
            if (_BaseType != null)
            {
              _ = _BaseType._UnderlyingType;
            }
          }
          else
          {
            ut = Compile();
            // Compile() can read _UnderlyingType of the base chain, so the value is only stored if
            // nothing has already stored one in the meantime.
            if (_m_UnderlyingType == null)
            {
              _UnderlyingType = ut;
            }
          }
        }
        else
        {
          ut = base._UnderlyingType;
        }
        return ut;
      }
    }

    #endregion

    #region EnumCounter

    int m_EnumCounter = 0;
    
    public int EnumCounter
    {
      get => m_EnumCounter;
      set => m_EnumCounter = value;
    }
    
    #endregion

    /// <summary>
    /// Builds the runtime property object for a value of this type: a ComplexProperty&lt;runtime
    /// type of this, parentIndexType&gt; created by reflection with (parent, parentIndex, this,
    /// valueType). valueType defaults to this type. A valueType whose runtime type neither equals
    /// nor derives from this type's runtime type only prints an error, and creation goes on.
    /// </summary>
    public override IPropertyBase _CreateSourceProperty(
      Type valueType,
      IPropertyBase parent,
      System.Type parentIndexType,
      object parentIndex,
      object initExpression,
      Delegate expression)
    {
      if (
        valueType == null)
      {
        valueType = this;
      }

      if ((valueType._UnderlyingType != _UnderlyingType) &&
         (valueType._UnderlyingType.IsSubclassOf(_UnderlyingType) == false))
      {
        Console.WriteLine ("ERROR: ****************************");
        Console.WriteLine ("ERROR: {0} is NOT a Subclass of {1}", valueType._UnderlyingType.FullName, _UnderlyingType.FullName);
        Console.WriteLine ("ERROR: ****************************");
      }
      System.Type type = typeof(ComplexProperty<,>);
      type = type.MakeGenericType(_UnderlyingType, parentIndexType);
      IPropertyBase result = (IPropertyBase)Activator.CreateInstance(type, parent, parentIndex, this, valueType);
      return result;
    }

    /// <summary>
    /// Babbling and proxy properties are built the same way as source properties; the proxy variant
    /// passes no init expression or delegate.
    /// </summary>
    public override IPropertyBase _CreateBabblingProperty(
      Type valueType,
      IPropertyBase parent,
      System.Type parentIndexType,
      object parentIndex,
      object initExpression,
      Delegate expression)
    {
      var result = _CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, initExpression, expression);
      return result;
    }

    public override IPropertyBase _CreateProxyProperty(
      Type valueType,
      IPropertyBase parent,
      System.Type parentIndexType,
      object parentIndex)
    {
      var result = _CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null);
      return result;
    }

    #region _Overrides

    /// <summary>
    /// Merged override table for the whole chain, keyed by the overridden base field ID. It is
    /// built once on first access and is not cleared by _FieldsModified.
    /// </summary>
    Dictionary<Guid, ComplexOverride> _m_Overrides = null;

    /// <summary>
    /// Adds this type's own overrides into the shared table. An entry is skipped if the table
    /// already has its BaseField, which makes the first type to add an ID win. An override whose
    /// BaseField is not a known field of this chain is only logged as a warning, naming it "empty"
    /// for Guid.Empty and "unkown" otherwise.
    /// </summary>
    public void _AddOverrides(
      Dictionary<Guid, ComplexOverride> overrides)
    {
      if (
        overrides != null)
      {
        foreach (
          var item in
          Overrides._Value)
        {
          ComplexOverride compOver = item.Value;
          if (_FieldIDTable.ContainsKey(compOver.BaseField))
          {
            if (
            overrides.ContainsKey(compOver.BaseField)
            == false)
            {
              overrides.Add(compOver.BaseField, compOver);
            }
          }
          else
          {
            string fieldIdStr = compOver.BaseField.Equals(Guid.Empty) ? "empty" : "unkown";
            string functionStr = string.IsNullOrEmpty(compOver.Expression) ? "<empty>" : compOver.Expression;
            Log.Warn("fieldID is " + fieldIdStr + " in Overrides of class " + FullPath() + " with expression \"" + functionStr + "\"");
          }
        }
      }
    }

    /// <summary>
    /// Fills the table starting with this type and then moving toward the root. Because the first
    /// entry wins, a derived override hides an ancestor override of the same field: if A and its
    /// subclass B both override field F, B's entry is kept.
    /// </summary>
    public void _AddOverrides()
    {
      if (
        _m_Overrides == null)
      {
        _m_Overrides = new Dictionary<Guid, ComplexOverride>();
        _AddOverrides(_m_Overrides);
        for (
          ComplexType t = _BaseType;
          t != null;
          t = t._BaseType)
        {
          t._AddOverrides(_m_Overrides);
        }
      }
    }

    /// <summary>
    /// Reading this property triggers the lazy merge the first time.
    /// </summary>
    public Dictionary<Guid, ComplexOverride> _Overrides
    {
      get
      {
        if (
          _m_Overrides == null)
        {
          _AddOverrides();
        }
        return _m_Overrides;
      }
    }
    #endregion

    /// <summary>
    /// Copies each field value of the chain from source to target by calling the field's own
    /// _LocalCopy, looking members up by field ID. On the first pass, fields that the context
    /// excludes for this type are skipped; when context.Pass2 is set, no field is skipped. It
    /// always returns null and does nothing if either side is null.
    /// </summary>
    public virtual IPropertyBase _LocalCopyData(
      LocalCopyContext context,
      IComplexProperty source,
      IRepository dstRepository,
      IComplexProperty target)
    {
      if (
        source != null
        && target != null)
      {
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          ComplexField compField = item.Value;
          if (context.Pass2
              || context.Exludes(ObjectID, compField._FieldID) == false)
          {
            IPropertyBase srcProp = source[compField._FieldID];
            IPropertyBase dstProp = target[compField._FieldID];
            compField._LocalCopy(context, srcProp, dstRepository, dstProp);
          }
        }
      }
      return null;
    }

    public override IPropertyBase _LocalCopy(
      LocalCopyContext context,
      IPropertyBase source,
      IRepository dstRepository,
      IPropertyBase target)
    {
      return _LocalCopyData(context, source as IComplexProperty, dstRepository, target as IComplexProperty);
    }

    /// <summary>
    /// Emits remote modification details for each field of the chain. A single FieldDetail is
    /// linked under detail for the whole loop and its FieldID is rewritten before each field writes
    /// through it. The link is removed afterwards, so the detail holds no FieldDetail once this
    /// returns.
    /// </summary>
    public virtual void _RemoteCopyData(
      RemoteCopyContext context,
      IComplexProperty source,
      Modification.Detail detailHead,
      Modification.Detail detail)
    {
      if (
        source != null
        && detail != null)
      {
        var fd = new Modification.FieldDetail();
        detail.Link = fd;
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          ComplexField compField = item.Value;
          IPropertyBase srcProp = source[compField._FieldID];
          fd.FieldID = compField._FieldID;
          compField._RemoteCopy(context, srcProp, detailHead, fd);
        }
        detail.Link = null;
      }
    }

    public override void _RemoteCopy(
      RemoteCopyContext context,
      IPropertyBase source,
      Modification.Detail detailHead,
      Modification.Detail detail)
    {
      _RemoteCopyData(context, source as IComplexProperty, detailHead, detail);
    }

    /// <summary>
    /// Resolves a dotted name against the dictionaries listed in Usings, in list order, and returns
    /// the first hit from _Locate with '.' as the separator. Usings entries that are not
    /// dictionaries are skipped. If none match, the search repeats on the base type, so the usings
    /// of a derived type are searched before those of its ancestors; null means not found anywhere.
    /// </summary>
    public Object FindUsing (
      string name)
    {
      IRepository rep = _Repository;
      int usingCounter = 0;
      Object o = null;
      while (
        (o == null)
        && (usingCounter < Usings.Count))
      {
        Dictionary d = rep.TryGet<Dictionary>(Usings[usingCounter]);
        if (
          d != null)
        {
          o = d._Locate(name, '.', false);
        }
        usingCounter++;
      }
      if ((o == null)
      && (_BaseType != null))
      {
        o = _BaseType.FindUsing(name);
      }
      return o;
    }

    #region _FieldNameTable

    /// <summary>
    /// Name-to-field map for the whole chain, built lazily and cleared by _FieldsModified.
    /// </summary>
    Dictionary<string, ComplexField> _m_FieldNameTable = null;

    /// <summary>
    /// Fills the map from AllFields, root type first, and ignores invalid fields. If two fields
    /// share a name, the first one kept is the one nearer the root and the later one is only
    /// logged. It then subscribes _FieldsModified so that later field changes drop this cache.
    /// </summary>
    public Dictionary<string, ComplexField> _FieldNameTable
    {
      get
      {
        if (
          _m_FieldNameTable == null)
        {
          _m_FieldNameTable = new Dictionary<string, ComplexField>();
          foreach (
            var field in
            AllFields)
          {
            if (field._IsValid())
            {
              if (_m_FieldNameTable.ContainsKey(field.Name) == false)
              {
                _m_FieldNameTable.Add(field.Name, field);
              }
              else
              {
                Log.WarnFormat("Object {0} {1} fieldname already in table: {2}", Name, ObjectID, field.Name);
              }
            }
          }

          _AssignFieldsHandler();
        }
        return _m_FieldNameTable;
      }
      internal set => _m_FieldNameTable = value;
    }

    #endregion

    #region _FieldIDTable

    /// <summary>
    /// ID-to-field map for the whole chain. The flag beside it is true only while the map is being
    /// filled, and lets _FieldsModified warn if it fires in the middle of a build.
    /// </summary>
    Dictionary<Guid, ComplexField> _m_FieldIDTable = null;
    bool m_Building_FieldIDTable = false;

    /// <summary>
    /// Subscribes the invalidation handler before building, then adds valid fields from AllFields,
    /// root first. A duplicate field ID keeps the entry nearer the root and logs a warning.
    /// Imports, deserialization and override merging look fields up through this map.
    /// </summary>
    public Dictionary<Guid, ComplexField> _FieldIDTable
    {
      get
      {
        if (_m_FieldIDTable == null)
        {
          _AssignFieldsHandler();

          _FieldIDTable = new Dictionary<Guid, ComplexField>();
          m_Building_FieldIDTable = true;

          foreach (
            var field in
            AllFields)
          {
            if (field._IsValid())
            {
              if (_m_FieldIDTable.ContainsKey(field._FieldID) == false)
              {
                _m_FieldIDTable.Add(field._FieldID, field);
              }
              else
              {
                Log.WarnFormat("Object {0} {1} fieldID already in table: {2}", Name, ObjectID, field._FieldID);
              }
            }
          }
          m_Building_FieldIDTable = false;
        }
        return _m_FieldIDTable;
      }
      internal set => _m_FieldIDTable = value;
    }

    #endregion

    /// <summary>
    /// Adding a handler also wires this type to its change sources, once per instance: the base
    /// type's own _FieldsChanged event, child changes in _prop_Fields, and value changes of
    /// _prop_BaseType. Field changes anywhere up the chain therefore reach subscribers of this
    /// type.
    /// </summary>
    public event Action<ComplexType> _FieldsChanged
    {
      add
      {
        _m_FieldsChanged += value;
        _AssignFieldsChangedHandler();
      }
      remove
      {
        _m_FieldsChanged -= value;
      }
    }

    private event Action<ComplexType> _m_FieldsChanged;

    /// <summary>
    /// The delegate is copied to a local before the null check so that an unsubscribe between the
    /// check and the call cannot leave it null.
    /// </summary>
    protected void _OnFieldsChanged()
    {
      Action<ComplexType> handler = _m_FieldsChanged;
      if (handler != null)
      {
        handler(this);
      }
    }

    bool m_FieldsChangedHandlerAssigned = false;

    /// <summary>
    /// The base type is resolved directly from the repository, not through _BaseType, so that the
    /// subscription does not depend on the cached value.
    /// </summary>
    private void _AssignFieldsChangedHandler()
    {
      if (m_FieldsChangedHandlerAssigned == false)
      {
        var type = _Repository.TryGet<ComplexType>(BaseType);
        if (
          type != null)
        {
          type._FieldsChanged += _BaseType_FieldsChanged;
        }

        _prop_Fields.ChildValueChanged += _Fields_ChildValueChanged;
        _prop_BaseType.ValueChanged += _BaseType_ValueChanged;
        m_FieldsChangedHandlerAssigned = true;
      }
    }

    private void _Fields_ChildValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
    {
      _OnFieldsChanged();
    }

    /// <summary>
    /// When BaseType is reassigned, the subscription moves from the old base, taken from
    /// e.OldValue, to the new base, and subscribers are then told that the set of fields has
    /// changed.
    /// </summary>
    private void _BaseType_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
    {
      var oldBaseType = _Repository.TryGet<ComplexType>((ObjectID)e.OldValue);
      if (
        oldBaseType != null)
      {
        oldBaseType._FieldsChanged -= _BaseType_FieldsChanged;
      }
      var newBaseType = _Repository.TryGet<ComplexType>(BaseType);
      if (
        newBaseType != null)
      {
        newBaseType._FieldsChanged += _BaseType_FieldsChanged;
      }
      _OnFieldsChanged();
    }

    private void _BaseType_FieldsChanged(ComplexType obj)
    {
      _OnFieldsChanged();
    }

    bool m_FieldsHandlerAssigned = false;

    /// <summary>
    /// Guarded by a flag so that the repeated calls from both table getters subscribe
    /// _FieldsModified only once.
    /// </summary>
    private void _AssignFieldsHandler()
    {
      if (m_FieldsHandlerAssigned == false)
      {
        _FieldsChanged += _FieldsModified;
        m_FieldsHandlerAssigned = true;
      }
    }

    private void _DeassignFieldsHandler()
    {
      if (m_FieldsHandlerAssigned)
      {
        _FieldsChanged -= _FieldsModified;
        m_FieldsHandlerAssigned = false;
      }
    }

    /// <summary>
    /// Runs on any field or base-type change in the chain and drops the lazily built caches. It
    /// does not clear the override table or the dictionary flag.
    /// </summary>
    private void _FieldsModified(ComplexType obj)
    {
      if (m_Building_FieldIDTable)
      {
        Log.WarnFormat("(_FieldsModified) while buildng FieldIDTable.");
      }
      // Clearing both tables and the cached base and root types is enough, because the getters
      // rebuild lazily from BaseType and AllFields.
      _m_BaseType = null;
      _m_RootType = null;
      _m_FieldIDTable = null;
      _m_FieldNameTable = null;
    }

    /// <summary>
    /// Attaches an already built field to this type's field container through AddObsolete and sets
    /// its name and data type. The field must end up with an owning property, either its own or
    /// this type's, or an exception is thrown. If the container holds the field under a different
    /// owning property, the field is pointed at the container's one.
    /// </summary>
    private void AddField ( ComplexField field, string fieldName, ObjectID dataType)
    {
      if ( _m_FieldNameTable != null)
      {
        Log.WarnFormat("AddField called for : {0} and _m_FieldNameTable is != null", fieldName);
      }
      if ( field._Property == null)
      {
        field._Property = _Property;
      }
      if ( field._Property == null)
      {
        throw new Exception ("**************** ComplexType.AddField: field._Property not set. *****************");
      }
      field.Name = fieldName;
      field.DataType = dataType;
      var fieldsProp = _prop_Fields as ContainerSourceProperty<ComplexField, Guid>;
      int i = fieldsProp.AddObsolete (field);
      if ((object)field._Property != (object)Fields[i]._Property)
      {
        Log.InfoFormat(" Korrektur in ComplexType.AddField für Feld: {0}", field.Name);
        field._Property = Fields[i]._Property;
      }
    }

    /// <summary>
    /// Appends a new element of the standard ComplexField type to Fields and fills in its ID, data
    /// type, name and expression. The element is taken from the last index, which assumes that
    /// Extend appends at the end. The overloads below pass through to this one and the fieldType
    /// argument is not read here.
    /// </summary>
    public ComplexField AddField (
      string fieldName,
      System.Type fieldType,
      ObjectID dataType,
      string expression,
      Guid fieldID)
    {
      Fields.Extend(Standard.ComplexFieldTypeID);
      ComplexField result = Fields[Fields.Count-1];

      result.FieldID      = fieldID   ;
      result.DataType     = dataType  ;
      result.Name         = fieldName ;
      result.Expression   = expression;
      return result ;
    }

    public ComplexField AddField(string fieldName, ObjectID dataType, Guid fieldID, string expression, string init)
    {
      var result = AddField(fieldName, null, dataType, expression, fieldID);
      result.Init = init;
      return result;
    }

    public ComplexField AddField (
      string fieldName,
      ObjectID dataType,
      Guid fieldID,
      string expression)
    {
      return AddField(fieldName, null, dataType, expression, fieldID);
    }

    public ComplexField AddField (
      string fieldName,
      ObjectID dataType,
      Guid fieldID)
    {
      return AddField(fieldName, null, dataType, null, fieldID);
    }

    #region Enumerator

    public System.Collections.IEnumerator GetEnumerator()
    {
      return new FullIterator(this) ;
    }
    
    /// <summary>
    /// Enumerator over every field property of a type and its ancestors. Reset collects the chain
    /// root first into m_Types. MoveNext then advances m_Index inside the current type and moves to
    /// the next type when the index runs past the end. For root A with fields a0 and a1 and derived
    /// B with field b0, the order is a0, a1, b0.
    /// </summary>
    public class FullIterator : System.Collections.IEnumerator
    {
      private ComplexType m_Type;
      private int m_Index = 0;
      private List<ComplexType> m_Types;
      private int m_TypesIndex = 0;

      public FullIterator(
        ComplexType t)
      {
        m_Type = t;
        m_Types = new List<ComplexType>(8);
        Reset();
      }

      /// <summary>
      /// Current is only valid after MoveNext has returned true; before that, m_Index is -1.
      /// </summary>
      public object Current => m_Types [m_TypesIndex].Fields._Value [m_Index];

      /// <summary>
      /// On reaching the end of a type, this resets the index to -1, moves to the next type and
      /// recurses. Types with no fields are therefore passed over, and false is returned once
      /// m_TypesIndex reaches the number of types.
      /// </summary>
      public bool MoveNext()
      {
        if (
          m_TypesIndex < m_Types.Count)
        {
          m_Index ++ ;
          if (
            m_Index < m_Types[m_TypesIndex].Fields.Count)
          {
            return true ;
          }
          else
          {
            m_TypesIndex ++ ;
            m_Index = -1 ;
            return MoveNext ();
          }
        }
        return false ;
      }

      /// <summary>
      /// Recurses into the base before adding t, which puts the root type at index 0 and the
      /// starting type last.
      /// </summary>
      void AddTypes(ComplexType t)
      {
        if (
          t != null)
        {
          AddTypes (t._BaseType);
          m_Types.Add (t);
        }
      }

      /// <summary>
      /// Rebuilds the type list on each reset, so a base type changed since construction is picked
      /// up.
      /// </summary>
      public void Reset ()
      {
        m_Types.Clear();
        AddTypes ( m_Type);
        m_TypesIndex = 0;
        m_Index = -1;
      }

    }

    #endregion

    #region AllTypes
    /// <summary>
    /// Lists this type and its ancestors, root first. The list is built fresh each time the
    /// property is enumerated.
    /// </summary>
    public IEnumerable<ComplexType> AllTypes
    {
      get
      {
        List<ComplexType> types = ComplexType.CollectTypes(this);
        foreach (ComplexType type in types)
        {
          yield return type;
        }
      }
    }
    #endregion

    #region AllFields
    /// <summary>
    /// Flattens the fields of AllTypes in root-first order. This is the same order FullIterator
    /// uses, but it yields ComplexField values instead of field properties.
    /// </summary>
    public IEnumerable<ComplexField> AllFields
    {
      get
      {
        foreach (ComplexType type in AllTypes)
        {
          foreach (ComplexField field in type.Fields)
          {
            yield return field;
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Recursively builds the chain list by first collecting the base and then appending t. A null
    /// t gives an empty list.
    /// </summary>
    private static List<ComplexType> CollectTypes(ComplexType t)
    {
      List<ComplexType> result;
      if (t == null)
      {
        result = new List<ComplexType>();
      }
      else
      {
        result = CollectTypes(t._BaseType);
        result.Add(t);
      }
      return result;
    }

    #region  _TraverseData
    /// <summary>
    /// Depth-first walk over a complex value. The handler is called on prop first, and then each
    /// field of the chain that descendFieldTest accepts (every field if the test is null) is passed
    /// to the field's own _Traverse. When CollectPath is set, "&lt;FieldName&gt;" is pushed before
    /// each field and popped in a finally block, so the path stays balanced even if a field throws.
    /// The return value is always the default of TReturnType.
    /// </summary>
    public TReturnType _TraverseData<TReturnType, TContextType, TP1, TP2>
      (TContextType context,
      IComplexProperty prop,
      _TraverseObjectHandler<TContextType> objectHandler,
      _DescendTestHandler<TContextType> descendTest,
      _DescendTestField<TContextType> descendFieldTest,
      _TraverseHandler<TReturnType, TContextType> handler,
      TP1 P1,
      TP2 P2) where TContextType : TraverseContext
    {
      if (
        prop != null)
      {
        if (handler != null)
        {
          handler(context, prop);
        }
        foreach (var item in AllFields)
        {
          if (descendFieldTest == null || descendFieldTest(context, prop, item))
          {
            IPropertyBase iprop = prop[item._FieldID];
            if (context.CollectPath)
            {
              context.PushPath("<" + item.Name + ">");
            }
            if (context.ShowDebugInfo)
            {
              Log.Info("  " + item.Name);
            }

            try
            {
              item._Traverse<TReturnType, TContextType, TP1, TP2>(
                context,
                iprop,
                objectHandler,
                descendTest,
                descendFieldTest,
                handler,
                P1,
                P2);
            }
            finally
            {
              if (context.CollectPath)
              {
                context.PopPath();
              }
            }
          }
        }
      }
      return default;
    }

    /// <summary>
    /// Convenience overloads that supply null for the unused extra parameters.
    /// </summary>
    public TReturnType _TraverseData<TReturnType, TContextType, TP1>
      (TContextType context,
      IComplexProperty prop,
      _TraverseObjectHandler<TContextType> objectHandler,
      _DescendTestHandler<TContextType> descendTest,
      _DescendTestField<TContextType> descendFieldTest,
      _TraverseHandler<TReturnType, TContextType> handler,
      TP1 P1) where TContextType : TraverseContext
    {
      return _TraverseData<TReturnType, TContextType, TP1, object>(
        context,
        prop,
        objectHandler,
        descendTest,
        descendFieldTest,
        handler,
        P1,
        null);
    }

    public TReturnType _TraverseData<TReturnType, TContextType>
      (TContextType context,
      IComplexProperty prop,
      _TraverseObjectHandler<TContextType> objectHandler,
      _DescendTestHandler<TContextType> descendTest,
      _DescendTestField<TContextType> descendFieldTest,
      _TraverseHandler<TReturnType, TContextType> handler) where TContextType : TraverseContext
    {
      return _TraverseData<TReturnType, TContextType, object, object>(
        context,
        prop,
        objectHandler,
        descendTest,
        descendFieldTest,
        handler,
        null,
        null);
    }

    /// <summary>
    /// Entry point for the generic traversal; a property that is not an IComplexProperty reaches
    /// _TraverseData as null and nothing is visited.
    /// </summary>
    public override TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>
      (TContextType context,
      IPropertyBase prop,
      _TraverseObjectHandler<TContextType> objectHandler,
      _DescendTestHandler<TContextType> descendTest,
      _DescendTestField<TContextType> descendFieldTest,
      _TraverseHandler<TReturnType, TContextType> handler,
      TP1 P1,
      TP2 P2)
    {
      return _TraverseData<TReturnType, TContextType, TP1, TP2>(
        context,
        prop as IComplexProperty,
        objectHandler,
        descendTest,
        descendFieldTest,
        handler,
        P1,
        P2);
    }
    #endregion

    /// <summary>
    /// True when no field of the chain other than target has exactly this name, compared with the
    /// invariant culture. Passing the field being renamed as target keeps it from matching itself;
    /// fields with a null name are ignored.
    /// </summary>
    public bool IsDistinctFieldName (
      string name,
      ComplexField target = null)
    {
      foreach (var field in AllFields)
      {
        if (field != target)
        {
          string fieldName = field.Name;
          if (
            (fieldName != null)
            && (fieldName.Equals(name, StringComparison.InvariantCulture)))
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Searches the Functions of every type in the chain for an exact name match, compared with the
    /// invariant culture.
    /// </summary>
    public bool IsFunctionName(string name)
    {
      foreach (var type in AllTypes)
      {
        foreach (FunctionBase ub in
          type.Functions)
        {
          string functionName = ub.Name;
          if (
            (functionName != null)
            && (functionName.Equals(name, StringComparison.InvariantCulture)))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Checks only this type's own Overrides, not those of its ancestors, for another override
    /// (other than target) of the same base field.
    /// </summary>
    public bool IsDistinctBaseFieldForOverride(
      Guid fieldId,
      ComplexOverride target)
    {
      foreach (
        ComplexOverride item in
        Overrides)
      {
        if (item != target)
        {
          if (item.BaseField == fieldId)
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Returns the expression that applies to a field for this type (see
    /// FindEffectiveExpressionInternal).
    /// </summary>
    public string FindEffectiveExpression(
      Guid fieldId,
      bool excludeOverrideInThisClass)
    {
      return FindEffectiveExpressionInternal(
        fieldId,
        excludeOverrideInThisClass,
        field => field.Expression,
        complexOverride => complexOverride.Expression);
    }

    /// <summary>
    /// Returns the init value that applies to a field for this type, using the same search as
    /// FindEffectiveExpression.
    /// </summary>
    public string FindEffectiveInit(
      Guid fieldId,
      bool excludeOverrideInThisClass)
    {
      return FindEffectiveExpressionInternal(
        fieldId,
        excludeOverrideInThisClass,
        field => field.Init,
        complexOverride => complexOverride.Init);
    }

    /// <summary>
    /// Searches this type's own overrides first, unless they are excluded, then this type's own
    /// Fields, and then repeats on the base type with overrides included. Null, empty and
    /// whitespace-only strings count as unset, and the search continues. Example: A declares F with
    /// "x" and its subclass B overrides F with "y". B with the flag false returns "y". With the
    /// flag true, B's override is skipped, B's own Fields lack F, and A returns "x". The result is
    /// null when the chain ends without a match.
    /// </summary>
    private string FindEffectiveExpressionInternal(
      Guid fieldId,
      bool excludeOverrideInThisClass,
      Func<ComplexField, string> getExpressionFromField,
      Func<ComplexOverride, string> getExpressionFromOverride)
    {
      foreach (
        ComplexOverride item in
        Overrides)
      {
        if (excludeOverrideInThisClass == false && item.BaseField == fieldId)
        {
          string expression = getExpressionFromOverride(item);
          if (IsExpressionSet(expression))
          {
            return expression;
          }
        }
      }
      foreach (
        ComplexField field in
        Fields)
      {
        if (field.FieldID == fieldId)
        {
          string expression = getExpressionFromField(field);
          if (IsExpressionSet(expression))
          {
            return expression;
          }
        }
      }
      var baseType = _Repository.TryGet<ComplexType>(BaseType);
      return baseType?.FindEffectiveExpressionInternal(fieldId, false, getExpressionFromField, getExpressionFromOverride);
    }

    private static bool IsExpressionSet(string expression)
    {
      return string.IsNullOrWhiteSpace(expression) == false;
    }

    #region  _Export 

    /// <summary>
    /// Exports every field of the chain in inheritance order, root first, by calling each field's
    /// _Export with the member found by field ID.
    /// </summary>
    public virtual void _ExportComplex(
      IExportContext context,
      IComplexProperty prop)
    {
      if (
        prop != null)
      {
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          ComplexField field = item.Value;
          IPropertyBase member = prop[field._FieldID];
          field._Export (context, member);
        }
      }
    }

    /// <summary>
    /// Like _ExportComplex, but it leaves out the dictionary's Objects field, and it also leaves
    /// out the Parent field unless doexportparent is true.
    /// </summary>
    public virtual void _ExportDictionary(
      IExportContext context,
      IComplexProperty prop,
      bool doexportparent)
    {
      if (
        prop != null)
      {
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          ComplexField field = item.Value;
          if ((field._FieldID.Equals(Dictionary._fieldID_Objects)) == false)
          {
            if (
              doexportparent == false)
            {
              if ( field._FieldID.Equals(Object._fieldID_Parent))
              {
                continue;
              }
            }
            IPropertyBase member = prop[field._FieldID];
            field._Export (context, member);
          }
        }
      }
    }

    /// <summary>
    /// Sends the Objects field to _ExportExternalReferences and exports the other fields normally,
    /// leaving out Parent unless doexportparent is true.
    /// </summary>
    public virtual void _ExportExternalReferences(
      IExportContext context,
      IComplexProperty prop,
      bool doexportparent)
    {
      if (
        prop != null)
      {
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          ComplexField field = item.Value;
          if (
            field._FieldID.Equals(Dictionary._fieldID_Objects))
          {
            IPropertyBase member = prop[field._FieldID];
            field._ExportExternalReferences(context, member);
          }
          else
          {
            if (doexportparent == false)
            {
              if (field._FieldID.Equals(Object._fieldID_Parent))
              {
                continue;
              }
            }
            IPropertyBase member = prop[field._FieldID];
            field._Export(context, member);
          }
        }
      }
    }

    /// <summary>
    /// Exports every field of the chain except Parent.
    /// </summary>
    public virtual void _ExportTopObject(
      IExportContext context,
      IComplexProperty prop)
    {
      if (
        prop != null)
      {
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          ComplexField field = item.Value;
          if ((field._FieldID.Equals(Object._fieldID_Parent)) == false)
          {
            IPropertyBase member = prop[field._FieldID];
            field._Export (context, member);
          }
        }
      }
    }

    public override void _Export (
      IExportContext context,
      IPropertyBase prop)
    {
      _ExportComplex (context, prop as IComplexProperty);
    }
    #endregion

    #region  _ExportView

    /// <summary>
    /// Exports a view with the fields ordered by name through a SortedList, whose Add throws if two
    /// fields of the chain share a name. Here members are looked up by field name, not by field ID.
    /// </summary>
    public virtual void _ExportViewComplex(
      IExportContext context,
      IComplexProperty prop)
    {
      if (
        prop != null)
      {
        System.Collections.Generic.SortedList<string,ComplexField> members = new System.Collections.Generic.SortedList<string,ComplexField>();
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          ComplexField field = item.Value;
          members.Add (field.Name, field);
        }
        foreach (
          var item in
          members)
        {
          IPropertyBase prop1 = prop [item.Value.Name];
          item.Value._ExportView (
            context,
            prop1);
        }
      }
    }

    public override void _ExportView(
      IExportContext context,
      IPropertyBase prop)
    {
      _ExportViewComplex (context, prop as IComplexProperty);
    }
    #endregion

    #region _ExportCS

    /// <summary>
    /// Writes two C# files named after the type into outputPath, which is joined by plain
    /// concatenation, so it needs its own trailing separator. The main file is only written when it
    /// does not exist yet and is never overwritten. The ".Properties.cs" file is opened with
    /// FileMode.Create and so is always replaced. Both are written as UTF-8 with a byte order mark.
    /// </summary>
    public override void _ExportCS (
      string outputPath)
    {
      IRepository rep = _Repository;
      string csNameSpace = _CSNamespace();
      string csSourceFilePath = outputPath + Tools.General.Strings.FileName.MakeValid( Name, true) + ".cs" ;
      FileInfo csSourceFileInfo = new FileInfo (csSourceFilePath);
      string csPropSourceFilePath = Path.ChangeExtension (csSourceFilePath, ".Properties.cs");
      FileInfo csPropSourceFileInfo = new FileInfo (csPropSourceFilePath);
      Encoding encoding = new UTF8Encoding (true);

      if (csSourceFileInfo.Exists == false)
      {
        using (Stream stream = csSourceFileInfo.Create())
        {
          using (StreamWriter sw = new StreamWriter(stream, encoding))
          {
            _ExportToMainFile(sw, csNameSpace);
          }
          Console.WriteLine("Create CS class : " + Name + " -> " + csSourceFileInfo.FullName);
        }
      }
      bool exists = csPropSourceFileInfo.Exists;
      using (Stream stream = csPropSourceFileInfo.Open(FileMode.Create))
      {
        using (StreamWriter sw = new StreamWriter(stream, encoding))
        {
          _ExportToPropertiesFile(sw, csNameSpace);
        }
        Console.WriteLine((exists ? "Replace" : "Create") + " CS class : " + Name + " -> " + csPropSourceFileInfo.FullName);
      }
    }

    public override bool _CanExportCS ()
    {
      return true ;
    }

    /// <summary>
    /// Writes the main partial class. Its base list is the base type's C# name, or ComplexValue
    /// when there is no base, followed by each resolvable interface in Implements. isNew is true
    /// when the base's runtime type already has a _ClassID member, and the generated _ClassID is
    /// then declared with "new" so it hides the inherited one.
    /// </summary>
    public void _ExportToMainFile (
      StreamWriter sw,
      string nameSpace)
    {
      string baseTypeName;
      bool isNew;

      ComplexType bt = _Repository.tryGet<ComplexType>(BaseType);
      if (
        bt != null)
      {
        baseTypeName = bt._CSName (nameSpace);
        isNew = bt._UnderlyingType.GetMember ("_ClassID").Length > 0;
      }
      else
      {
        // A nested type's FullName uses '+', which C# source does not accept, so it is replaced
        // with '.'.
        baseTypeName = typeof(ComplexValue).FullName.Replace ('+', '.');
        isNew = false;
      }

      foreach (
        ObjectID item in
        Implements)
      {
        Interface it = _Repository.tryGet<Interface>(item);
        if (
          it != null)
        {
          baseTypeName += ", " + it._CSName (nameSpace);
        }
      }

      string name = _CSName (nameSpace);

      sw.WriteLine ("namespace " + nameSpace);
      sw.WriteLine ("{");
      sw.WriteLine ("");
      sw.WriteLine ("  public partial class " + name + " : " + baseTypeName);
      sw.WriteLine ("  {");
      sw.WriteLine ("");
      sw.WriteLine ("    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);");
      sw.WriteLine ("");
      sw.WriteLine (string.Format("    public {0}static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID (\"{1}\");", isNew ? "new " : "", ObjectID));
      sw.WriteLine ("");
      sw.WriteLine ("");
      sw.WriteLine ("    public " + name + " (VELNENEX.Core.IComplexProperty parent)");
      sw.WriteLine ("      : base(parent)");
      sw.WriteLine ("    {");
      sw.WriteLine ("    }");
      sw.WriteLine ("");
      sw.WriteLine ("");
      sw.WriteLine ("  }");
      sw.WriteLine ("}");
    }

    /// <summary>
    /// Writes one region per field declared directly on this type; inherited fields come from the
    /// base's own generated class. Each region has a static field ID, a lazily created property
    /// object and a typed accessor. Container fields get IContainerValueProperty of the component
    /// type, and the accessor returns the property itself. Other fields get IValueProperty and an
    /// accessor that reads and writes .Value.
    /// </summary>
    public void _ExportToPropertiesFile (
      StreamWriter sw,
      string nameSpace)
    {
      string name = _CSName (nameSpace);

      sw.WriteLine ("namespace " + nameSpace);
      sw.WriteLine ("{");
      sw.WriteLine ("");
      sw.WriteLine ("  public partial class " + name );
      sw.WriteLine ("  {");
      sw.WriteLine ("");
      foreach (
        var item in
        Fields._Value)
      {
        // The first field with a null DataType logs an error and ends the write at that point.
        if (
          item._Value.DataType.IsNull())
        {
          Log.Error ("!!! class " + name + " has undefined property:" + item.Value.Name + " !!!");
          return;
        }
        Container fieldTypeAsContainer = item._Value._FieldType as Container ;
        string fieldName = item._Value.Name;
        string fieldId = item._Value._FieldID.ToString();
        string csType;
        if (
          fieldTypeAsContainer != null)
        {
          csType = fieldTypeAsContainer._ComponentType._UnderlyingValueType.FullName.Replace ('+', '.');
          sw.WriteLine ("");
          sw.WriteLine ("    //");
          sw.WriteLine ("    // Property " + fieldName + " : Container<" + csType + ">");
          sw.WriteLine ("    //");
          sw.WriteLine ("");
          sw.WriteLine ("    #region Property " + fieldName);
          sw.WriteLine ("");
          sw.WriteLine ("    public static readonly System.Guid _fieldID_" + fieldName + " = new System.Guid (\"" + fieldId + "\");");
          sw.WriteLine ("");
          sw.WriteLine ("    private VELNENEX.Core.IContainerValueProperty<" + csType + "> _m_prop_" + fieldName + ";");
          sw.WriteLine ("    public virtual VELNENEX.Core.IContainerValueProperty<" + csType + "> _prop_" + fieldName);
          sw.WriteLine ("    {");
          sw.WriteLine ("      get");
          sw.WriteLine ("      {");
          sw.WriteLine ("        if (_m_prop_" + fieldName + " == null)");
          sw.WriteLine ("        {");
          sw.WriteLine ("          _CreateProperty<VELNENEX.Core.IContainerValueProperty<" + csType + ">>(_fieldID_" + fieldName + ", ref _m_prop_" + fieldName + ");");
          sw.WriteLine ("        }");
          sw.WriteLine ("        return _m_prop_" + fieldName + ";");
          sw.WriteLine ("      }");
          sw.WriteLine ("      set");
          sw.WriteLine ("      {");
          sw.WriteLine ("        _m_prop_" + fieldName + " = value;");
          sw.WriteLine ("      }");
          sw.WriteLine ("    }");
          sw.WriteLine ("");
          sw.WriteLine ("    public VELNENEX.Core.IContainerValueProperty<" + csType + "> " + fieldName);
          sw.WriteLine ("    {");
          sw.WriteLine ("      get");
          sw.WriteLine ("      {");
          sw.WriteLine ("        return _prop_" + fieldName + ";");
          sw.WriteLine ("      }");
          sw.WriteLine ("      set");
          sw.WriteLine ("      {");
          sw.WriteLine ("        _prop_" + fieldName + " = value;");
          sw.WriteLine ("      }");
          sw.WriteLine ("    }");
          sw.WriteLine ("");
          sw.WriteLine ("    #endregion");
          sw.WriteLine ("");
        }
        else
        {
          System.Type vft = item.Value._FieldType._UnderlyingValueType;
          // FullName of a generic definition ends in an arity suffix such as "`1", and the two
          // characters are cut off before the argument is added. For example,
          // System.Nullable<System.Int32> becomes "System.Nullable" + "<System.Int32>". Only the
          // first generic argument is written.
          if (
            vft.IsGenericType)
          {
            csType = vft.GetGenericTypeDefinition().FullName;
            csType = csType.Substring(0, csType.Length - 2) + "<" + vft.GetGenericArguments()[0].FullName.Replace('+', '.') + ">";
          }
          else
          {
            csType = item.Value._FieldType._UnderlyingValueType.FullName.Replace ('+', '.');
          }
          sw.WriteLine ("");
          sw.WriteLine ("    //");
          sw.WriteLine ("    // Property " + fieldName + " : " + csType);
          sw.WriteLine ("    //");
          sw.WriteLine ("");
          sw.WriteLine ("    #region Property " + fieldName);
          sw.WriteLine ("");
          sw.WriteLine ("    public static readonly System.Guid _fieldID_" + fieldName + " = new System.Guid (\"" + fieldId + "\");");
          sw.WriteLine ("");
          sw.WriteLine ("    private VELNENEX.Core.IValueProperty<" + csType + "> _m_prop_" + fieldName + ";");
          sw.WriteLine ("    public virtual VELNENEX.Core.IValueProperty<" + csType + "> _prop_" + fieldName );
          sw.WriteLine ("    {");
          sw.WriteLine ("      get");
          sw.WriteLine ("      {");
          sw.WriteLine ("        if (_m_prop_" + fieldName + " == null)");
          sw.WriteLine ("        {");
          sw.WriteLine ("          _CreateProperty<VELNENEX.Core.IValueProperty<" + csType + ">>(_fieldID_" + fieldName + ", ref _m_prop_" + fieldName + ");");
          sw.WriteLine ("        }");
          sw.WriteLine ("        return _m_prop_" + fieldName + ";");
          sw.WriteLine ("      }");
          sw.WriteLine ("      set");
          sw.WriteLine ("      {");
          sw.WriteLine ("        _m_prop_" + fieldName + " = value;");
          sw.WriteLine ("      }");
          sw.WriteLine ("    }");
          sw.WriteLine ("");
          sw.WriteLine ("    public " + csType + " " + fieldName);
          sw.WriteLine ("    {");
          sw.WriteLine ("      get");
          sw.WriteLine ("      {");
          sw.WriteLine ("        return _prop_" + fieldName + ".Value;");
          sw.WriteLine ("      }");
          sw.WriteLine ("      set");
          sw.WriteLine ("      {");
          sw.WriteLine ("        _prop_" + fieldName + ".Value = value;");
          sw.WriteLine ("      }");
          sw.WriteLine ("    }");
          sw.WriteLine ("");
          sw.WriteLine ("    #endregion");
          sw.WriteLine ("");
        }
      }
      sw.WriteLine ("");
      sw.WriteLine ("  }");
      sw.WriteLine ("}");
    }
    #endregion

    /// <summary>
    /// Emits a throwaway dynamic assembly with a single static method "Execute"(Object,
    /// IDependenceTarget). It calls objectType's _get_I1 on the first argument, passing the second,
    /// adds the constant 13 to the result and returns it. The new type is returned, and the
    /// expression argument is not read.
    /// </summary>
    public System.Type Expression(System.Type objectType, System.Type returnType, string expression)
    {
      System.Type objectDerivedType = null;
      System.Type[] ParameterTypes = { typeof(Object), typeof(IDependenceTarget) };
      System.Type parentType = typeof(object);
      AssemblyName assemblyName = new AssemblyName(Name + "expression");
      AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
      ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName.Name);
      TypeBuilder typeBuilder = moduleBuilder.DefineType(assemblyName.Name, TypeAttributes.Public, parentType);

      MethodBuilder methodBuilder = typeBuilder.DefineMethod(
          "Execute",
          MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Static,
          CallingConventions.Standard,
          returnType,
          ParameterTypes);
      ILGenerator methodIL = methodBuilder.GetILGenerator();
      MethodInfo d_get = objectType.GetMethod("_get_I1", new System.Type[] { typeof(IDependenceTarget) });
      methodIL.Emit(OpCodes.Ldarg_0);
      methodIL.Emit(OpCodes.Ldarg_1);
      methodIL.Emit(OpCodes.Callvirt, d_get);
      methodIL.Emit(OpCodes.Ldc_I4, 13);
      methodIL.Emit(OpCodes.Add);
      methodIL.Emit(OpCodes.Ret);
      objectDerivedType = typeBuilder.CreateType();
      return objectDerivedType;
    }

    #region  _Import 

    /// <summary>
    /// Reads consecutive &lt;Field&gt; elements from the current reader position into the target
    /// and stops at the first node that is neither a Field element nor a comment, leaving the
    /// reader there. Each field is chosen by its "ID" GUID attribute or, when that is absent, by
    /// "Name". A Field element with neither attribute throws. It returns whether the reader has
    /// reached the end of the file.
    /// </summary>
    public override bool _Import(
      IPropertyBase target,
      ImportContext context)
    {
      IComplexProperty complexProperty = target as IComplexProperty ;
      if (
        complexProperty == null)
      {
        throw new Exception ("target does not implement IComplexProperty");
      }
      bool ended = context.Reader.EOF ;
      while (
        ended == false)
      {
        switch (context.Reader.NodeType)
        {
        case XmlNodeType.Element:
          if ( context.Reader.Name == "Field")
          {
            if (
              context.Reader.IsEmptyElement == false)
            {
              ComplexField field = null ;

              string attr = context.Reader.GetAttribute ("ID");
              if ( attr != null)
              {
                try
                {
                  // A malformed GUID makes the Guid constructor throw. The catch logs it and the
                  // field stays null, so the element is skipped below.
                  Guid fieldID = new Guid (attr);
                  if (this._FieldIDTable.TryGetValue(fieldID, out field) == false)
                  {
                    Log.WarnFormat("Field not found. ID: {0} Line:{1}, Pos:{2}, File:{3}", attr, context.Reader.LineNumber, context.Reader.LinePosition, context.Reader.BaseURI);
                  }
                }
                catch (Exception)
                {
                  Log.ErrorFormat("in GUID-String :{0}", attr);
                }
              }
              else
              {
                attr = context.Reader.GetAttribute ("Name");
                if ( attr != null)
                {
                  if (this._FieldNameTable.TryGetValue(attr, out field) == false)
                  {
                    Log.WarnFormat("Field not found. Name: {0} Line:{1}, Pos:{2}, File:{3}", attr, context.Reader.LineNumber, context.Reader.LinePosition, context.Reader.BaseURI);
                  }
                }
                else
                {
                  throw new Exception ("ERROR: Field ID or Name omitted.");
                }
              }
              if ( field != null)
              {
                IPropertyBase prop = complexProperty?[field._FieldID];
                if (
                  prop != null)
                {
                  // After reading past the start tag, an immediate </Field> means the value is
                  // empty and is left unchanged. Otherwise the field's own importer consumes the
                  // content and must leave the reader on the closing </Field>; if it does not, an
                  // error is recorded and the rest of the element is skipped.
                  if (
                    context.Reader.Read ())
                  {
                    if ((context.Reader.NodeType == XmlNodeType.EndElement)
                    && ( context.Reader.Name == "Field"))
                    {
                      context.Reader.Read ();
                    }
                    else
                    {
                      field._Import (prop, context);
                      if ((context.Reader.NodeType == XmlNodeType.EndElement)
                             && ( context.Reader.Name == "Field"))
                      {
                        context.Reader.Read ();
                      }
                      else
                      {
                        context.Error ("</Field> omitted.");
                        context.Reader.Skip ();
                      }
                    }
                  }
                }
                else
                {
                  context.Reader.Skip ();
                  Log.WarnFormat("FieldValue not found. ID: {0}", attr);
                }
              }
              else
              {
                // Unknown fields skip their whole subtree, so an import does not stop on fields
                // that this type no longer has.
                context.Reader.Skip ();
              }
            }
            else{
              // An empty <Field/> element carries no value, and the reader simply moves past it.
              context.Reader.Read ();
            }
          }
          else
          {
            ended = true ;
          }
          break;
        case XmlNodeType.Comment:
          ended = !context.Reader.Read ();
          break;
        default:
          ended = true ;
          break;
        }
      }
      return context.Reader.EOF ;
    }

    /// <summary>
    /// Same element loop as _Import, but each field's content becomes modification records instead
    /// of being written into a property. A single FieldDetail is linked under detail for the whole
    /// loop, takes the current field's ID before each field import, and is unlinked at the end.
    /// </summary>
    public override bool _RemoteImport(
      ImportContext context,
      Modification.Detail detailHead,
      Modification.Detail detail)
    {
      var fd = new Modification.FieldDetail();
      detail.Link = fd;
      bool ended = context.Reader.EOF ;
      while (
        ended == false)
      {
        switch (context.Reader.NodeType)
        {
        case XmlNodeType.Element:
          if ( context.Reader.Name == "Field")
          {
            if (
              context.Reader.IsEmptyElement == false)
            {
              ComplexField field = null ;

              string attr = context.Reader.GetAttribute ("ID");
              if ( attr != null)
              {
                try
                {
                  Guid fieldID = new Guid (attr);
                  if (this._FieldIDTable.TryGetValue(fieldID, out field) == false)
                  {
                    Log.WarnFormat("Field not found. ID: {0} Line:{1}, Pos:{2}, File:{3}", attr, context.Reader.LineNumber, context.Reader.LinePosition, context.Reader.BaseURI);
                  }
                }
                catch (Exception)
                {
                  Log.ErrorFormat("in GUID-String :{0}", attr);
                }
              }
              else
              {
                attr = context.Reader.GetAttribute ("Name");
                if ( attr != null)
                {
                  if (this._FieldNameTable.TryGetValue(attr, out field) == false)
                  {
                    Log.WarnFormat("Field not found. Name: {0}", attr);
                  }
                }
                else
                {
                  throw new Exception ("ERROR: Field ID or Name omitted.");
                }
              }
              if ( field != null)
              {
                if (
                  context.Reader.Read ())
                {
                  fd.FieldID = field._FieldID;
                  field._RemoteImport (context, detailHead, fd);
                }
                if ((context.Reader.NodeType == XmlNodeType.EndElement)
                       && ( context.Reader.Name == "Field"))
                {
                  context.Reader.Read ();
                }
                else
                {
                  context.Error ("</Field> omitted.");
                  context.Reader.Skip ();
                }
              }
              else
              {
                context.Reader.Skip ();
              }
            }
            else{
              context.Reader.Read ();
            }
          }
          else
          {
            ended = true ;
          }
          break;
        case XmlNodeType.Comment:
          ended = !context.Reader.Read ();
          break;
        default:
          ended = true ;
          break;
        }
      }
      detail.Link = null;
      
      return context.Reader.EOF ;
    }

    /// <summary>
    /// MDB import is not done for complex values: after checking the target kind, this only prints
    /// a notice and returns the context's record state.
    /// </summary>
    public override bool _ImportMDB(
      IPropertyBase target,
      string mdbfieldname,
      ImportMDBContext context)
    {
      IComplexProperty complexProperty = target as IComplexProperty ;
      if (
        complexProperty == null)
      {
        throw new Exception ("target does not implement IComplexProperty");
      }
      Console.WriteLine ("No import : {0}:{1}", mdbfieldname, target.PropertyType.ToString());
      return context.RecordOK;
    }

    /// <summary>
    /// The context parses the complex literal and yields one flag per element. Each true flag uses
    /// up the next field of this type's own Fields list, in order, and imports that member with the
    /// follow set extended by empty, comma and right parenthesis. False flags do not advance the
    /// field index.
    /// </summary>
    public override bool _ImportOA(
      IPropertyBase target,
      ImportOAContext context,
      HashSet<ImportOAContext.ImportSymbol> followers)
    {
      IComplexProperty complexProperty = target as IComplexProperty ;
      if (
        complexProperty == null)
      {
        throw new Exception ("target does not implement IComplexProperty");
      }
      HashSet<ImportOAContext.ImportSymbol> newFollowers = ImportOAContext._CloneSymbolSet (followers,
                                                           ImportOAContext.ImportSymbol.Empty,
                                                           ImportOAContext.ImportSymbol.Comma,
                                                           ImportOAContext.ImportSymbol.RightParent);
      IEnumerable<bool> read = context._ImportComplex (newFollowers);
      int vn = 0;
      foreach (
        var item in
        read)
      {
        if (item)
        {
          ComplexField field = Fields [vn++];
          if (
            field != null)
          {
            field._ImportOA (
              complexProperty [field.FieldID],
              context,
              newFollowers);
          }
        }
      }
      return true ;
    }

    /// <summary>
    /// Extended OA import is not done for complex values; it checks the target kind, prints a
    /// notice and reports success.
    /// </summary>
    public override bool _ImportOAextended (
      IPropertyBase target,
      ImportOAContext context,
      object fieldDefinition,
      HashSet<ImportOAContext.ImportSymbol> followers)
    {
      IComplexProperty complexProperty = target as IComplexProperty ;
      if (
        complexProperty == null)
      {
        throw new Exception ("target does not implement IComplexProperty");
      }
      Console.WriteLine ("No import : {0}:{1}", context.CurrentFieldName, target.PropertyType.ToString());
      return true ;
    }
    #endregion

    #region _prop_BaseType

    public static readonly Guid _fieldID_BaseType = new Guid ("0AC0AC0A-C0AC-F1ED-0100-000000000001");
    private IValueProperty<ObjectID> _m_prop_BaseType;
    /// <summary>
    /// Like the other _prop_ accessors below, this creates its property object on first read
    /// through _CreateProperty with the matching field ID and caches it in the backing field.
    /// </summary>
    public virtual IValueProperty<ObjectID> _prop_BaseType
    {
      get
      {
        if (_m_prop_BaseType == null)
        {
          _CreateProperty <IValueProperty<ObjectID>> ( _fieldID_BaseType, ref _m_prop_BaseType);
        }
        return _m_prop_BaseType;
      }
      set => _m_prop_BaseType = value;
    }

    /// <summary>
    /// ID of the base type. Resolving it to a ComplexType goes through _BaseType, and changing it
    /// raises _FieldsChanged once the change handlers are wired up.
    /// </summary>
    public ObjectID BaseType
    {
      get
      {
        return _prop_BaseType.Value;
      }
      set
      {
        _prop_BaseType.Value = value;
      }
    }

    #endregion

    #region _prop_Implements

    public static readonly Guid _fieldID_Implements = new Guid ("F03C4AE8-16C5-4574-BF1F-2AB8C1C4731D");
    private IContainerValueProperty<ObjectID> _m_prop_Implements;
    public virtual IContainerValueProperty<ObjectID> _prop_Implements
    {
      get
      {
        if (_m_prop_Implements == null)
        {
          _CreateProperty <IContainerValueProperty<ObjectID>> ( _fieldID_Implements, ref _m_prop_Implements);
        }
        return _m_prop_Implements;
      }
      internal set => _m_prop_Implements = value;
    }

    /// <summary>
    /// IDs of interface objects; Compile and the C# export add those that resolve to the class's
    /// interface list.
    /// </summary>
    public IContainerValueProperty<ObjectID> Implements
    {
      get
      {
        return _prop_Implements;
      }
      internal set
      {
        _prop_Implements = value;
      }
    }

    #endregion

    #region _prop_Fields

    public static readonly Guid _fieldID_Fields = new Guid ("0AC0AC0A-C0AC-F1ED-0100-000000000002");
    private IContainerValueProperty<ComplexField> _m_prop_Fields;
    public virtual IContainerValueProperty<ComplexField> _prop_Fields
    {
      get
      {
        if (_m_prop_Fields == null)
        {
          _CreateProperty <IContainerValueProperty<ComplexField>> ( _fieldID_Fields, ref _m_prop_Fields);
        }
        return _m_prop_Fields;
      }
      internal set => _m_prop_Fields = value;
    }

    /// <summary>
    /// This type's own field definitions, without inherited ones; enumerate the type itself or
    /// AllFields to include the ancestors.
    /// </summary>
    public IContainerValueProperty<ComplexField> Fields
    {
      get
      {
        return _prop_Fields;
      }
      internal set
      {
        _prop_Fields = value;
      }
    }

    #endregion

    #region _prop_Overrides

    public static readonly Guid _fieldID_Overrides = new Guid ("0AC0AC0A-C0AC-F1ED-0100-000000000005");
    private IContainerValueProperty<ComplexOverride> _m_prop_Overrides;
    public virtual IContainerValueProperty<ComplexOverride> _prop_Overrides
    {
      get
      {
        if (_m_prop_Overrides == null)
        {
          _CreateProperty <IContainerValueProperty<ComplexOverride>> ( _fieldID_Overrides, ref _m_prop_Overrides);
        }
        return _m_prop_Overrides;
      }
      internal set => _m_prop_Overrides = value;
    }

    /// <summary>
    /// This type's own override entries; _Overrides merges them with those of the ancestors.
    /// </summary>
    public IContainerValueProperty<ComplexOverride> Overrides
    {
      get
      {
        return _prop_Overrides;
      }
      internal set
      {
        _prop_Overrides = value;
      }
    }

    #endregion

    #region _prop_GroupClass

    public static readonly Guid _fieldID_GroupClass = new Guid ("0AC0AC0A-C0AC-F1ED-0100-000000000003");
    private IValueProperty<ObjectID> _m_prop_GroupClass;
    public virtual IValueProperty<ObjectID> _prop_GroupClass
    {
      get
      {
        if (_m_prop_GroupClass == null)
        {
          _CreateProperty <IValueProperty<ObjectID>> ( _fieldID_GroupClass, ref _m_prop_GroupClass);
        }
        return _m_prop_GroupClass;
      }
      set => _m_prop_GroupClass = value;
    }

    public ObjectID GroupClass
    {
      get
      {
        return _prop_GroupClass.Value;
      }
      set
      {
        _prop_GroupClass.Value = value;
      }
    }

    #endregion

    #region _prop_Usings

    public static readonly Guid _fieldID_Usings = new Guid ("0AC0AC0A-C0AC-F1ED-0100-000000000006");
    private IContainerValueProperty<ObjectID> _m_prop_Usings;
    public virtual IContainerValueProperty<ObjectID> _prop_Usings
    {
      get
      {
        if (_m_prop_Usings == null)
        {
          _CreateProperty <IContainerValueProperty<ObjectID>> ( _fieldID_Usings, ref _m_prop_Usings);
        }
        return _m_prop_Usings;
      }
      internal set => _m_prop_Usings = value;
    }

    /// <summary>
    /// IDs of dictionaries that FindUsing searches, in order.
    /// </summary>
    public IContainerValueProperty<ObjectID> Usings
    {
      get
      {
        return _prop_Usings;
      }
      internal set
      {
        _prop_Usings = value;
      }
    }

    #endregion

    /// <summary>
    /// Reorganises the base type's fields first, so the walk runs root first, and then this type's
    /// own fields. Parent, Group and empty members are skipped, and each remaining member is passed
    /// to its field type's _Reorganize.
    /// </summary>
    public virtual void _Reorganize (
      ReorganisationContext context,
      IComplexProperty prop)
    {
      if (
        prop != null)
      {
        ComplexType ct = _BaseType;
        if (
          ct != null)
        {
          ct._Reorganize (context, prop);
        }
        foreach (
          IValueProperty<ComplexField> item in
          Fields.Value)
        {
          ComplexField field = item.Value;
          if (
            field._FieldID.Equals(Object._fieldID_Parent) == false)
          {
            if (
              field._FieldID.Equals(Object._fieldID_Group) == false)
            {
              IPropertyBase member = prop [field._FieldID];
              if (
                field._FieldType.IsEmpty (member) == false)
              {
                field._FieldType._Reorganize (
                  context,
                  member);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// For a complex value, saves the context state, makes this object the parent for everything
    /// nested in it, and marks it as the current dictionary when it is one, which resets the group.
    /// For an ObjectID reference, updates the target object's Group and Parent from the context and
    /// then hands the ID to ProcessObject. Any other property kind is ignored.
    /// </summary>
    public override void _Reorganize(
      ReorganisationContext context,
      IPropertyBase prop)
    {
      IComplexProperty complexProperty = prop as IComplexProperty ;
      if (
        complexProperty != null)
      {
        context.PushStack ();
        context.MyParent = complexProperty.ObjectValue.ObjectID;
        Dictionary dict = _Repository.tryGet<Dictionary>(complexProperty.ObjectValue.ObjectID);

        if (
          dict != null)
        {
          context.MyDict = complexProperty.ObjectValue.ObjectID;
          context.MyGroup = Standard.NullObjectID;
        }
        else
        {
          context.MyDict = Standard.NullObjectID;
        }
        
        context.IndentAdd();
        _Reorganize (context, complexProperty);
        context.IndentSub();
        context.PopStack ();
      }
      else
      {
        if (prop is IValueProperty<ObjectID> valueProperty)
        {
          var obj = _Repository.tryGet<Object>(valueProperty.Value);
          if (
            obj != null)
          {
            // A direct child of a dictionary becomes the group for everything below it and always
            // gets its Group overwritten. Deeper objects under a group get the group only when
            // theirs is still null.
            if (context.MyDict.IsValid ())           // I'm first level child of a dictionary
            {
              context.MyGroup = valueProperty.Value;
              obj.Group = context.MyGroup;
            }
            else if (
              context.MyGroup.IsValid())            // I'm child of a complex field
            {
              if (obj.Group.IsNull())
              {
                obj.Group = context.MyGroup;
              }
            }
            else
            {
              obj.Group.Equals(context.MyGroup);
            }
            // Parent is only filled in when it is unset, so an existing parent link is never
            // overwritten here.
            if (
              obj.Parent.IsNull())
            {
              if (
                context.MyParent.IsValid())
              {
                obj.Parent = context.MyParent;
              }
            }
          }
          context.ProcessObject (valueProperty.Value);
        }
      }
    }

    #region Serializing

    /// <summary>
    /// Binary layout: an optional leading 16-byte field ID when the property is an association of a
    /// ComplexField, then the selected fields in chain order, then 16 zero bytes (Guid.Empty) as
    /// the terminator. With both flags set every field is written; header only writes fields for
    /// which Object._IsHeaderField is true; body only writes the rest. A type mismatch between this
    /// type and the value only prints an error.
    /// </summary>
    protected void _SerializeData(
       SerializationContext context,
       IComplexProperty prop,
       BinaryWriter output,
       bool writeHeader,
       bool writeBody)
    {
      if (
        prop != null)
      {
        if (
          prop.ComplexValueType.ObjectID != ObjectID)
        {
          Console.WriteLine ("ERROR: (ComplexType._Serialize) Different ComplexType -- {0} <-- {1}", Name, prop.ComplexValueType.Name);
        }

        if ( prop is IValueProperty <ComplexField> assoc)
        {
          output.Write ( (assoc.Value._FieldID).ToByteArray(), 0, 16);
        }
        foreach (
          IValueProperty<ComplexField> item in
          this)
        {
          IPropertyBase member;
          ComplexField field = item.Value;
          if (writeHeader)
          {
            if (writeBody)
            {
              member = prop[field._FieldID];
              field._Serialize(context, member, output);
            }
            else if (Object._IsHeaderField(field._FieldID))
            {
              member = prop[field._FieldID];
              field._Serialize(context, member, output);
            }
          }
          else if (writeBody)
          {
            if (Object._IsHeaderField(field._FieldID) == false)
            {
              member = prop[field._FieldID];
              field._Serialize(context, member, output);
            }
          }
        }
        output.Write ( Guid.Empty.ToByteArray(), 0, 16);
      }
    }

    public virtual void _SerializeData(
       SerializationContext context,
       IComplexProperty prop,
       BinaryWriter output)
    {
      _SerializeData (context, prop, output, true, true);
    }

    public virtual void _SerializeHeader(
       SerializationContext context,
       IComplexProperty prop,
       BinaryWriter output)
    {
      _SerializeData(context, prop, output, true, false);
    }

    public virtual void _SerializeBody(
       SerializationContext context,
       IComplexProperty prop,
       BinaryWriter output)
    {
      _SerializeData(context, prop, output, false, true);
    }

    /// <summary>
    /// A null property, or one that is not complex, still writes the Guid.Empty terminator so that
    /// the reader finds a well-formed, empty record.
    /// </summary>
    public override void _Serialize(
      SerializationContext context,
      IPropertyBase prop,
      BinaryWriter output)
    {
      if (
        prop != null)
      {
        IComplexProperty complexProperty = prop as IComplexProperty;
        if (
          complexProperty != null)
        {
          _SerializeData (context, complexProperty, output);
        }
        else
        {
          output.Write ( Guid.Empty.ToByteArray(), 0, 16);
          Console.WriteLine("WARNING : (ComplexType._Serialize) Property is not IComplexProperty : {0}", prop.GetType().Name);
          Console.WriteLine (Environment.StackTrace);
        }
      }
      else
      {
        output.Write ( Guid.Empty.ToByteArray(), 0, 16);
      }
    }

    /// <summary>
    /// Reads the optional leading association ID and then reads 16-byte field IDs until Guid.Empty,
    /// passing each to the matching field's deserializer. Fields are looked up by ID, so their
    /// order in the stream does not matter. An ID that is not in the target type's table throws,
    /// because the stream cannot be realigned past data of unknown length.
    /// </summary>
    public static void _DeserializeData(
      IDeserializationContext context,
      BinaryReader input,
      IComplexProperty target)
    {
      if ( target is IValueProperty <ComplexField> assoc)
      {
        assoc.Value._prop_FieldID._Value = new Guid (input.ReadBytes (16));
      }
      Guid fieldId = new Guid (input.ReadBytes (16));
      while (
        fieldId.Equals (Guid.Empty) == false)
      {
        ComplexField field = null;
        if (target.ComplexValueType._FieldIDTable.TryGetValue (fieldId, out field) == false)
        {
          throw new Exception(string.Format("ERROR: Field not found. ID: {0}  Type: {1}  Object: {2} : {3}", fieldId, target.ComplexValueType.Name, target._This.Name, target._This.ObjectID));
        }
        if (
          field != null)
        {
          IPropertyBase prop = target?[field._FieldID];
          if (
            prop != null)
          {
            field._Deserialize (context, input, prop);
          }
        }
        fieldId = new Guid (input.ReadBytes (16));
      }
    }

    public override void _Deserialize(
      IDeserializationContext context,
      BinaryReader input,
      IPropertyBase target)
    {
      _DeserializeData(context, input, target as IComplexProperty);
    }

    #endregion

    #region VirtualField

    /// <summary>
    /// Per-type table keyed by field ID that holds a delegate and an init value for each entry.
    /// </summary>
    public Dictionary<Guid, _VirtualField> _VirtualFields = new Dictionary<Guid, _VirtualField>();
    
    public class _VirtualField
    {
      private Delegate m_Expression;
      private object m_Init;

      public _VirtualField(
        Delegate expression,
        object init)
      {
        m_Expression = expression;
        m_Init = init;
      }

      public Delegate Expression
      {
        get => m_Expression;
        set => m_Expression = value;
      }

      public object Init
      {
        get => m_Init;
        set => m_Init = value;
      }
    }

    #endregion

    #region Compile
    /// <summary>
    /// Finds and caches the generic _CreateProperty on ComplexValue that has one type parameter and
    /// two parameters. The emitted _prop_ getters call it with the field ID and a reference to the
    /// backing field.
    /// </summary>
    public System.Reflection.MethodInfo _CreatePropertyMethodInfo
    {
      get
      {
        if (_m_CreatePropertyMethodInfo == null)
        {
          System.Reflection.MethodInfo[] methods = typeof(ComplexValue).GetMethods();
          foreach (System.Reflection.MethodInfo method in methods)
          {
            if (method.IsGenericMethodDefinition && (method.Name == "_CreateProperty"))
            {
              System.Type[] TAs = method.GetGenericArguments();
              System.Reflection.ParameterInfo[] pis = method.GetParameters();
              if ((TAs.Length == 1) && (pis.Length == 2))
              {
                System.Type Pt = pis[1].ParameterType;
                _m_CreatePropertyMethodInfo = method;
                break;
              }
            }
          }
        }
        return _m_CreatePropertyMethodInfo;
      }
    }

    /// <summary>
    /// Emits a runtime class named after this type into the given module. Its parent is the base
    /// type's runtime type, which compiles ancestors on demand, or ComplexValue when there is no
    /// base, and it implements each interface that resolves. For each valid own field it emits a
    /// static readonly Guid _fieldID_X, a static ComplexField _field_X, a lazy virtual
    /// IValueProperty&lt;T&gt; _prop_X and a typed property X that reads and writes _prop_X.Value.
    /// It returns null if the type cannot be created.
    /// </summary>
    public System.Type Compile(ModuleBuilder moduleBuilder)
    {
      IRepository r = _Repository.MainRepository;
      System.Type UT = null;
      System.Type[] ParameterTypes = { typeof(IComplexProperty) };
      System.Type parentType;
      if (BaseType.IsNull())
      {
        parentType = typeof(ComplexValue);
      }
      else
      {
        parentType = _BaseType._UnderlyingType;
      }
      List<System.Type> interfaceTypes = new List<System.Type>(0);
      foreach (ObjectID item in Implements)
      {
        Interface i = r.tryGet<Interface>(item);
        if (i != null)
        {
          System.Type interfaceType = i._UnderlyingType;
          if (interfaceType != null)
          {
            interfaceTypes.Add(interfaceType);
          }
        }
      }
      var tb = moduleBuilder.DefineType(Name, TypeAttributes.Public, parentType, interfaceTypes.ToArray());
      var fieldBuilders = new Dictionary<Guid, FieldBuilder>();
      foreach (var item in Fields._Value)
      {
        ComplexField field = item.Value;
        if (field._IsValid())
        {
          System.Type T = field._UnderlyingFieldValueType;
          System.Type TP = typeof(IValueProperty<>);
          TP = TP.MakeGenericType(T);
          System.Reflection.MethodInfo getValue = TP.GetMethod("get_Value", System.Type.EmptyTypes);
          System.Reflection.MethodInfo setValue = TP.GetMethod("set_Value", new[] { T });
          //
          // define public static _fieldID_FieldName
          //
          FieldBuilder FIDFB = tb.DefineField (
            "_fieldID_" + field.Name,
            typeof(Guid),
            FieldAttributes.Public
                | FieldAttributes.Static
                | FieldAttributes.InitOnly);
          // The builder recorded for an ID is the one the static constructor assigns later. A
          // second field with the same ID only prints an error and does not replace the first
          // entry.
          if (fieldBuilders.ContainsKey(field._FieldID) == false)
          {
            fieldBuilders.Add(field._FieldID, FIDFB);
          }
          else
          {
            Console.WriteLine("ERROR : FieldID {0} already exists in class {1}", field._FieldID, FullPath());
          }
          //
          // define public static _m_field_FieldName
          //
          FieldBuilder FB = tb.DefineField (
            "_m_field_" + field.Name,
            typeof(ComplexField),
            FieldAttributes.Public
                | FieldAttributes.Static);
          //
          // define public static _field_FieldName
          //
          PropertyBuilder MPPB = tb.DefineProperty (
            "_field_" + field.Name,
            PropertyAttributes.HasDefault,
            typeof(ComplexField),
            null);
          MethodAttributes getAccessors   = MethodAttributes.Public |
                                          MethodAttributes.Static |
                                          MethodAttributes.SpecialName |
                                          MethodAttributes.HideBySig ;
          MethodAttributes setAccessors   = MethodAttributes.Public |
                                          MethodAttributes.Static |
                                          MethodAttributes.SpecialName |
                                          MethodAttributes.HideBySig ;
          MethodBuilder MB = tb.DefineMethod (
            "get__field_" + field.Name,
            getAccessors,
            typeof(ComplexField),
            System.Type.EmptyTypes);
          ILGenerator IL = MB.GetILGenerator();
          IL.Emit (OpCodes.Ldsfld, FB);
          IL.Emit (OpCodes.Ret);
          MethodBuilder MB2 = tb.DefineMethod (
            "set__field_" + field.Name,
            setAccessors,
            null,
            new System.Type[] {typeof(ComplexField)});
          ILGenerator IL2 = MB2.GetILGenerator ();
          IL2.Emit(OpCodes.Ldarg_0);
          IL2.Emit(OpCodes.Stsfld, FB);
          IL2.Emit (OpCodes.Ret);
          MPPB.SetGetMethod (MB);
          MPPB.SetSetMethod (MB2);
          //
          // define internal _m_prop_FieldName
          //
          FieldBuilder FBP = tb.DefineField (
            "_m_prop_" + field.Name,
            TP,
            FieldAttributes.Assembly);
          //
          // define public _prop_FieldName
          //
          PropertyBuilder MPPBP = tb.DefineProperty (
            "_prop_" + field.Name,
            PropertyAttributes.HasDefault,
            TP,
            null);
          MethodAttributes getAccessorsP   = MethodAttributes.Public |
                                           MethodAttributes.Virtual |
                                           MethodAttributes.SpecialName |
                                           MethodAttributes.HideBySig ;
          MethodAttributes setAccessorsP   = MethodAttributes.Public |
                                           MethodAttributes.Virtual |
                                           MethodAttributes.SpecialName |
                                           MethodAttributes.HideBySig ;
          MethodBuilder MBP = tb.DefineMethod (
            "get__prop_" + field.Name,
            getAccessorsP,
            TP,
            System.Type.EmptyTypes);
          // The getter loads the cached property and returns it when it is non-null. Otherwise it
          // drops it, calls this._CreateProperty<TP>(_fieldID_X, ref _m_prop_X) to fill the
          // backing field, loads the field again and returns it.
          IL = MBP.GetILGenerator();
          Label l00292 = IL.DefineLabel();
          IL.Emit (OpCodes.Ldarg_0);
          IL.Emit (OpCodes.Ldfld, FBP);
          IL.Emit (OpCodes.Dup);
          IL.Emit (OpCodes.Brtrue, l00292);
          IL.Emit (OpCodes.Pop);
          System.Reflection.MethodInfo mi = _CreatePropertyMethodInfo.MakeGenericMethod(TP);
          IL.Emit (OpCodes.Ldarg_0);
          IL.Emit (OpCodes.Ldsfld, FIDFB);
          IL.Emit (OpCodes.Ldarg_0);
          IL.Emit (OpCodes.Ldflda, FBP);
          IL.Emit (OpCodes.Call, mi);
          IL.Emit (OpCodes.Ldarg_0);
          IL.Emit (OpCodes.Ldfld, FBP);
          IL.MarkLabel (l00292);
          IL.Emit (OpCodes.Ret);
          MethodBuilder MBP2 = tb.DefineMethod (
            "set__prop_" + field.Name,
            setAccessorsP,
            null,
            new System.Type[] {TP});
          IL2 = MBP2.GetILGenerator ();
          IL2.Emit(OpCodes.Ldarg_0);
          IL2.Emit(OpCodes.Ldarg_1);
          IL2.Emit (OpCodes.Stfld, FBP);
          IL2.Emit (OpCodes.Ret);
          MPPBP.SetGetMethod (MBP);
          MPPBP.SetSetMethod (MBP2);
          //
          // define public FieldName
          //
          PropertyBuilder MPB = tb.DefineProperty (
            field.Name,
            PropertyAttributes.HasDefault,
            T,
            null);
          // The typed accessors are final virtual methods that go through the virtual _prop_X
          // getter, so an override of _prop_X in a subclass is used here too.
          getAccessorsP   = MethodAttributes.Public |
                         MethodAttributes.Virtual |
                         MethodAttributes.SpecialName |
                         MethodAttributes.Final |
                         MethodAttributes.HideBySig |
                         MethodAttributes.VtableLayoutMask;
          setAccessorsP   = MethodAttributes.Public |
                         MethodAttributes.Virtual |
                         MethodAttributes.SpecialName |
                         MethodAttributes.Final |
                         MethodAttributes.HideBySig |
                         MethodAttributes.VtableLayoutMask;
          MBP = tb.DefineMethod ("get_" + field.Name, getAccessorsP, T, System.Type.EmptyTypes);
          IL = MBP.GetILGenerator();
          IL.Emit (OpCodes.Ldarg_0);
          IL.Emit (OpCodes.Callvirt, MPPBP.GetGetMethod());
          IL.Emit (OpCodes.Callvirt, getValue);
          IL.Emit (OpCodes.Ret);
          MBP2 = tb.DefineMethod ("set_" + field.Name, setAccessorsP, null, new System.Type[] {T});
          IL2 = MBP2.GetILGenerator ();
          IL2.Emit (OpCodes.Ldarg_0);
          IL2.Emit (OpCodes.Callvirt, MPPBP.GetGetMethod());
          IL2.Emit (OpCodes.Ldarg_1);
          IL2.Emit (OpCodes.Callvirt, setValue);
          IL2.Emit (OpCodes.Ret);
          MPB.SetGetMethod (MBP);
          MPB.SetSetMethod (MBP2);
        }
      }
      // The static constructor fills each _fieldID_X by parsing the field ID string with new
      // Guid(string), in the same field order and with the same validity filter as the loop above.
      ConstructorBuilder constructorBuilderstatic = tb.DefineConstructor(
          MethodAttributes.Static | MethodAttributes.Private,
          CallingConventions.Standard,
          System.Type.EmptyTypes);
      var ilgeneratorstatic = constructorBuilderstatic.GetILGenerator();
      foreach (var item in Fields._Value)
      {
        ComplexField field = item.Value;
        if (field._IsValid())
        {
          ilgeneratorstatic.Emit(OpCodes.Ldstr, field._FieldID.ToString());
          ilgeneratorstatic.Emit(OpCodes.Newobj, typeof(Guid).GetConstructor(new[] { typeof(string) }));
          FieldBuilder FB = fieldBuilders[field._FieldID];
          ilgeneratorstatic.Emit(OpCodes.Stsfld, FB);
        }
      }
      ilgeneratorstatic.Emit(OpCodes.Ret);

      // The only instance constructor takes an IComplexProperty and passes it to the parent's
      // constructor with the same signature, which the parent type must therefore have.
      ConstructorBuilder constructorBuilder = tb.DefineConstructor(
          MethodAttributes.Public,
          CallingConventions.Standard,
          ParameterTypes);
      var ilgenerator = constructorBuilder.GetILGenerator();
      var c = parentType.GetConstructor(ParameterTypes);
      ilgenerator.Emit(OpCodes.Ldarg_0);
      ilgenerator.Emit(OpCodes.Ldarg_1);
      ilgenerator.Emit(OpCodes.Call, c);
      ilgenerator.Emit(OpCodes.Ret);

      try
      {
        UT = tb.CreateType();
      }
      catch (Exception ex)
      {
        Console.WriteLine("ERROR: {0}", ex.Message);
        UT = null;
      }
      return UT;
    }

    /// <summary>
    /// Each call defines a new run-only dynamic assembly named after the C# namespace. The module
    /// name is the type name or, when the name is blank, the ObjectID.
    /// </summary>
    public override System.Type Compile()
    {
      System.Type UT;
      var aName = new AssemblyName(_CSNamespace());
      AssemblyBuilder assemblyBuilder = System.Threading.Thread.GetDomain().DefineDynamicAssembly(aName, AssemblyBuilderAccess.Run);
      string filePath = Name;
      if (string.IsNullOrWhiteSpace(filePath))
      {
        filePath = ObjectID.ToString();
      }
      filePath = filePath.Trim();
      filePath = filePath.Substring(0, Math.Min(filePath.Length, 260)); // max File-Path Länge beachten !!!
      ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(filePath);
      UT = Compile(moduleBuilder);
      return UT;
    }
    #endregion
  }
}
