/*
 * Turns a model interface into a runtime CLR interface and into C# source text. Compile() creates
 * a new dynamic assembly and module and hands the module to Compile(ModuleBuilder). That method
 * resolves each Implements entry to a base runtime type, then defines an abstract _prop_ wrapper
 * property and a plain value property for each field before creating the type. _UnderlyingType
 * runs this compile lazily when the base class supplies no type. _ExportCS opens the target file,
 * and _ExportToFile writes the namespace, the interface header with its resolved bases, a class-ID
 * constant and one region per field, using a container property type for container fields.
 */
using log4net;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Reflection.Emit;

using Tools;
using Tools.General;
using VELNENEX.Core.Types;


namespace VELNENEX.Core.Types
{
  /// <summary>
  /// Model interface that can be emitted as a runtime CLR interface or written out as C# source.
  /// </summary>
  public class Interface : Type
  {
    public static readonly ObjectID _ClassID = new ObjectID("89bb6add-5cc5-4cd0-a049-7afb9b3ecebd");
    public static readonly ObjectID _ContainerTypeID = new ObjectID("BB525CF9-C762-47A6-AE72-E2720BEF9351");

    /// <summary>
    /// The type is defined with Name as its full name and no parent, so a Name without dots yields
    /// a type with no namespace. The inheritance array lists only those base interfaces whose
    /// runtime types resolved.
    /// </summary>
    public System.Type Compile(ModuleBuilder moduleBuilder)
    {
        
      // Base interfaces are resolved in the main repository here, while _ExportToFile resolves
      // them in this object's own repository.
      var repo = _Repository.MainRepository;
      System.Type newType = null;

      //
      // Create inheritance array
      //
      var inheritance = new List<System.Type>(0);
      // Base interfaces that cannot be resolved, or that have no runtime type, are skipped
      // silently.
      foreach (var implementsID in Implements)
      {
        var implements = repo.tryGet<Interface>(implementsID);
        if ( implements == null)
          continue;
        // Reading _UnderlyingType may compile the base interface first, recursively; a cycle of
        // Implements would recurse endlessly.
        var _type = implements._UnderlyingType;
        if (_type != null)
          inheritance.Add(_type);
      }

      //
      //  define metyype
      //
      var classBuilder = moduleBuilder.DefineType(Name,
                                                  TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract,
                                                  null, 
                                                  inheritance.ToArray());

      //
      // iterate over fields
      //
      foreach (var localFieldProp in Fields._Value)
      {
        var localField = localFieldProp.Value;

        var csPropretyType = localField._UnderlyingFieldValueType;
        // A field whose value type has no runtime type gets no properties at all in the emitted
        // interface.
        if (csPropretyType == null)
         continue;
        // Every field is wrapped as IValueProperty<T> of its value type, for example
        // IValueProperty<long> for a long field. Container fields get no separate container
        // wrapper here.
        var valuePropType = typeof(IValueProperty<>).MakeGenericType(csPropretyType);

        // Each field gets two abstract properties, the wrapper _prop_Name and the plain value
        // Name, matching the source that _ExportToFile writes.
        var valueProperty = classBuilder.DefineProperty("_prop_"+localField.Name, PropertyAttributes.HasDefault, valuePropType, null);
        // Accessor names follow the CLR get_/set_ convention with SpecialName, so the wrapper
        // getter is named get__prop_Name with two underscores. All accessors are abstract and
        // virtual, as interface members must be.
        var reflectionValuePropertyGetter = classBuilder.DefineMethod
          ("get__prop_"+localField.Name,
           MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.Abstract,
           valuePropType, System.Type.EmptyTypes);
        // The setter returns void, which the null return type gives, and takes the wrapper type as
        // its one argument.
        var reflectionValuePropertySetter = classBuilder.DefineMethod
          ("set__prop_"+localField.Name,
           MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.Abstract,
           null, new System.Type[] { valuePropType });
        valueProperty.SetGetMethod(reflectionValuePropertyGetter);
        valueProperty.SetSetMethod(reflectionValuePropertySetter);

        //
        // Declare the real property
        //
        var textProperty = classBuilder.DefineProperty(localField.Name, PropertyAttributes.HasDefault, csPropretyType, null);
        // The plain property uses the value type itself, so a long field yields get_Name returning
        // long and set_Name taking long.
        var reflectionTextGetter = classBuilder.DefineMethod
          ("get_"+localField.Name,
           MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.Abstract, 
           csPropretyType, System.Type.EmptyTypes);
        var reflectionTextSetter = classBuilder.DefineMethod
          ("set_"+localField.Name,
           MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.Abstract, 
           null, new System.Type[] { csPropretyType });

        textProperty.SetGetMethod(reflectionTextGetter);
        textProperty.SetSetMethod(reflectionTextSetter);
      }

      try
      {
          // CreateType failures are only printed and give null, and the DONE message is printed
          // even then.
          newType = classBuilder.CreateType();
      }
      catch( Exception e )
      {
          System.Console.WriteLine("ERROR: {0}", e.Message);
          newType = null;
      }
      System.Console.WriteLine("INFO:  Compile of Interface {0} DONE", Name);
      return newType;
    }

