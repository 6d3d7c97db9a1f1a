/*
 * Expression type with a float result that adds MDB and OA import on top of ExpressionType<float>;
 * both imports fill in the expression text, not the result.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a value of Type System.Single.
	/// </summary>
	public class ExpressionFloat : ExpressionType<float>
	{
		public static readonly ObjectID	_ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000227");
		public static readonly ObjectID	_TypeID = new ObjectID("0AC0AC0A-C0AC-0BEC-0001-000000000227");

		public	ExpressionFloat(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary>
		/// The float read from the MDB field becomes the expression's text, formatted with nfi_us,
		/// so 1.5 becomes the expression "1.5". Returns true for any target.
		/// </summary>
		public		override	bool			_ImportMDB(	IPropertyBase target,
																string mdbfieldname,
																ImportMDBContext context)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>>	exp = target as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>>;
			if (exp != null)
			{
				exp.Value.Expression = context.GetFloat(mdbfieldname).ToString(nfi_us);
			}
			return true;
		}

		/// <summary>
		/// The imported string is stored verbatim as the expression. False means the target was not
		/// a float expression or no string could be read.
		/// </summary>
		public		override	bool			_ImportOA(	IPropertyBase target,
																ImportOAContext context,
																HashSet<ImportOAContext.ImportSymbol> followers)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>>	exp = target as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>>;
			if (exp != null && context._ImportString(followers, out string val))
			{
				exp.Value.Expression = val;
				return true;
			}
			return false;
		}
	}
}
