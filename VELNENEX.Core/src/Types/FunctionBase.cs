/*
 * Holds a function's stored description: its name, result type ID and parameter container. Each is
 * backed by a property that is created lazily and keyed by a fixed field GUID. From these it
 * derives and caches what code generation needs: the resolved result type, the CLR parameter type
 * array and a name-to-parameter table. Once filled, these caches are not rebuilt when Name,
 * ResultType or Parameter change. GenerateCode emits a Call node by default, and MethodInfo is
 * left for derived classes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using VELNENEX.Core.Attributes;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.UsageHints;


namespace VELNENEX.Core.Types
{
  [AbstractType]
  [PrimaryDerivedType (typeof(Intrinsic))]
  public class FunctionBase : ComplexValue, IMember, INameProvider
  {
    public FunctionBase(IComplexProperty parent)
      : base(parent)
    {
    }

    public Type _ResultType
    {
      get
      {
        // TryGet may return null. A null result is not cached, so the lookup repeats on each read
        // until it succeeds.
        if (_m_ResultType == null)
          _m_ResultType = _Repository.TryGet<Type>(ResultType);
        return _m_ResultType;
      }
    }

    public System.Type[] _ParamTypes
    {
      get
      {
        if (_m_ParamTypes == null)
        {
          // The first two slots are fixed: the receiver as ComplexValue and the IDependenceTarget
          // execution environment. One slot follows for each non-null parameter, e.g. parameters
          // mapping to int and string give [ComplexValue, IDependenceTarget, int, string].
          var list = new List<System.Type>(Parameter.Count + 2);
          // ComplexValue as This
          list.Add(typeof(ComplexValue));
          // IDependenceTarget as Execution environment
          list.Add(typeof(IDependenceTarget));
          // Other Parameters
          foreach (var p in Parameter.Value)
            if (p != null)
              list.Add(p.Value._ParameterType._UnderlyingValueType);
          _m_ParamTypes = list.ToArray();
        }
        return _m_ParamTypes;
      }
    }

    public Dictionary<string, IMember> _ParamTable
    {
      get
      {
        if (_m_ParamTable == null)
        {
          _m_ParamTable = new Dictionary<string, IMember>();
          // Null parameters are skipped. Dictionary.Add throws ArgumentException when two
          // parameters share a name.
          foreach (var p in Parameter.Value)
            if (p != null)
              _m_ParamTable.Add(p.Value.Name, p.Value);
        }
        return _m_ParamTable;
      }
    }

    public bool IsValueFunction
    {
      get
      {
        if (!m_IsValueFunction.HasValue)
        {
          // True only when _This is a Type other than a ComplexType; any other owner, including
          // null, gives false.
          var self = _This as Type;
          if (self != null)
            m_IsValueFunction = !(self is ComplexType);
          else
            m_IsValueFunction = false;
        }
        return m_IsValueFunction.Value;
      }
    }

    public virtual bool IsStaticFunction
    {
      get
      {
        // Base functions are never static; subclasses may override this.
        return false;
      }
    }

    public virtual MethodInfo MethodInfo
    {
      // No compiled method by default; Function overrides this with its DynamicMethod.
      get { return null; }
    }

    public virtual CodeBase GenerateCode(CodeBase subject, List<CodeBase> parameter)
    {
      // Default code generation emits a call of this function on the given subject with the given
      // argument code.
      return Call.Create (subject, this, parameter);
    }

    private Type _m_ResultType;
    private System.Type[] _m_ParamTypes;
    private Dictionary<string, IMember> _m_ParamTable;

    /// <summary>
    /// Null means not yet computed; after the first read of IsValueFunction it holds the cached
    /// answer.
    /// </summary>
    private bool? m_IsValueFunction;

    #region Properties
    
    internal static ComplexField _m_field_Name;
    public static  ComplexField _field_Name
    {
      get
      {
        return _m_field_Name;
      }
      set
      {
        _m_field_Name = value;
      }
    }
    
    private IValueProperty<string> _m_prop_Name;

    public virtual IValueProperty<string> _prop_Name
    {
      get
      {
        if (_m_prop_Name == null)
          _CreateProperty<IValueProperty<string>> (_fieldID_Name, ref _m_prop_Name);
        return _m_prop_Name;
      }
      set
      {
        _m_prop_Name = value;
      }
    }
    
    /// <summary>
    /// Property representing the field _Name
    /// </summary>
    public string Name
    {
      get
      {
        return _prop_Name.Value;
      }
      set
      {
        _prop_Name.Value = value;
      }
    }
    
    public static readonly Guid _fieldID_Name = new Guid("0AC0AC0A-C0AC-F1ED-0114-000000000001");
    
    #endregion
    #region Properties
    
    internal static ComplexField _m_field_ResultType;
    public static  ComplexField _field_ResultType
    {
      get
      {
        return _m_field_ResultType;
      }
      set
      {
        _m_field_ResultType = value;
      }
    }
    
    private IValueProperty<ObjectID> _m_prop_ResultType;

    public virtual IValueProperty<ObjectID> _prop_ResultType
    {
      get
      {
        if (_m_prop_ResultType == null)
          _CreateProperty<IValueProperty<ObjectID>> (_fieldID_ResultType, ref _m_prop_ResultType);
        return _m_prop_ResultType;
      }
      set
      {
        _m_prop_ResultType = value;
      }
    }
    
    /// <summary>
    /// Property representing the field _ResultType
    /// </summary>
    public ObjectID ResultType
    {
      get
      {
        return _prop_ResultType.Value;
      }
      set
      {
        _prop_ResultType.Value = value;
      }
    }
    
    public static readonly Guid _fieldID_ResultType = new Guid("0AC0AC0A-C0AC-F1ED-0114-000000000002");
    
    #endregion
    #region Properties
    
    internal static ComplexField _m_field_Parameter;
    public static  ComplexField _field_Parameter
    {
      get
      {
        return _m_field_Parameter;
      }
      set
      {
        _m_field_Parameter = value;
      }
    }
    
    private IContainerValueProperty<Parameter> _m_prop_Parameter;

    public virtual IContainerValueProperty<Parameter> _prop_Parameter
    {
      get
      {
        if (_m_prop_Parameter == null)
          _CreateProperty<IContainerValueProperty<Parameter>> (_fieldID_Parameter, ref _m_prop_Parameter);
        return _m_prop_Parameter;
      }
      set
      {
        _m_prop_Parameter = value;
      }
    }
    
    /// <summary>
    /// Property representing the field _Parameter
    /// </summary>
    public IContainerValueProperty<Parameter> Parameter
    {
      get
      {
        return _prop_Parameter;
      }
      set
      {
        _prop_Parameter = value;
      }
    }
    
    public static readonly Guid _fieldID_Parameter = new Guid("0AC0AC0A-C0AC-F1ED-0114-000000000003");
    
    #endregion

    /// <summary>
    /// The repository argument is ignored; the stored Name is returned.
    /// </summary>
    public string GetName (IRepository repository)
    {
      return Name;
    }
  }
}
