/*
 * Checks whether a string may serve as a field or function name, with one rule set for both:
 * non-null, a C# identifier per CSharpCodeProvider, no leading @ and not a Tokenizer keyword.
 */
using System;
using Microsoft.CSharp;

namespace VELNENEX.Core
{
    public static class NameHelper
    {
        public static bool IsValidFieldName(string name)
        {
            if (name == null)
            {
                return false;
            }
            CSharpCodeProvider provider = new CSharpCodeProvider();
            bool flag = provider.IsValidIdentifier(name);
            if (!flag)
            {
                return false;
            }
            if (name.StartsWith("@"))
            {
                return false;
            }
            // Exactly two leading underscores are rejected while three or more pass: __a fails,
            // ___a is accepted.
            if (name.StartsWith("__") && !name.StartsWith("___"))
            {
                return false;
            }
            if (VELNENEX.Core.Expression.Tokenizer.IsKeyword(name))
            {
                return false;
            }
            return true;
        }

        public static bool IsValidFunctionName(string name)
        {
            return IsValidFieldName(name);
        }
    }
}
