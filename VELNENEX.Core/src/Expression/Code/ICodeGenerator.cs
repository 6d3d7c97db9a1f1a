using VELNENEX.Core.Analysis;
using VELNENEX.Core.Exceptions;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.Types;
using VELNENEX.Core.Types.Persistence;
using System;
using System.Diagnostics;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core.Expression.Code
{
	/// <summary>
	/// Visitor over the expression code tree, with one Gen method per node type.
	/// </summary>
	public interface ICodeGenerator
	{
		void GenInt32Literal(Int32Literal code);
		void GenInt64Literal(Int64Literal code);
		void GenBoolLiteral(BoolLiteral code);
		void GenFloatLiteral(FloatLiteral code);
		void GenDoubleLiteral(DoubleLiteral code);
		void GenStringLiteral(StringLiteral code);
		void GenObjectLiteral(ObjectLiteral code);
		void GenConvert(Convert code);
		void GenAdd(Add code);
		void GenSub(Sub code);
		void GenNeg(Neg code);
		void GenMul(Mul code);
		void GenDiv(Div code);
		void GenMod(Mod code);
		void GenNot(Not code);
		void GenAnd(And code);
		void GenOr(Or code);
		void GenXor(Xor code);

		/// <summary>
		/// Relational operators, one method per comparison token.
		/// </summary>
		void GenEql(Eql code);
		void GenNeq(Neq code);
		void GenLss(Lss code);
		void GenLeq(Leq code);
		void GenGtr(Gtr code);
		void GenGeq(Geq code);

		/// <summary>
		/// Member access by field and by group member.
		/// </summary>
		void GenField(Field code);
		void GenGroupMember(GroupMember code);

		void GenCast(Cast code);
		void GenCall(Call code);
		void GenParameter(Parameter code);
		void GenConditional(Conditional code);
		void GenObjectReference(ObjectReference code);
		void GenReturnValue(ReturnValue code);
		/// <summary>
		/// Default is the fallback branch of a case selection.
		/// </summary>
		void GenDefault(Default code);   // default action in cases

		void GenReturn(Return code);
		void GenThis(This code);
		void GenOrigin(Origin code);
		void GenTarget(Target code);
		void GenSelection(Selection code);
	}
}
