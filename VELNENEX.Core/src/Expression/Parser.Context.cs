/*
 * Holds the state shared by every step of one parse, and each parse method receives the same
 * instance. The constructor pushes the base scope, so CurrentScope starts as the base scope.
 * Selections push and pop element scopes around their conditions. IsConst starts true and is
 * cleared whenever a non-literal construct is met. SelectDepth records how deeply selections nest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELNENEX.Core.Types;
using VELNENEX.Core.Expression.Code;
using System.Reflection.Emit;

namespace VELNENEX.Core.Expression
{
    public partial class Parser
    {
        public class Context
        {
            public IRepository Repository;
            public ObjectScope SearchList;
            /// <summary>
            /// Starts true in the constructor, and nothing in this class sets it back to true. Once
            /// a parse method clears it, it stays false for the rest of the parse.
            /// </summary>
            public bool IsConst;
            public Object Owner;
            private ComplexType m_BaseScope;
            /// <summary>
            /// PopScope must pair with an earlier PushScope. If the base scope itself is popped,
            /// the stack is empty, and both CurrentScope and the next PopScope throw
            /// InvalidOperationException.
            /// </summary>
            private Stack<ComplexType> m_Scope = new Stack<ComplexType>(1);
            private VELNENEX.Core.Types.Type m_ResultType;
            private int m_MaxSelectDepth;
            private int m_SelectDepth;

            public Context(IRepository repository, ComplexType baseScope, ObjectScope searchList, VELNENEX.Core.Types.Type resultType, Object owner = null)
            {
                Repository = repository;
                m_BaseScope = baseScope;
                PushScope(baseScope);
                SearchList = searchList;
                m_ResultType = resultType;
                Owner = owner;
                IsConst = true;
            }
            public ComplexType BaseScope
            {
                get
                {
                    return m_BaseScope;
                }
            }
            public VELNENEX.Core.Types.Type ResultType
            {
                get
                {
                    return m_ResultType;
                }
            }
            public void PushScope(ComplexType scope)
            {
                m_Scope.Push(scope);
            }
            public ComplexType PopScope()
            {
                return m_Scope.Pop();
            }
            public ComplexType CurrentScope
            {
                get
                {
                    return m_Scope.Peek();
                }
            }
            public int MaxSelectDepth
            {
                get { return m_MaxSelectDepth; }
            }
            public int SelectDepth
            {
                get { return m_SelectDepth; }
                set
                {
                    // Every assignment also raises the high-water mark. For example, setting the
                    // depth to 1, 2 and then 1 leaves MaxSelectDepth at 2.
                    m_SelectDepth = value;
                    m_MaxSelectDepth = Math.Max(m_MaxSelectDepth, m_SelectDepth);
                }
            }
        }
    }
}
