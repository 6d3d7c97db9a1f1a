/*
 * Describes the data type of a property and maps it to a CLR type. It creates typed property
 * instances and supplies base behaviour for serialization, import, export, copying and traversal,
 * which value types override. The CLR type comes from the constructor or is loaded lazily by
 * reflection from AssemblyName and PrebuiltType, with two fixed fallback assemblies. Functions
 * live in a container property and are indexed by name on first use; _SearchFunction picks the
 * overload whose parameter count is closest to the call. AddIntrinsic appends to that container
 * and clears the index so it is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELNENEX.Core.Expression.Code;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Xml.Serialization;
using log4net;

namespace VELNENEX.Core.Types
{
    /// <summary>
    /// Der Type ist Architektur-Objekt-Charakteristik-Element zur Definition des konkreten Datentypen der einem Property zugeordnet ist.
    /// Der Type verfügt über eine Liste der Funktionen, die aufgerufen werden können.
    /// </summary>
    public class Type : Object, IPropertyFactory, IForceGroupLeader, IPersistent
    {
        public const ushort SerializeVersion = 3;
        /// <summary>
        /// Ist nicht nullptr, wenn ein "konkreter Wert-Typ" definiert werden soll.
        /// </summary>
        protected System.Type _m_UnderlyingType = null;
        /// <summary>
        /// Name-to-overloads index over Functions; null means it is built on the next _Functions
        /// read.
        /// </summary>
        private Dictionary<string, List<FunctionBase>> _m_Functions = null;

        internal static ComplexField _m_field_AssemblyName;
        private IValueProperty<string> _m_prop_AssemblyName;
        internal static ComplexField _m_field_PrebuiltType;
        private IValueProperty<string> _m_prop_PrebuiltType;
        internal static ComplexField _m_field_Functions;
        private IContainerValueProperty<FunctionBase> _m_prop_Functions;

        /// <summary>
        /// Field IDs that the lazy property getters pass to _CreateProperty to bind AssemblyName,
        /// PrebuiltType and Functions.
        /// </summary>
        public static readonly Guid _fieldID_AssemblyName = new Guid("0AC0AC0A-C0AC-F1ED-0103-000000000001");
        public static readonly Guid _fieldID_PrebuiltType = new Guid("0AC0AC0A-C0AC-F1ED-0103-000000000002");
        public static readonly Guid _fieldID_Functions = new Guid("0AC0AC0A-C0AC-F1ED-0100-000000000004");

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Number formats for US, German and the current culture. The last one is captured once
        /// when the class is initialized, so later culture changes do not affect it.
        /// </summary>
        public static System.Globalization.NumberFormatInfo nfi_us = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
        public static System.Globalization.NumberFormatInfo nfi_de = new System.Globalization.CultureInfo("de-DE", false).NumberFormat;
        public static System.Globalization.NumberFormatInfo nfi_sys = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name, false).NumberFormat;
        #region konstruktoren...
        internal Type()
        {

        }
        public Type(IComplexProperty parent)
            : base(parent)
        {
        }
        public Type(IComplexProperty parent, System.Type underlyingType)
            : this(parent)
        {
            // Going through the property setter stores the type directly, so the lazy reflection
            // load in the getter never runs for this instance.
            _UnderlyingType = underlyingType;
        }
        #endregion
        #region compiler ...
        /// <summary>
        /// The base type compiles nothing and yields null.
        /// </summary>
        public virtual System.Type Compile() { return null; }
        #endregion
        #region class- und underlyingtype....
        /// <summary>
        /// Achtung bei PrebuiltTypes muß der Type immer aus der ENTRY-Assembly geladen werden.
        /// </summary>
        public virtual System.Type _UnderlyingType
        {
            get
            {
                // A failed or rejected load leaves the field null, so every later get tries again
                // and logs again.
                if (_m_UnderlyingType == null)
                {
                    if (!string.IsNullOrEmpty(this.AssemblyName))
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("   Loading Type: {0}  from Assembly: {1} ", this.Name, AssemblyName));
                        Assembly asm = null;
                        try
                        {
                            System.Type inferedType = null;
                            // Assemblies are looked up next to the entry assembly's file, not in
                            // the working directory.
                            string dirPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar.ToString();
                            string asmFullName = dirPath + AssemblyName;
                            try
                            {
                                asm = System.Reflection.Assembly.LoadFrom(asmFullName);
                                // throwOnError true makes a missing type raise and so move on to
                                // the fallback assemblies.
                                inferedType = asm.GetType(this.PrebuiltType, true);//Achtung hier muß die velneNex.CoreDLL-Assembly explizit angegeben werden, weil es diesen Type ja in der Entry-Assembly mehrfach gibt.
                                // Open generic types are closed over System.Drawing.Color, so a
                                // type Foo`1 becomes Foo<Color>. This happens only on the first
                                // attempt, not for types found in the fallbacks.
                                if (inferedType.ContainsGenericParameters)
                                {
                                    inferedType = inferedType.MakeGenericType(new System.Type[] { typeof(System.Drawing.Color) });
                                }
                            }
                            catch (Exception)
                            {
                                // Fallback chain: AssemblyName first, then VELNENEX.Forms.dll, then
                                // VELNENEX.Reports.dll. An exception from the last one reaches the
                                // outer catch, which only logs it.
                                try
                                {
                                    Log.ErrorFormat("DLL   : Error loading {0} from {1} trying VELNENEX.Forms.dll", this.PrebuiltType, asmFullName);
                                    asmFullName = dirPath + "VELNENEX.Forms.dll";
                                    asm = System.Reflection.Assembly.LoadFrom(asmFullName);

                                    inferedType = asm.GetType(this.PrebuiltType, true);
                                }
                                catch (Exception)
                                {
                                    Log.ErrorFormat("DLL   : Error loading {0} from {1} trying VELNENEX.Reports.dll", this.PrebuiltType, asmFullName);
                                    asmFullName = dirPath + "VELNENEX.Reports.dll";
                                    asm = System.Reflection.Assembly.LoadFrom(asmFullName);
                                    inferedType = asm.GetType(this.PrebuiltType, true);
                                }
                            }

                            if (inferedType != null)
                            {
                                Application application = this._Application;
                                if (application != null)
                                {
                                    // With an application present, a type it does not accept is
                                    // discarded. With no application, any loaded type is kept.
                                    if (!application.UsesImplementation(inferedType))
                                    {
                                        inferedType = null;
                                    }
                                }
                            }
                            // Caching through the setter stops later reads from reloading; a null
                            // here keeps the retry behaviour.
                            _UnderlyingType = inferedType;
                        }
                        catch (Exception e)
                        {
                            Log.ErrorFormat("loading Type: {0} ({1}) from Assembly: {2} -- {3}", this.Name, this.PrebuiltType, AssemblyName, e.Message);
                        }
                    }
                }
                return _m_UnderlyingType;
            }
            set
            {
                _m_UnderlyingType = value;
            }
        }

        /// <summary>
        /// Derzeit unverändert.
        /// </summary>
        public virtual System.Type _UnderlyingValueType
        {
            get
            {
                // In the base type the value type is the same as the underlying type; overrides
                // can separate them.
                return this._UnderlyingType;
            }
            set
            {
                _UnderlyingType = value;
            }
        }

        /// <summary>
        /// Closes the generic property class over the value type and the parent index type, then
        /// calls its constructor with (this, parent, parentIndex, initExpression, expression). For
        /// example, SourceProperty&lt;,&gt; with uint and int becomes
        /// SourceProperty&lt;uint,int&gt;. For reference types deriving from ComplexValue, it also
        /// creates a value object bound to the new property and stores it through the _Value
        /// property by reflection.
        /// </summary>
        public IPropertyBase _CreateProperty(System.Type propType, System.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            propType = propType.MakeGenericType(valueType, parentIndexType);
            IPropertyBase prop = (IPropertyBase)Activator.CreateInstance(propType, this, parent, parentIndex, initExpression, expression);
            if (!valueType.IsValueType && valueType.IsSubclassOf(typeof(ComplexValue)))
            {
                ComplexValue vals = (ComplexValue)Activator.CreateInstance(valueType, prop);
                PropertyInfo pvals = propType.GetProperty("_Value");
                pvals.SetValue(prop, vals, null);
            }
            return prop;
        }
        public virtual IPropertyBase _CreateSourceProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            // Without an expression the property is a SourceProperty, with one a TargetProperty.
            // The value type comes from _UnderlyingValueType, not from the valueType argument.
            var ret = expression == null ? _CreateProperty(typeof(SourceProperty<,>), this._UnderlyingValueType, parent, parentIndexType, parentIndex, initExpression, expression) :
                    _CreateProperty(typeof(TargetProperty<,>), this._UnderlyingValueType, parent, parentIndexType, parentIndex, initExpression, expression);
            return ret;
        }
        public virtual IPropertyBase _CreateBabblingProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            // Same choice as _CreateSourceProperty: BabblingProperty without an expression,
            // GossipProperty with one.
            var ret = expression == null ? _CreateProperty(typeof(BabblingProperty<,>), this._UnderlyingValueType, parent, parentIndexType, parentIndex, initExpression, expression) :
                    _CreateProperty(typeof(GossipProperty<,>), this._UnderlyingValueType, parent, parentIndexType, parentIndex, initExpression, expression);
            return ret;
        }
        public virtual IPropertyBase _CreateProxyProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            // Proxies use _UnderlyingType rather than _UnderlyingValueType and get no initial
            // value or expression.
            var ret = _CreateProperty(typeof(ProxyProperty<,>), _UnderlyingType, parent, parentIndexType, parentIndex, null, null);
            return ret;
        }
        public virtual IPropertyBase _DelegateCreateProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            // Creation is handed to the parent's repository, which must implement
            // IPropertyDirector. A null parent or repository raises an exception.
            IRepository repository = parent != null ? parent._Repository : null;
            if (repository != null)
                return ((IPropertyDirector)repository)._DirectPropertyCreation(this, valueType, parent, parentIndexType, parentIndex);
            else
                throw new Exception("ERROR (Type._DelegateCreateProperty) Unable to create Property ! No Repository available.");
        }
        public virtual void _DelegateCreateProperty<T>(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop) where T : class, IPropertyBase
        {
            // Same delegation, but the created property is returned through prop; false is passed
            // as the extra flag.
            IRepository repository = parent != null ? parent._Repository : null;
            if (repository != null)
                ((IPropertyDirector)repository)._DirectPropertyCreation(this, false, valueType, parent, parentIndexType, parentIndex, ref prop);
            else
                throw new Exception("ERROR (Type._DelegateCreateProperty) Unable to create Property ! No Repository available.");
        }
        public virtual IPropertyBase _DelegateCreateProperty(IDependenceTarget target, Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            // Here the repository is taken from the target, while the parent is still passed on
            // for placing the property.
            IRepository repository = target != null ? (target as IPropertyBase)._Repository : null;
            if (repository != null)
            {
                IPropertyBase x = null;
                ((IPropertyDirector)repository)._DirectPropertyCreation(this, false, valueType, parent, parentIndexType, parentIndex, ref x);
                return x;
            }
            else
                throw new Exception("ERROR (Type._DelegateCreateProperty) Unable to create Property ! No Repository available.");
        }
        #endregion

        #region kategorisieren ....
        /// <summary>
        /// string
        /// </summary>
        public virtual bool IsString()
        {
            return false;
        }

        /// <summary>
        /// complextype and valuetype matter not 
        /// </summary>
        public virtual bool IsComplexType()
        {
            return false;
        }
        /// <summary>
        /// ist es eine Instanz die Piblic-Properties mit Eigenverantwortung erhalten darf?
        /// </summary>
        public virtual bool IsObjectType()
        {
            return false;
        }
        public virtual bool IsComplexValueType()
        {
            // A complex value type is a complex type that is not an object type; the base answers
            // false for both.
            return (IsComplexType() && !IsObjectType());
        }
        public virtual bool IsType()
        {
            // Every Type answers true; the other category tests default to false for overrides to
            // change.
            return true;
        }
        /// <summary>
        /// ist es ein Objekt ?
        /// </summary>
        public virtual bool IsClass()
        {
            return false;
        }
        /// <summary>
        /// ist es ein Container ?
        /// </summary>
        public virtual bool IsContainer()
        {
            return false;
        }
        public virtual bool IsEnum()
        {
            return false;
        }
        /// <summary>
        /// ist es ein Wert ?
        /// </summary>
        public virtual bool IsPrimitive()
        {
            return false;
        }
        public virtual bool IsDictionary()
        {
            return false;
        }
        #endregion

        #region Emitting ....
        public virtual byte[] _ToArray(IPropertyBase prop)
        {
            // Serializes the property into memory through _Serialize. Since the base _Serialize
            // writes nothing, the base result is an empty array.
            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            SerializationContext context = new SerializationContext(true);
            _Serialize(context, prop, writer);
            // Flushing before ToArray ensures every byte the writer produced is in the stream.
            writer.Flush();
            return output.ToArray();
        }

        /// <summary> bytes of a plain value; types that store values override it </summary>
        public virtual byte[] _ToByteArray(object value)
        {
            return null;
        }

        #endregion
        #region testing ....
        public virtual bool IsEmpty(IPropertyBase prop)
        { return false; }
        #endregion
        #region conversions ....
        public virtual string _ToString(IPropertyBase prop)
        { return prop.ToString(); }
        public virtual string _ToString(IPropertyBase prop, string format, bool blankwhenzero)
        { return _ToString(prop); }
        #endregion
        #region Exportieren...

        public virtual void _Export(IExportContext context, IPropertyBase prop)
        {
            // The base export writes the property's ToString value; external references are
            // exported the same way.
            context.Writer.WriteValue(prop.ToString());
        }

        public virtual void _ExportExternalReferences(IExportContext context, IPropertyBase prop)
        {
            context.Writer.WriteValue(prop.ToString());
        }

        public virtual void _ExportView(IExportContext context, IPropertyBase prop)
        {
            _Export(context, prop);
        }

        public virtual void _ExportCSV(ExportCSVContext context, IPropertyBase prop)
        {
            // Each value is followed by ';', so the last field of a line also ends with a
            // separator.
            context.Writer.Write(prop.ToString());
            context.Writer.Write(";");
        }


        #endregion
        #region Importieren...
        /// <summary>
        /// Schreibt den im XML-Reader stehenden Wert in target.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="context"></param>
        /// <returns>nächstes Element im Parent</returns>
        public virtual bool _Import(IPropertyBase target, ImportContext context)
        {
            Log.ErrorFormat("*** _Import not implemented for {0}", GetType().Name);
            // Advances the reader one node so the caller can continue past the unhandled value;
            // Read returns false at end of input.
            return context.Reader.Read();
        }
        public virtual bool _RemoteImport(ImportContext context, VELNENEX.Core.Modification.Detail detailHead, VELNENEX.Core.Modification.Detail detail)
        {
            Log.ErrorFormat("*** _RemoteImport not implemented for {0}", GetType().Name);
            return context.Reader.Read();
        }

        public virtual bool _ImportMDB(IPropertyBase target, string mdbfieldname, ImportMDBContext context)
        {
            Log.ErrorFormat("*** _DBRead not implemented for {0} field {1}", GetType().Name, mdbfieldname);
            // Reports failure without consuming input, as do both OA import variants below.
            return false;
        }
        public virtual bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<VELNENEX.Core.ImportOAContext.ImportSymbol> followers)
        {
            Log.ErrorFormat("*** _Import OA not implemented for {0} field {1} at {2}", GetType().Name, context.CurrentFieldName, context.LineCount);
            return false;
        }
        public virtual bool _ImportOAextended(IPropertyBase target, ImportOAContext context, object fieldDefinition, HashSet<VELNENEX.Core.ImportOAContext.ImportSymbol> followers)
        {
            Log.ErrorFormat("*** _Import OA extended  not implemented for {0} field {1} at {2}", GetType().Name, context.CurrentFieldName, context.LineCount);
            return false;
        }
        #endregion
        #region Analysing ...
        /// <summary>
        /// The base analysis does nothing, so types without children add nothing to the context.
        /// </summary>
        public virtual void _Analyse(AnalyseContext context, IPropertyBase prop, AnalyseObject myParent)
        {

        }
        #endregion
        #region Reorganisation ....
        public virtual void _Reorganize(ReorganisationContext context, IPropertyBase prop)
        {
            Log.ErrorFormat("*** _Reorganize not implemented for {0}", GetType().Name);
        }
        #endregion
        #region Serialization / Deserialization / Cloning....
        public virtual void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
        {
            // Writes nothing, so a type without an override contributes no bytes to the stream.
            Log.ErrorFormat("*** _Serialize not implemented for {0}", GetType().Name);
        }

        public virtual void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            Log.WarnFormat(" _Deserialize not implemented for {0}", GetType().Name);
        }

        public virtual IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
        {
            Log.WarnFormat(" _LocalCopy not implemented for {0}", GetType().Name);
            // Returns null after logging; overrides copy into target.
            return null;
        }

        /// <summary>
        /// Records the whole value as one ValueChanged modification on the destination repository,
        /// which is cast to IPropertyBase. The detail argument is not consulted.
        /// </summary>
        public virtual void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, VELNENEX.Core.Modification.Detail detailHead, VELNENEX.Core.Modification.Detail detail)
        {
            ((IPropertyBase)context.DstRepository).PushModification(new VELNENEX.Core.Modification.ValueChanged(detailHead, source));
        }

        #endregion
        #region Traversing ....


        public delegate void _TraverseObjectHandler<TContextType>(TContextType context, Object current) where TContextType : TraverseContext;
        public delegate bool _DescendTestField<TContextType>(TContextType context, IComplexProperty current, ComplexField field) where TContextType : TraverseContext;
        /// <summary>
        /// Context.DescendTest matches this signature and is passed as this callback by Identify.
        /// </summary>
        public delegate bool _DescendTestHandler<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext;
        public delegate TReturnType _TraverseHandler<TReturnType, TContextType>(TContextType context, IPropertyBase prop) where TContextType : TraverseContext;

        public virtual TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>(TContextType context, IPropertyBase prop, _TraverseObjectHandler<TContextType> objectHandler, _DescendTestHandler<TContextType> descendTest, _DescendTestField<TContextType> descendFieldTest, _TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2) where TContextType : TraverseContext
        {
            // The base treats the property as a leaf: only handler runs, nothing is descended
            // into, and default is returned when handler is null.
            return handler != null ? handler(context, prop) : default(TReturnType);
        }

        public virtual TReturnType _Traverse<TReturnType, TContextType, TP1>(TContextType context, IPropertyBase prop, _TraverseObjectHandler<TContextType> objectHandler, _DescendTestHandler<TContextType> descendTest, _DescendTestField<TContextType> descendFieldTest, _TraverseHandler<TReturnType, TContextType> handler, TP1 P1) where TContextType : TraverseContext
        {
            // The shorter overloads fill the missing extra arguments with null and dispatch to the
            // four-argument form, which overrides replace.
            return _Traverse<TReturnType, TContextType, TP1, object>(context, prop, objectHandler, descendTest, descendFieldTest, handler, P1, null);
        }
        public virtual TReturnType _Traverse<TReturnType, TContextType>(TContextType context, IPropertyBase prop, _TraverseObjectHandler<TContextType> objectHandler, _DescendTestHandler<TContextType> descendTest, _DescendTestField<TContextType> descendFieldTest, _TraverseHandler<TReturnType, TContextType> handler) where TContextType : TraverseContext
        {
            return _Traverse<TReturnType, TContextType, object, object>(context, prop, objectHandler, descendTest, descendFieldTest, handler, null, null);
        }

        public void AddIntrinsic(string name, ObjectID resultType, params object[] parameters)
        {
            // Clearing the index makes the next _Functions read rebuild it with the new intrinsic
            // included.
            _Functions = null;
            ((IContainerBase)Functions).Extend(VELNENEX.Core.Standard.IntrinsicTypeID);
            // Extend appends, so the new intrinsic is the container's last element.
            var intrinsic = this.Functions[this.Functions.Count - 1] as Intrinsic;
            intrinsic.Name = name;
            intrinsic.ResultType = resultType;
            // Parameters come in pairs of name and type ID. For example, ("x", idA, "y", idB) adds
            // two parameters in that order; the loop steps i inside the body.
            for (int i = 0; i < parameters.Length;)
            {
                ((IContainerBase)intrinsic.Parameter).Extend(Standard.ParameterTypeID);
                Parameter p = intrinsic.Parameter[intrinsic.Parameter.Count - 1];
                p.Name = (string)parameters[i++];
                p.Type = (ObjectID)parameters[i++];
            }
        }
        #endregion
        #region functions

        public Dictionary<string, List<FunctionBase>> _Functions
        {
            get
            {
                if (_m_Functions == null)
                {
                    // Built once from the container. Overloads sharing a name go into one list in
                    // container order, and positions that are not function values are logged with
                    // a 1-based index and skipped.
                    _m_Functions = new Dictionary<string, List<FunctionBase>>(Functions.Count);
                    for (int i = 0; i < Functions.Count; i++)
                    {
                        var p = Functions.Property(i) as IValueProperty<VELNENEX.Core.Types.FunctionBase>;
                        if (p != null)
                        {
                            List<FunctionBase> functions;
                            if (!_m_Functions.TryGetValue(p.Value.Name, out functions))
                            {
                                functions = new List<FunctionBase>(1);
                                _m_Functions.Add(p.Value.Name, functions);
                            }
                            functions.Add(p.Value);
                        }
                        else
                            Log.ErrorFormat(" ({0}._Functions) Missing Function-Definition at position: {1}", Name, i + 1);
                    }
                }
                return _m_Functions;
            }
            internal set
            {
                _m_Functions = value;
            }
        }
        public int _CompareParameter(IContainerValueProperty<Parameter> parameter, List<CodeBase> candidates)
        {
            // The distance is the absolute difference of parameter counts, or the declared count
            // when no call arguments are given. Declaring 3 and calling with 1 gives 2.
            int compare = candidates != null ? Math.Abs(candidates.Count - parameter._Value.Count) : parameter._Value.Count;
            return compare;
        }
        public int _SearchFunction(string name, List<CodeBase> parameter, out FunctionBase func)
        {
            func = null;
            // int.MaxValue with func null means no function of that name exists.
            int result = int.MaxValue;
            List<FunctionBase> functions;
            if (_Functions.TryGetValue(name, out functions))
            {
                foreach (var f in functions)
                {
                    int compare = _CompareParameter(f.Parameter, parameter);
                    // Strict less-than keeps the first of equally close overloads: for a call with
                    // 2 arguments, overloads with 1 and 3 parameters both score 1 and the first
                    // wins. A score of 0 stops the search.
                    if (compare < result)
                    {
                        result = compare;
                        func = f;
                        if (result == 0)
                            break;
                    }
                }
            }
            return result;
        }
        #endregion
        #region Subsystem

        public string _CSNamespace()
        {
            StringBuilder builder = new StringBuilder();
            string name = PrebuiltType;
            if (string.IsNullOrEmpty(name))
                name = "VELNENEX." + _FullPath('.').Replace(" ", "");
            var splits = name.Split(new char[] { '.' });
            if (splits != null && splits.Length > 0)
            {
                // Keeps all segments except the last, so "VELNENEX.A.MyType" gives "VELNENEX.A"; a
                // name without a dot gives "".
                for (int i = 0; i <= splits.Length - 2; i++)
                {
                    if (builder.Length > 0)
                        builder.Append('.');
                    builder.Append(splits[i]);
                }
            }
            return builder.ToString();
        }
        public string _CSFullName()
        {
            // The same name is produced by _CSName(); both return PrebuiltType when it is set.
            string name = PrebuiltType;
            if (string.IsNullOrEmpty(name))
                name = "VELNENEX." + _FullPath('.').Replace(" ", "");
            return name;
        }

        public string _CSName()
        {
            string name = PrebuiltType;
            if (string.IsNullOrEmpty(name))
                name = "VELNENEX." + _FullPath('.').Replace(" ", "");
            return name;
        }
        public string _CSName(string actualNamespace)
        {
            string val = _CSFullName();
            // Strips the namespace and the dot after it: "VELNENEX.A.MyType" with "VELNENEX.A"
            // gives "MyType".
            if (val.StartsWith(actualNamespace))
                val = val.Substring(actualNamespace.Length + 1);
            return val;
        }
        #endregion
        #region properties

        /// <summary>
        /// Field descriptors are static and shared by every Type instance.
        /// </summary>
        public static ComplexField _field_AssemblyName
        {
            get { return _m_field_AssemblyName; }
            set { _m_field_AssemblyName = value; }
        }
        public virtual IValueProperty<string> _prop_AssemblyName
        {
            get
            {
                // The property object is created on first access from its field ID and then
                // cached; AssemblyName reads and writes its Value.
                if (_m_prop_AssemblyName == null)
                    this._CreateProperty<IValueProperty<string>>(_fieldID_AssemblyName, ref _m_prop_AssemblyName);
                return _m_prop_AssemblyName;
            }
            set { _m_prop_AssemblyName = value; }
        }
        public string AssemblyName
        {
            get { return _prop_AssemblyName.Value; }
            set { _prop_AssemblyName.Value = value; }
        }

        public static ComplexField _field_PrebuiltType
        {
            get { return _m_field_PrebuiltType; }
            set { _m_field_PrebuiltType = value; }
        }
        public virtual IValueProperty<string> _prop_PrebuiltType
        {
            get
            {
                // Same lazy creation as _prop_AssemblyName, bound to the PrebuiltType field ID.
                if (_m_prop_PrebuiltType == null)
                    this._CreateProperty<IValueProperty<string>>(_fieldID_PrebuiltType, ref _m_prop_PrebuiltType);
                return _m_prop_PrebuiltType;
            }
            set { _m_prop_PrebuiltType = value; }
        }
        public string PrebuiltType
        {
            get { return _prop_PrebuiltType.Value; }
            set { _prop_PrebuiltType.Value = value; }
        }

        public static ComplexField _field_Functions
        {
            get { return _m_field_Functions; }
            set { _m_field_Functions = value; }
        }
        public virtual IContainerValueProperty<FunctionBase> _prop_Functions
        {
            get
            {
                // Same lazy creation for the function container; _Functions indexes what this
                // returns.
                if (_m_prop_Functions == null)
                    this._CreateProperty<IContainerValueProperty<FunctionBase>>(_fieldID_Functions, ref _m_prop_Functions);
                return _m_prop_Functions;
            }
            set { _m_prop_Functions = value; }
        }
        public IContainerValueProperty<FunctionBase> Functions
        {
            get { return _prop_Functions; }
            set { _prop_Functions = value; }
        }
        #endregion
    }
}
