using VELNENEX.Core.Expression.Code;
using System;
using System.Collections.Generic;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	/// <summary>
	/// Member that can be referenced from an expression and turned into a code tree.
	/// </summary>
	public interface IMember
	{
		/// <summary> generate the code of a member reference </summary>
		/// <param name="subject">left side of the member reference, may be null</param>
		/// <param name="parameter">parameter of the member reference, may be null</param>
		/// <returns>build subtree</returns>
		CodeBase GenerateCode(CodeBase subject, List<CodeBase> parameter);
	}
}
