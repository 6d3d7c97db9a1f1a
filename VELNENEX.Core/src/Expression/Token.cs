using System;

namespace VELNENEX.Core.Expression
{
	/// <summary>
	/// Lexer tokens; the None to Subrange range covers literals and punctuation, the operator
	/// groups follow, and keywords are listed last.
	/// </summary>
	public enum Token
	{ /* reserved words */
		None,
		Illegal, EOF, Ident, Guid,
		Binary, Octal, Hexadecimal, Int32Const, Int64Const, UInt32Const, UInt64Const,
		FConst, DConst, Sconst, Cconst, FalseConst, TrueConst, Lparent, Rparent,
		Lbrack, Rbrack, LCurlyBrace, RCurlyBrace, Semicolon, Comma, Colon,
		Dot, QuestionMark, Subrange,
		/* relation operators */
		Eql, Neq, Lss, Leq, Gtr, Geq,
		/* unary operators */
		Not, Cast, In, Group, Literal,
		/* Binary operators */
		Add, Sub, Or, Xor,
		/* multiplicating operators */
		Mul, Divide, Div, Mod, And,

		/* extensions */

		Primary,
		/// <summary>
		/// Keywords for the expression language's scoping, branching and case constructs.
		/// </summary>
		With,
		Do,
		If,
		Then,
		Else,
		Case,
		Otherwise,
		/// <summary>
		/// This, Origin and Target name the scope value, the originating property and the
		/// dependence target, matching the This, Origin and Target code nodes.
		/// </summary>
		This,
		Origin,
		Target,
		Explicit,
		Auto


	}
}
