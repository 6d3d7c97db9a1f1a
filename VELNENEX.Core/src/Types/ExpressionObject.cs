/*
 * Declares the expression type with an ObjectID result, together with its fixed class and type
 * identifiers; all import, export and copy behaviour comes from ExpressionType<ObjectID>.
 */
using System;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a value of Type ObjectID.
	/// </summary>
	public class ExpressionObject : ExpressionType<ObjectID>
	{
		public static readonly ObjectID	_ClassID = new ObjectID("0ac0ac0a-c0ac-0bec-0002-000000000257");
		public static readonly ObjectID	_TypeID = new ObjectID("0ac0ac0a-c0ac-0bec-0001-000000000257");

		public	ExpressionObject(IComplexProperty parent) : base(parent)
		{
		}
	}
}
