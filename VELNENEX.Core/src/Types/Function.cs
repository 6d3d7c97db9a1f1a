/*
 * Gives a function its body as an Expression string. The body is compiled on demand into a
 * DynamicMethod by the expression parser, using the parameter table, parameter types, owning
 * complex type and result type that FunctionBase supplies. MethodInfo then exposes the compiled
 * method to callers.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;


namespace VELNENEX.Core.Types
{
  public class Function : FunctionBase
  {
    public Function(IComplexProperty parent)
      : base(parent)
    {
    }

    private DynamicMethod m_DynamicMethod;

    public virtual DynamicMethod DynamicMethod
    {
      get
      {
        if (m_DynamicMethod == null)
        {
          // Parsing happens only on access while the field is null. A null parse result leaves the
          // field null, so the next access parses again. A successful result is kept even if
          // Expression changes afterwards.
          var parser = new VELNENEX.Core.Expression.Parser(Expression);
          var parseResult = parser.ParseFunction(_Repository, _ParamTable, _ParamTypes, _Property._This as ComplexType, _ResultType);
          if (parseResult != null)
            m_DynamicMethod = parseResult.Method;
        }
        return m_DynamicMethod;
      }
    }

    public override MethodInfo MethodInfo
    {
      get
      {
        var reflection = DynamicMethod;
        if (reflection != null)
          return reflection.GetBaseDefinition();
        return null;
      }
    }

    #region Properties
    
    internal static ComplexField _m_field_Expression;
    public static  ComplexField _field_Expression
    {
      get
      {
        return _m_field_Expression;
      }
      set
      {
        _m_field_Expression = value;
      }
    }
    
    private IValueProperty<string> _m_prop_Expression;

    public virtual IValueProperty<string> _prop_Expression
    {
      get
      {
        // The property is created from the field ID on first use and then reused.
        if (_m_prop_Expression == null)
          _CreateProperty<IValueProperty<string>> (_fieldID_Expression, ref _m_prop_Expression);
        return _m_prop_Expression;
      }
      set
      {
        _m_prop_Expression = value;
      }
    }
    
    /// <summary>
    /// Property representing the field _Expression
    /// </summary>
    public string Expression
    {
      get
      {
        return _prop_Expression.Value;
      }
      set
      {
        _prop_Expression.Value = value;
      }
    }
    
    public static readonly Guid _fieldID_Expression = new Guid("0AC0AC0A-C0AC-F1ED-0114-000000000004");
    
    #endregion
  }
}