    /// <summary>
    /// Names the dynamic assembly after _CSNamespace and its module after Name, with a file name
    /// made of the assembly name plus .dll. RunAndSave lets the assembly be both run and saved.
    /// </summary>
    public override System.Type Compile()
    {
      System.Type reflectionType;
      var _assemblyName = _CSNamespace();
      // Need dynamic assembly for C# being accessed from code
      var assemblyName = new AssemblyName(_assemblyName);
      // Every call defines a new dynamic assembly, so each interface compiled this way lives in
      // its own assembly.
      var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave);
      var moduleBuilder = assemblyBuilder.DefineDynamicModule(Name, assemblyName.Name + ".dll");
      
      reflectionType = this.Compile(moduleBuilder);
      return reflectionType;
    }

    public Interface(IComplexProperty parent)
      : base(parent)
    {
    }

    public override void _Initialize()
    {
      base._Initialize();
    }
    
    /// <summary>
    /// Holds the ObjectIDs of base interfaces. Entries that do not resolve to an Interface are
    /// skipped both when compiling and when exporting source.
    /// </summary>
    private IContainerValueProperty<ObjectID> _m_prop_Implements;

    public virtual IContainerValueProperty<ObjectID> _prop_Implements
    {
      get
      {
        if (_m_prop_Implements == null)
          _CreateProperty<IContainerValueProperty<ObjectID>> (_fieldID_Implements, ref _m_prop_Implements);
        return _m_prop_Implements;
      }
      internal set
      {
        _m_prop_Implements = value;
      }
    }
    
    /// <summary>
    /// Property representing the field _Implements
    /// </summary>
    public new IContainerValueProperty<ObjectID> Implements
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
    
    public static readonly Guid _fieldID_Implements = new Guid("7FBA04C5-A540-4A62-AA4D-D39175E0A5E1");
    
    #region Properties
    
    /// <summary>
    /// Each InterfaceField here becomes a wrapper property and a value property, in both the
    /// runtime type and the exported source.
    /// </summary>
    private IContainerValueProperty<InterfaceField> _m_prop_Fields;

    public virtual IContainerValueProperty<InterfaceField> _prop_Fields
    {
      get
      {
        if (_m_prop_Fields == null)
          _CreateProperty<IContainerValueProperty<InterfaceField>> (_fieldID_Fields, ref _m_prop_Fields);
        return _m_prop_Fields;
      }
      set
      {
        _m_prop_Fields = value;
      }
    }
    
    /// <summary>
    /// Property representing the field _Fields
    /// </summary>
    public IContainerValueProperty<InterfaceField> Fields
    {
      get
      {
        return _prop_Fields;
      }
      set
      {
        _prop_Fields = value;
      }
    }
    
    public static readonly Guid _fieldID_Fields = new Guid("38faf080-828c-411a-b9fa-eec8f41a0552");
    
    #endregion

    #region UnderlyingType
    public override System.Type _UnderlyingType
    {
      get
      {
        // The base value is tried first, and Compile runs only when that also gives null. The
        // compiled type is then passed to the _UnderlyingType setter and returned.
        if (_m_UnderlyingType == null)
        {
          var result = base._UnderlyingType;
          if (result == null)
          {
            // Compile may come back here through base interfaces; the second null check keeps any
            // type stored meanwhile instead of overwriting it.
            result = Compile();
            if (_m_UnderlyingType == null)
              _UnderlyingType = result;
          }
          return result;
        }
        else
          return base._UnderlyingType;
      }
    }
    #endregion

