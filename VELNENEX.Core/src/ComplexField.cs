/*
 * Describes one field of a complex type. The field's own ID, name, data-type reference, expression
 * text and init text are stored as lazily created properties, and the rest of the class turns that
 * definition into runtime behavior. The data-type reference is resolved through the repository
 * into _FieldType. Property creation, traversal, serialization, export, import and copying are
 * forwarded to that type, with this class adding field framing such as the 16-byte field ID or the
 * Field XML element. Expression and init text are compiled per owning complex type and cached in
 * that type's _VirtualFields table, so the first property created for a field in a scope fixes the
 * values every later property in that scope gets. Header subclasses override the creation,
 * traversal, export and copy methods to give fields such as ACL, creation date, group and name
 * their own handling.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Types;
using String = System.String;
using VELNENEX.Core.Expression;
using System.IO;
using VELNENEX.Core.Tasks;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.UsageHints;
using System.Reflection;
using nsType = VELNENEX.Core.Types;
using Type = System.Type;

namespace VELNENEX.Core
{
   /// <summary>
   /// INTERNAL CLASS -----------------------------------
   /// User Defined Fields are represented internally within a Complex type by an instance of
   /// a class that is derived from ComplexField.
   /// </summary>
   [SealedType("All derived types are internal to the VELNENEX.Core layer and should be ignored by consumers.")]
   public class ComplexField : ComplexValue, IPropertyFactory, IMember, INameProvider
   {
      /// <summary>
      /// Logger for this class, used for the data-type resolution warnings and the export errors
      /// below.
      /// </summary>
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      /// <summary>
      /// Kontruktor für Instanzen der toplevel Typen. (z.B. LocalDescription)
      /// </summary>
      public ComplexField()
         : base()
      {
      }

      public ComplexField(IComplexProperty parent)
         : base(parent)
      {
      }

      /// <summary>
      /// return true if object type is derived from ComplexFieldHeader, else false.
      /// Null is also false.
      /// </summary>
      public virtual bool _IsHeaderField
      {
         // The base class reports false; the value is passed on to _DirectPropertyCreation in the
         // generic _DelegateCreateProperty.
         get { return false; }
      }

      /// <summary>
      /// A field counts as valid only when its data-type reference is valid and its name has
      /// non-whitespace text; _Serialize writes nothing at all for an invalid field.
      /// </summary>
      public bool _IsValid()
      {
         return (DataType.IsValid() && !String.IsNullOrWhiteSpace(Name));
      }

      /// <summary>
      /// Erzeugen des FieldValues
      /// </summary>
      /// <typeparam name="T">Typ des Wertes</typeparam>
      /// <param name="parent"></param>
      /// <param name="fieldName"></param>
      /// <param name="fieldID"></param>
      /// <param name="fieldType"></param>
      /// <returns></returns>
      static internal IValueProperty<ComplexField> Create<T>(IComplexProperty parent, String fieldName,
                                                                    Guid fieldID, nsType.Type fieldType) where T : ComplexField
      {
         if (fieldType._UnderlyingType == null)
         {
            Log.WarnFormat("(ComplexField-2) _UnderlyingType == null -- Type: {0}", fieldType.GetType().Name);
         }

         if (fieldType.ObjectID.IsNull())
         {
            Log.WarnFormat("(ComplexField-2) fieldType.ObjectID  is null -- Type: {0}", fieldType.GetType().Name);
         }

         return null;
      }

      /// <summary>
      /// Read-only view of the same stored ID that FieldID exposes; it is the key for the per-scope
      /// _VirtualFields and _Overrides lookups and the ID written by serialization and export.
      /// </summary>
      public Guid _FieldID
      {
         get { return _prop_FieldID.Value; }
      }

      /// <summary>
      /// The field object itself cast to ComplexType; yields null when that object is not a complex
      /// type.
      /// </summary>
      public nsType.ComplexType _Environment
      {
         get { return _This as ComplexType; }
      }

      public virtual IPropertyBase _DelegateCreateProperty(nsType.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex)
      {
         throw new Exception("ComplexField._DelegateCreateProperty");
      }

      /// <summary>
      /// Hands property creation to the parent's repository, which must implement
      /// IPropertyDirector; the created property comes back through prop.
      /// </summary>
      public virtual void _DelegateCreateProperty<T>(nsType.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, ref T prop)
         where T : class, IPropertyBase
      {
         ((IPropertyDirector)parent._Repository)._DirectPropertyCreation<T>(this, _IsHeaderField, valueType, parent, parentIndexType, parentIndex, ref prop);
      }

      /// <summary>
      /// Uses the target's repository rather than the parent's; with a null target no property is
      /// created and an exception is thrown.
      /// </summary>
      public virtual IPropertyBase _DelegateCreateProperty(IDependenceTarget target, nsType.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex)
      {
         IRepository repository = target != null ? (target as IPropertyBase)._Repository : null;
         if (repository != null)
         {
            return ((IPropertyDirector)repository)._DirectPropertyCreation(this, valueType, parent, parentIndexType, parentIndex);
         }
         throw new Exception("Unable to create Property ! No Repository available.");
      }

      /// <summary>
      /// Resolves the expression delegate and initial value for this field within scope, computing
      /// them once and caching the pair in scope._VirtualFields under _FieldID, so later calls for
      /// the same scope get the cached pair without parsing again.
      /// </summary>
      protected void _GetVirtualValues(IRepository repository, nsType.ComplexType scope, IComplexProperty initScope, out System.Object initValue, out Delegate expressionDelegate)
      {
         String expression; String init; 
         ComplexType._VirtualField fields;
         if (scope._VirtualFields.TryGetValue(_FieldID, out fields))
         {
            initValue = fields.Init;
            expressionDelegate = fields.Expression;
         }
         else
         {
            // The scope's override for this field takes precedence, but an empty override string
            // counts as absent: with override Expression "" and field Expression "A+B", expression
            // stays null here and falls back to "A+B" below.
            ComplexOverride prop = null;
            if (scope._Overrides.TryGetValue(_FieldID, out prop))
            {
               expression = (prop.Expression!=null && prop.Expression.Length > 0) ? prop.Expression : null;
               init = (prop.Init!=null && prop.Init.Length > 0) ? prop.Init : null;
            }
            else
            {
               expression = null;
               init = null;
            }
            if (expression == null && Expression != null && Expression.Length > 0)
            {
               expression = Expression;
            }
            if (init == null && Init != null && Init.Length > 0)
            {
               init = Init;
            }

            // parse einmalig nur die expression. wird dann für jeden Record ausgeführt
            if (expression != null && !Object._DontParseExpressions)
            {
               Parser p = new Parser(expression);
               // The delegate is compiled against this repository, the scope type, the field's
               // type and the field object.
               expressionDelegate = p.ParseExpression(repository, scope, _FieldType, _This).Delegate;
            }
            else
            {
               expressionDelegate = null;
            }

            if (init != null && !Object._DontParseExpressions)
            {
               // For expression-typed fields the init text is kept verbatim as the initial value
               // instead of being evaluated.
               if (_FieldType is IExpression)
               {
                  initValue = init;
               }
               else
               {
                  try
                  {
                     // Other init text is parsed and evaluated right away, once per scope, with
                     // the init scope's complex value (or null) as first argument and null as
                     // second; the result becomes the cached initial value.
                     Parser p = new Parser(init);
                     Delegate eval = p.ParseExpression(repository, scope, _FieldType, _This).Delegate;
                     initValue = eval.DynamicInvoke(new object[] { initScope != null ? initScope.ComplexValue : null, null });
                  }
                  catch (Exception)
                  {
                     // A parse or evaluation failure does not stop property creation: the error
                     // goes to the console and the field starts without an initial value.
                     Console.WriteLine("ERROR: (ComplexFied._GetVirtualValues) Fehler im Feld {0} Initvalue ={1}", Name, init);
                     initValue = null;
                  }
               }
            }
            else
            {
               initValue = null;
            }
            // The pair is stored even when both parts are null, for example while
            // Object._DontParseExpressions is set, so this scope keeps those nulls for later
            // calls. No entry exists yet here, since TryGetValue above found none for this key.
            scope._VirtualFields.Add(_FieldID, new ComplexType._VirtualField(expressionDelegate, initValue));
         }
      }

      /// <summary>
      /// Derives the scope from the parent's complex value type and the init scope from this field
      /// object's property; a frozen field object yields null for both outputs. parent must be an
      /// IComplexProperty.
      /// </summary>
      protected void _GetVirtualValues(IPropertyBase parent, out System.Object initValue, out Delegate expressionDelegate)
      {
         Object thisObject = _This;
         if (thisObject._IsFrozen == false)
         {
            ComplexType scope = (parent as IComplexProperty).ComplexValueType;
            IComplexProperty initScope = thisObject._Property;
            _GetVirtualValues(parent._Repository, scope, initScope, out initValue, out expressionDelegate);
         }
         else
         {
            initValue = null;
            expressionDelegate = null;
         }
      }

      /// <summary>
      /// Computes init value and expression the same way as the two-argument _GetVirtualValues,
      /// then lets the field type build the concrete source property with them.
      /// </summary>
      public virtual IPropertyBase _CreateSourceProperty(nsType.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         System.Object initValue;
         Delegate expressionDelegate;
         Object field = _This;
         if (field._IsFrozen == false)
         {
            ComplexType scope = (parent as IComplexProperty).ComplexValueType;
            IComplexProperty initScope = field._Property;
            _GetVirtualValues(parent._Repository, scope, initScope, out initValue, out expressionDelegate);
         }
         else
         {
            initValue = null;
            expressionDelegate = null;
         }
         IPropertyBase newProp = _FieldType._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, initValue, expressionDelegate);
         return newProp;
      }

      /// <summary>
      /// Same steps as _CreateSourceProperty, but asks the field type for a babbling property.
      /// </summary>
      public virtual IPropertyBase _CreateBabblingProperty(nsType.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         System.Object initValue;
         Delegate expressionDelegate;
         Object field = _This;
         if (field._IsFrozen == false)
         {
            ComplexType scope = (parent as IComplexProperty).ComplexValueType;
            IComplexProperty initScope = field._Property;
            _GetVirtualValues(parent._Repository, scope, initScope, out initValue, out expressionDelegate);
         }
         else
         {
            initValue = null;
            expressionDelegate = null;
         }
         IPropertyBase newProp = _FieldType._CreateBabblingProperty(valueType, parent, parentIndexType, parentIndex, initValue, expressionDelegate);
         return newProp;
      }

      /// <summary>
      /// Proxy properties get no init value or expression; creation goes straight to the field
      /// type.
      /// </summary>
      public virtual IPropertyBase _CreateProxyProperty(nsType.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex)
      {
         return _FieldType._CreateProxyProperty(valueType, parent, parentIndexType, parentIndex);
      }

      /// <summary>
      /// Get Field type from datatype id.
      /// </summary>
      public nsType.Type _FieldType
      {
         // Resolves DataType through the repository on first use and caches it. A missing object
         // logs a warning and returns null without caching, so the lookup repeats on the next
         // access; an object that is not a data type throws.
         get
         {
            if (m_FieldType == null)
            {
               if (DataType.IsNull())
               {
                  // A null DataType is only logged with a stack trace; the repository lookup still
                  // runs with it.
                  Log.Error("ERROR: (ComplexField) DataType is NULL.\n" + Environment.StackTrace);
               }

               IComplexProperty fieldType = _Repository.getObject(DataType);
               if (fieldType != null)
               {
                  m_FieldType = fieldType.ComplexValue as nsType.Type;
                  if (m_FieldType == null)
                  {
                     throw (new Exception("_FieldType in Field Definition not initialized."));
                  }
               }
               else
               {
                  Log.Warn(string.Format("DataType {0} of Field: {1} not found!", DataType, Name));
               }
            }
            return m_FieldType;
         }

         // internal sollte außerhalb der Lib nicht maniplulierbar sein, dachten wir. Aber das ist notwendig. 
         // für TIMT-656 muss der FieldType angepasst werden.
         // nichts an der Lib kaputt machen, ist wirklich nur für diese eine Hotfix!
         internal set
         {
            // Replaces the cached type directly; the caches behind _UnderlyingFieldType and
            // _UnderlyingFieldValueType are not cleared by this.
            m_FieldType = value;
         }
      }

      /// <summary>
      /// Get _UnderlyingType from the _FieldType.
      /// </summary>
      public Type _UnderlyingFieldType
      {
         get
         {
            // Cached after the first successful read. When _FieldType is null the result is null
            // and nothing is cached, but a type without an underlying CLR type throws.
            if (m_UnderlyingFieldType == null)
            {
               nsType.Type fieldType = _FieldType;
               if (fieldType != null)
               {
                  m_UnderlyingFieldType = fieldType._UnderlyingType;
                  if (m_UnderlyingFieldType == null)
                  {
                     throw new Exception("_UnderlyingFieldType in Field Definition not initialized.");
                  }

               }
            }
            return m_UnderlyingFieldType;
         }

         // internal sollte außerhalb der Lib nicht maniplulierbar sein, dachten wir. Aber das ist notwendig. 
         // für TIMT-656 muss der FieldType angepasst werden.
         // nichts an der Lib kaputt machen, ist wirklich nur für diese eine Hotfix!
         internal set
         {
            m_UnderlyingFieldType = value;
         }
      }

      public Type _UnderlyingFieldValueType
      {
         get
         {
            if (_m_UnderlyingFieldValueType == null)
            {
               nsType.Type fieldType = _FieldType;
               if (fieldType != null)
               {
                  // Object-typed fields hold references, so their value type is ObjectID rather
                  // than the type's own value type; a missing value type for other types throws
                  // below.
                  if (fieldType is nsType.ObjectType)
                  {
                     _m_UnderlyingFieldValueType = typeof(ObjectID);
                  }
                  else
                  {
                     _m_UnderlyingFieldValueType = fieldType._UnderlyingValueType;
                  }
                  if (_m_UnderlyingFieldValueType == null)
                  {
                     throw new Exception("_m_GenericFieldValueType in Field Definition not initialized.");
                  }

               }
            }
            return _m_UnderlyingFieldValueType;
         }
      }

      public PropertyInfo _PropertyInfo
      {
         get
         {
            // The flag caches the lookup even when no property is found, so a missing property is
            // searched for only once.
            if (!m_PropertyInfoHasValue)
            {
               ComplexType complexInstance = _Property._This as ComplexType;
               Type t_instance = complexInstance._UnderlyingType; ;
               // Reflection finds the accessor by naming convention, e.g. Name "Init" gives
               // "_prop_Init"; a null result means the underlying type has no such public
               // property.
               m_PropertyInfo = t_instance.GetProperty("_prop_" + Name);
               m_PropertyInfoHasValue = true;
            }
            return m_PropertyInfo;
         }
      }

      public virtual TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>
          (TContextType context, IPropertyBase prop, nsType.Type._TraverseObjectHandler<TContextType> objectHandler,
           nsType.Type._DescendTestHandler<TContextType> descendTest,
           nsType.Type._DescendTestField<TContextType> descendFieldTest,
           nsType.Type._TraverseHandler<TReturnType, TContextType> handler,
           TP1 P1, TP2 P2)
          where TContextType : TraverseContext
      {
         // Traversal is forwarded unchanged to the field type; header subclasses override this to
         // skip traversal depending on the context.
         return _FieldType._Traverse<TReturnType, TContextType, TP1, TP2>(context, prop, objectHandler, descendTest, descendFieldTest, handler, P1, P2);
      }

      public virtual void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
      {
         // Invalid fields are skipped entirely, and so are expression target properties unless the
         // context asks for expression results.
         if (_IsValid())
         {
            if (context.SerializeExprResults || !(prop is IExpressionTargetProperty))
            {
               // Layout: 16-byte field GUID, then for complex value types the 16-byte ObjectID of
               // the field type, then whatever the field type writes.
               output.Write(_FieldID.ToByteArray(), 0, 16);

               if (_FieldType.IsComplexValueType())
               {
                  output.Write(_FieldType.ObjectID.ToByteArray(), 0, 16);
               }

               _FieldType._Serialize(context, prop, output);
            }
         }
      }

      public virtual void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
      {
         nsType.Type type;
         // The field GUID that _Serialize writes first is not read here. For complex value types a
         // 16-byte ObjectID is read and selects the type from the repository; otherwise the
         // declared field type deserializes directly.
         if (_FieldType.IsComplexValueType())
         {
            ObjectID InstanceType = new ObjectID(input.ReadBytes(16));
            type = ((IObjectAccess)_Repository).TryGet<nsType.Type>(InstanceType);
         }
         else
         {
            type = _FieldType;
         }

         type._Deserialize(context, input, target);
      }

      public virtual void _Export(IExportContext context, IPropertyBase prop)
      {
         if (prop != null)
         {
            // Writes an XML comment with the field name, then a Field element carrying the field
            // GUID, with the field type writing the element content.
            context.Writer.WriteComment(Name);
            context.Writer.WriteStartElement("Field"); // <Field>
            context.Writer.WriteAttributeString("ID", _FieldID.ToString()); // ID=GUID
            _FieldType._Export(context, prop);
            context.Writer.WriteEndElement(); // </Field>
         }
         else
         {
            // A null property is reported both as an XML comment in the output and in the log; no
            // Field element is written then.
            String err = "Unable to Export : " + Name + "  Property undefined.";
            context.Writer.WriteComment("ERROR: " + err);
            Log.Error(err);
         }
      }

      public virtual void _ExportExternalReferences(IExportContext context, IPropertyBase prop)
      {
         if (prop != null)
         {
            context.Writer.WriteComment(Name);
            context.Writer.WriteStartElement("Field"); // <Field>
            context.Writer.WriteAttributeString("ID", _FieldID.ToString()); // ID=GUID
            _FieldType._ExportExternalReferences(context, prop);
            context.Writer.WriteEndElement(); // </Field>
         }
         else
         {
            String err = "Unable to Export : " + Name + "  Property undefined.";
            context.Writer.WriteComment("ERROR: " + err);
            Log.Error(err);
         }
      }

      /// <summary>
      /// The view export identifies the field by a Name attribute instead of its GUID and writes no
      /// preceding comment.
      /// </summary>
      public virtual void _ExportView(IExportContext context, IPropertyBase prop)
      {
         if (prop != null)
         {
            context.Writer.WriteStartElement("Field"); // <Field>
            context.Writer.WriteAttributeString("Name", Name); // Name=Feldname
            _FieldType._ExportView(context, prop);
            context.Writer.WriteEndElement(); // </Field>
         }
         else
         {
            String err = "Unable to Export : " + Name + "  Property undefined.";
            context.Writer.WriteComment("ERROR: " + err);
            Log.Error(err);
         }
      }

      /// <summary>
      /// Field imported.
      /// </summary>
      /// <param name="target"></param>
      /// <param name="context"></param>
      /// <returns></returns>
      public virtual Boolean _Import(IPropertyBase target, ImportContext context)
      {
         // Import, remote import and the MDB and OA import variants all forward to the field type;
         // subclasses such as the group field override some of them.
         return _FieldType._Import(target, context);
      }

      public virtual Boolean _RemoteImport(ImportContext context, Modification.Detail detailHead, Modification.Detail detail)
      {
         return _FieldType._RemoteImport(context, detailHead, detail);
      }

      /// <summary>
      /// Importiert den MDBField Eintrag in das Property.
      /// </summary>
      /// <param name="target"></param>
      /// <param name="mdbfieldname"></param>
      /// <param name="context"></param>
      /// <returns></returns>
      public virtual Boolean _ImportMDB(IPropertyBase target, String mdbfieldname, ImportMDBContext context)
      {
         return _FieldType._ImportMDB(target, mdbfieldname, context);
      }

      public virtual Boolean _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
      {
         return _FieldType._ImportOA(target, context, followers);
      }

      public virtual Boolean _ImportOAextended(IPropertyBase target, ImportOAContext context, object fieldDefinition, HashSet<ImportOAContext.ImportSymbol> followers)
      {
         return _FieldType._ImportOAextended(target, context, fieldDefinition, followers);
      }

      public virtual IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
      {
         // Copying forwards to the field type; the ACL, creation date, group and class fields
         // override this to set or skip the value instead.
         return _FieldType._LocalCopy(context, source, dstRepository, target);
      }

      public virtual void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Modification.Detail detailHead, Modification.Detail detail)
      {
         _FieldType._RemoteCopy(context, source, detailHead, detail);
      }

      public virtual CodeBase GenerateCode(CodeBase subject, List<CodeBase> parameter)
      {
         // Code generation yields a Field node that refers to this field definition, applied to
         // the given subject.
         return new VELNENEX.Core.Expression.Code.Field(subject, this);
      }

      /// <summary>
      /// Modellfeld für FieldID.
      /// </summary>
      public static ComplexField _field_FieldID
      {
         // Static descriptor of the FieldID meta-field, assigned from outside through this setter;
         // the same pattern repeats for Name, DataType, Expression and Init.
         get { return _m_field_FieldID; }
         set { _m_field_FieldID = value; }
      }

      /// <summary>
      /// Hier wird das FieldID des FieldField abgelegt.
      /// </summary>
      public static readonly Guid _fieldID_FieldID = new Guid("B7A46FFE-5B45-4717-9254-4D80A8421622");

      public virtual IValueProperty<Guid> _prop_FieldID
      {
         get
         {
            // The backing property is created on first access from the matching static field ID
            // and then kept; the Name, DataType, Expression and Init accessors follow the same
            // lazy pattern.
            if (_m_prop_FieldID == null)
               _CreateProperty(_fieldID_FieldID, ref _m_prop_FieldID);
            return _m_prop_FieldID;
         }
         set
         {
            _m_prop_FieldID = value;
         }
      }
      public Guid FieldID
      {
         // FieldID and _FieldID both read through _prop_FieldID, so the first read of either
         // creates the backing property.
         get { return _prop_FieldID.Value; }
         set { _prop_FieldID.Value = value; }
      }

      /// <summary>
      /// Modellfeld für Name.
      /// </summary>
      public static ComplexField _field_Name
      {
         get { return _m_field_Name; }
         set { _m_field_Name = value; }
      }

      /// <summary>
      /// Hier wird das FieldID des Name abgelegt.
      /// </summary>
      public static readonly Guid _fieldID_Name = new Guid("0AC0AC0A-C0AC-F1ED-0113-000000000001");

      public virtual IValueProperty<string> _prop_Name
      {
         get
         {
            if (_m_prop_Name == null)
               _CreateProperty(_fieldID_Name, ref _m_prop_Name);
            return _m_prop_Name;
         }
         set
         {
            _m_prop_Name = value;
         }
      }
      public String Name
      {
         get { return _prop_Name.Value; }
         set { _prop_Name.Value = value; }
      }

      /// <summary>
      /// Modellfeld für DataType.
      /// </summary>
      public static ComplexField _field_DataType
      {
         get { return _m_field_DataType; }
         set { _m_field_DataType = value; }
      }

      /// <summary>
      /// Hier wird das FieldID des DataType abgelegt.
      /// </summary>
      public static readonly Guid _fieldID_DataType = new Guid("0AC0AC0A-C0AC-F1ED-0113-000000000002");

      public virtual IValueProperty<ObjectID> _prop_DataType
      {
         get
         {
            if (_m_prop_DataType == null)
               _CreateProperty(_fieldID_DataType, ref _m_prop_DataType);
            return _m_prop_DataType;
         }
         set
         {
            _m_prop_DataType = value;
         }
      }
      public ObjectID DataType
      {
         // Changing DataType does not reset a _FieldType already cached from the previous value.
         get { return _prop_DataType.Value; }
         set { _prop_DataType.Value = value; }
      }

      /// <summary>
      /// Modellfeld für Expression.
      /// </summary>
      public static ComplexField _field_Expression
      {
         get { return _m_field_Expression; }
         set { _m_field_Expression = value; }
      }

      /// <summary>
      /// Hier wird das FieldID des Expression abgelegt.
      /// </summary>
      public static readonly Guid _fieldID_Expression = new Guid("0AC0AC0A-C0AC-F1ED-0113-000000000003");

      public virtual IValueProperty<string> _prop_Expression
      {
         get
         {
            if (_m_prop_Expression == null)
               _CreateProperty(_fieldID_Expression, ref _m_prop_Expression);
            return _m_prop_Expression;
         }
         set
         {
            _m_prop_Expression = value;
         }
      }
      public String Expression
      {
         // Read by _GetVirtualValues only when the scope has no cached entry for this field yet
         // and its override has no non-empty expression.
         get { return _prop_Expression.Value; }
         set { _prop_Expression.Value = value; }
      }

      /// <summary>
      /// Modellfeld für Init.
      /// </summary>
      public static ComplexField _field_Init
      {
         get { return _m_field_Init; }
         set { _m_field_Init = value; }
      }

      /// <summary>
      /// Hier wird das FieldID des Init abgelegt.
      /// </summary>
      public static readonly Guid _fieldID_Init = new Guid("0AC0AC0A-C0AC-F1ED-0113-000000000004");

      public virtual IValueProperty<string> _prop_Init
      {
         get
         {
            if (_m_prop_Init == null)
               _CreateProperty(_fieldID_Init, ref _m_prop_Init);
            return _m_prop_Init;
         }
         set
         {
            _m_prop_Init = value;
         }
      }
      public String Init
      {
         // Used as init text only when the scope's override has none; once a scope has cached its
         // entry, changes here no longer reach that scope.
         get { return _prop_Init.Value; }
         set { _prop_Init.Value = value; }
      }

      /// <summary>
      /// Get name of this Description.
      /// </summary>
      public String GetName(IRepository repository)
      {
         String result = Name;
         return (result);
      }

      // WICHTIG: Nicht dirty setzen!
      // Sonst wird die Projektdefinition angepasst und wird nicht mehr mit den Standard-Definitionen übereinstimmen (TIMT-656).
      // internal sollte außerhalb der Lib nicht maniplulierbar sein, dachten wir. Aber das ist notwendig. 
      // für TIMT-656 muss der FieldType angepasst werden.
      // nichts an der Lib kaputt machen, ist wirklich nur für diese eine Hotfix!
      protected nsType.Type m_FieldType;
      /// <summary>
      /// Cache for _UnderlyingFieldType, filled on first read from the resolved field type.
      /// </summary>
      protected Type m_UnderlyingFieldType;
      /// <summary>
      /// Cache for _UnderlyingFieldValueType; it has no setter and is not reset when the other
      /// caches change.
      /// </summary>
      protected Type _m_UnderlyingFieldValueType;
      /// <summary>
      /// Reflection result for _PropertyInfo; the flag below marks it as looked up even when the
      /// result is null.
      /// </summary>
      private System.Reflection.PropertyInfo m_PropertyInfo;
      private bool m_PropertyInfoHasValue = false;
      /// <summary>
      /// Static descriptors of the meta-fields, exposed through the public _field_ properties.
      /// </summary>
      internal static ComplexField _m_field_FieldID;
      /// <summary>
      /// Lazily created backing properties behind the _prop_ accessors; each stays null until its
      /// accessor is first read or a value is assigned.
      /// </summary>
      private IValueProperty<Guid> _m_prop_FieldID;
      internal static ComplexField _m_field_Name;
      private IValueProperty<string> _m_prop_Name;
      internal static ComplexField _m_field_DataType;
      private IValueProperty<ObjectID> _m_prop_DataType;
      internal static ComplexField _m_field_Expression;
      private IValueProperty<string> _m_prop_Expression;
      internal static ComplexField _m_field_Init;
      private IValueProperty<string> _m_prop_Init;
   }
}
