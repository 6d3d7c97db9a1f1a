/*
 * Declares the expression type with a bool result, together with its fixed class and type
 * identifiers; all import, export and copy behaviour comes from ExpressionType<bool>.
 */
using System;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a value of Type System.Boolean.
	/// </summary>
	public class ExpressionBool : ExpressionType<bool>
	{
		public static readonly ObjectID	_ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000202");
		public static readonly ObjectID	_TypeID = new ObjectID("0AC0AC0A-C0AC-0BEC-0001-000000000202");

		public	ExpressionBool(IComplexProperty parent) : base(parent)
		{
		}
	}
}