    #region cs type
    /// <summary>
    /// Writes one .cs file per interface into the given path. The file is named after Name passed
    /// through FileName.MakeValid, and the generated code uses the namespace from _CSNamespace.
    /// </summary>
    public override void _ExportCS(string outputPath)
    {
        var repo = _Repository;
        var _nameSpace = _CSNamespace();

        // outputPath is concatenated directly, so it must end with a directory separator.
        string workPath = outputPath + (Tools.General.Strings.FileName.MakeValid(Name, true) + ".cs");
        var fileInfo = new FileInfo(workPath);
        var utf8 = new System.Text.UTF8Encoding(true);
        // Existence is read before opening, since opening with Create makes the file exist; the
        // console line then says Replace or Create.
        var exists = fileInfo.Exists;
        // FileMode.Create truncates an existing file; the encoding writes a UTF-8 byte order mark.
        using (var stream = fileInfo.Open(FileMode.Create))
        {
            using (var writer = new StreamWriter(stream, utf8))
            {
                _ExportToFile(writer, _nameSpace);
            }
            // This line runs after the writer is disposed, so the text has been flushed by the
            // time the message appears.
            Console.WriteLine("{2} CS interface : {0} -> {1}", Name, fileInfo.FullName, exists ? "Replace" : "Create");
        }
    }
    public override bool _CanExportCS()
    {
        return true;
    }
    /// <summary>
    /// Writes a namespace block containing the interface header, the _ClassIDString constant, a
    /// _ClassID built from it, two properties per field inside a region, and finally the closing
    /// braces. Nothing is written before the namespace, so the file has no using directives.
    /// </summary>
    public void _ExportToFile(StreamWriter sw, string nameSpace)
    {
        string implements = "";
        foreach (var currentInterfaceID in this.Implements)
        {
            var currentType = _Repository.tryGet<Interface>(currentInterfaceID);
            if (currentType == null)
                continue;
            // The first resolved base interface adds " : " and later ones ", ", producing for
            // example " : IA, IB".
            if (implements.Length == 0)
            {
                implements += " : ";
            }
            else
            {
                implements += ", ";
            }
            implements += currentType._CSName(nameSpace);
        }
        // The interface name and every base name are both given by _CSName for the same namespace.
        var className = this._CSName(nameSpace);

        sw.WriteLine("namespace {0}", nameSpace);
        sw.WriteLine("{");
        sw.WriteLine("");
        sw.WriteLine("  public interface {0}{1}", className, implements);
        sw.WriteLine("  {");
        sw.WriteLine("");
        // The constant holds this object's ObjectID as text, and the generated static _ClassID is
        // initialized from that constant.
        sw.WriteLine("    public const string _ClassIDString = \"{0}\";", this.ObjectID.ToString());
        sw.WriteLine("    public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID (_ClassIDString);");
        sw.WriteLine("");

        foreach (var currentFieldProperty in this.Fields.Value)
        {
            var currentField = currentFieldProperty.Value;
            // Container fields get IContainerValueProperty<T> for both properties, with T taken
            // from the component type. '+' becomes '.', so a nested type Outer+Inner is written as
            // Outer.Inner.
            var containerType = currentField._FieldType as Container;
            if (containerType != null)
            {
                var propertyName = currentField.Name;
                //
                // create container property for the whole thing
                //
                var propertyType = containerType._ComponentType._UnderlyingValueType.FullName.Replace('+', '.');
                sw.WriteLine("");
                sw.WriteLine("    //");
                sw.WriteLine("    // Property {0} : Container<{1}>", propertyName, propertyType);
                sw.WriteLine("    //");
                sw.WriteLine("");
                sw.WriteLine("    #region Property {0}", propertyName);
                sw.WriteLine("");
                sw.WriteLine("    VELNENEX.Core.IContainerValueProperty<{1}> _prop_{0}", propertyName, propertyType);
                sw.WriteLine("    {");
                sw.WriteLine("      get;");
                sw.WriteLine("      set;");
                sw.WriteLine("    }");
                sw.WriteLine("");
                sw.WriteLine("    VELNENEX.Core.IContainerValueProperty<{1}> {0}", propertyName, propertyType);
                sw.WriteLine("    {");
                sw.WriteLine("      get;");
                sw.WriteLine("      set;");
                sw.WriteLine("    }");
                sw.WriteLine("");
                sw.WriteLine("    #endregion");
                sw.WriteLine("");

            }
            else
            {
                // Other fields get IValueProperty<T> as the wrapper and T itself as the plain
                // property type.
                var underlying = currentField._FieldType._UnderlyingValueType;
                var propertyName = currentField.Name;
                string propertyType;
                if (underlying.IsGenericType)
                {
                    propertyType = underlying.GetGenericTypeDefinition().FullName;
                    // Strips the arity suffix of a generic definition, so System.Nullable`1
                    // becomes System.Nullable<System.Int32>; only the first type argument is kept,
                    // and the two-character cut assumes an arity below ten.
                    propertyType = propertyType.Substring(0, propertyType.Length - 2)
                    + "<" + underlying.GetGenericArguments()[0].FullName.Replace('+', '.') + ">";
                }
                else
                {
                    // Non-generic types use the full name as it stands, apart from the '+' of
                    // nested types.
                    propertyType = currentField._FieldType._UnderlyingValueType.FullName.Replace('+', '.');
                }


                sw.WriteLine("");
                sw.WriteLine("    //");
                sw.WriteLine("    // Property {0} : {1}", propertyName, propertyType);
                sw.WriteLine("    //");
                sw.WriteLine("");
                sw.WriteLine("    #region Property {0}", propertyName);
                sw.WriteLine("");
                // Here the type is format argument 0 and the name is argument 1, the reverse of
                // the container branch; both give the same line shape.
                sw.WriteLine("    VELNENEX.Core.IValueProperty<{0}> _prop_{1}", propertyType, propertyName);
                sw.WriteLine("    {");
                sw.WriteLine("      get;");
                sw.WriteLine("      set;");
                sw.WriteLine("    }");
                sw.WriteLine("");
                sw.WriteLine("    {0} {1}", propertyType, propertyName);
                sw.WriteLine("    {");
                sw.WriteLine("      get;");
                sw.WriteLine("      set;");
                sw.WriteLine("    }");
                sw.WriteLine("");
                sw.WriteLine("    #endregion");
                sw.WriteLine("");
            }


        }

        // Closes the interface and namespace braces opened at the start.
        sw.WriteLine("");
        sw.WriteLine("  }");
        sw.WriteLine("}");

    }
    #endregion

  }
}
