/*
 * Expression type with a string result. It adds OA import, which stores the string it reads as
 * expression text after passing it through the context's ConveniantClassName.
 */
using System;
using System.Collections.Generic;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a value of Type System.String.
	/// </summary>
	public class ExpressionString : ExpressionType<string>
	{
		public static readonly ObjectID	_ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000201");
		public static readonly ObjectID	_TypeID = new ObjectID("0AC0AC0A-C0AC-0BEC-0001-000000000201");

		public	ExpressionString(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary>
		/// Returns true only when the target is a string expression and a string was read. The
		/// stored text is the ConveniantClassName result, not the raw input.
		/// </summary>
		public		override	bool			_ImportOA(	IPropertyBase target,
																ImportOAContext context,
																HashSet<ImportOAContext.ImportSymbol> followers)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<string>>	exp = target as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<string>>;
			if (exp != null && context._ImportString(followers, out string val))
			{
				exp.Value.Expression = context.ConveniantClassName(val);
				return true;
			}
			return false;
		}
	}

}
