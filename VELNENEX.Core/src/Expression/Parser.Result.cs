/*
 * Carries the outcome of one parse. ParseExpression fills Delegate, and ParseFunction fills
 * Method, leaving the caller to build the delegate. Each constructor sets exactly one of the two
 * and nulls the other. The flags record whether the text was marked explicit, whether it is
 * constant, and whether it was marked auto.
 */
using System;
using System.Reflection.Emit;

namespace VELNENEX.Core.Expression
{
    public partial class Parser
    {
        public class Result
        {
            /// <summary>
            /// Set, when the function was successfully parsed
            /// </summary>
            public DynamicMethod Method;
            public Delegate Delegate;
            public Boolean IsExplicit;
            public bool IsConst;
            public bool IsAuto;

            public Result(Delegate del, bool isExplicit, bool isConst, bool isAuto)
            {
                this.Method = null;
                this.Delegate = del;
                this.IsExplicit = isExplicit;
                this.IsConst = isConst;
                this.IsAuto = isAuto;
            }
            public Result(DynamicMethod method, bool isExplicit, bool isConst, bool isAuto)
            {
                this.Method = method;
                this.Delegate = null;
                this.IsExplicit = isExplicit;
                this.IsConst = isConst;
                this.IsAuto = isAuto;
            }
        }
    }
}
