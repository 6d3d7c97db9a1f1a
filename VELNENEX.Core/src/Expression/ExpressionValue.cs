/*
 * Stores an expression as two lazily created sub-properties, its text and its typed result, each
 * looked up by field ID in the owning complex value. Setting and evaluating are handed to the
 * result property when it implements IExpressionResultProperty or IDependenceTarget; otherwise
 * they do nothing. The flag getters evaluate first, so the flags are read after the result
 * property has run.
 */
using System;
using System.Globalization;
using VELNENEX.Core.Types;
using VELNENEX.Core.UsageHints;

namespace VELNENEX.Core.Expression
{
	public class ExpressionValue<TResultType> : ComplexValue, IExpressionEnvironment
	{
		public static readonly Guid _fieldID_Expression = new Guid("0AC0AC0A-C0AC-F1ED-0110-000000000002");
		public static readonly Guid _fieldID_Result = new Guid("0AC0AC0A-C0AC-F1ED-0110-000000000001");

		/// <summary>
		/// A new value starts as constant, not explicit and not auto, so _IsUserDefined stays false
		/// until the flags change.
		/// </summary>
		public ExpressionValue(IComplexProperty parent) : base(parent)
		{
			_m_IsExplicit = false;
			_m_IsConst = true;
			_m_IsAuto = false;
		}

		/// <summary>
		/// Does nothing if the result property does not implement IExpressionResultProperty for the
		/// same TResultType. The flags are passed on to that property, not stored here.
		/// </summary>
		public void SetValue(string expression, TResultType val, bool isExplicit = false, bool isConst = true)
		{
			var result = _prop_Result as IExpressionResultProperty<TResultType>;
			if (result != null){
				result.SetConstValue(expression, val, isExplicit, isConst);
			}
		}

		public void SetConstValue(TResultType val)
		{
			// Formats with the invariant culture so the stored text does not depend on locale: a
			// double 1.5 becomes "1.5" on every machine.
			var str = Convert.ToString(val, CultureInfo.InvariantCulture);
			SetValue(str, val, false, true);
		}

		public void Evaluate()
		{
			var target = _prop_Result as IDependenceTarget;
			if (target != null){
				target.Evaluate();
			}
		}

		public bool _IsEmpty
		{
			get
			{
				// Unlike the flag getters, this does not call Evaluate. Null text and zero-length
				// text both count as empty.
				return _prop_Expression == null || Expression == null || !(Expression.Length > 0);
			}
		}

		public bool _IsExplicit
		{
			get
			{
				Evaluate();
				return _m_IsExplicit;
			}
			set
			{
				_m_IsExplicit = value;
			}
		}

		public bool _IsConst
		{
			get
			{
				Evaluate();
				return _m_IsConst;
			}
			set
			{
				_m_IsConst = value;
			}
		}

		public bool _IsAuto
		{
			get
			{
				Evaluate();
				return _m_IsAuto;
			}
			set
			{
				_m_IsAuto = value;
			}
		}

		public bool _IsUserDefined
		{
			get
			{
				Evaluate();
				// True only for non-empty text that is either non-constant or explicit. For
				// example, "a+1" with const false gives true, while a constant, non-explicit "5"
				// gives false.
				return !_IsEmpty && (!_m_IsConst || _m_IsExplicit);
			}
		}

		public IValueProperty<string> _ExpressionText
		{
			get
			{
				return _prop_Expression;
			}
		}

		public ComplexType _EnvironmentScope
		{
			get
			{
				return _Property._This._Property.ComplexValueType;
			}
		}

		public Types.Type _ResultType
		{
			get
			{
				ComplexField field;
				if (_Property.ComplexValueType._FieldIDTable.TryGetValue(_fieldID_Result, out field))
					return field._FieldType;
				return null;
			}
		}

		public static ComplexField _field_Expression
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

		public virtual IValueProperty<string> _prop_Expression
		{
			get
			{
				if (_m_prop_Expression == null) {
					_CreateProperty<IValueProperty<string>>(_fieldID_Expression, ref _m_prop_Expression);
				}
				return _m_prop_Expression;
			}
			set
			{
				_m_prop_Expression = value;
			}
		}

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

		public static ComplexField _field_Result
		{
			get
			{
				return _m_field_Result;
			}
			set
			{
				_m_field_Result = value;
			}
		}

		public virtual IValueProperty<TResultType> _prop_Result
		{
			get
			{
				if (_m_prop_Result == null) {
					_CreateProperty<IValueProperty<TResultType>>(_fieldID_Result, ref _m_prop_Result);
				}
				return _m_prop_Result;
			}
			set
			{
				_m_prop_Result = value;
			}
		}

		[SystemProperty]
		public TResultType Result
		{
			get
			{
				return _prop_Result.Value;
			}
			set
			{
				_prop_Result.Value = value;
			}
		}

		bool _m_IsExplicit;
		bool _m_IsConst;
		bool _m_IsAuto;
		/// <summary>
		/// Static, so each closed type such as ExpressionValue&lt;int&gt; keeps its own field,
		/// apart from ExpressionValue&lt;string&gt;.
		/// </summary>
		internal static ComplexField _m_field_Expression;
		IValueProperty<string> _m_prop_Expression;
		internal static ComplexField _m_field_Result;
		IValueProperty<TResultType> _m_prop_Result;
	}
}
