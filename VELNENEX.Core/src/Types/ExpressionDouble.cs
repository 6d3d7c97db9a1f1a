/*
 * Declares the expression type with a double result, together with its fixed class and type
 * identifiers; all import, export and copy behaviour comes from ExpressionType<double>.
 */
using System;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a value of Type System.Double.
	/// </summary>
	public class ExpressionDouble : ExpressionType<double>
	{
		public static readonly ObjectID	_ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000229");
		public static readonly ObjectID	_TypeID = new ObjectID("0AC0AC0A-C0AC-0BEC-0001-000000000229");

		public	ExpressionDouble(IComplexProperty parent) : base(parent)
		{
		}
	}
}
