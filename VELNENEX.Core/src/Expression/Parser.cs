/*
 * Parses expression text by recursive descent into a CodeBase tree, then converts that tree to the
 * requested return type and emits it as IL into a DynamicMethod. Precedence runs from Expression
 * (if/then/else and ?:) through RelationalExpression, SimpleExpression (add-like), Term
 * (multiply-like), Primary (unary sign) and Factor (casts and . [ ] { } details) down to
 * SimpleFactor (literals, names, parentheses). Each level extends the follower set with the tokens
 * it may stop at and passes it to the tokenizer's Accept and SkipTokens. On an error the method
 * reports through the tokenizer and returns null, and callers skip combining null operands. The
 * Context, with its scope stack and IsConst flag, is threaded through every call.
 */
using System;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Tools;
using Tools.General;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using String = System.String;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Expression.Code;
using System.Reflection.Emit;
using log4net;

namespace VELNENEX.Core.Expression
{
    /// <summary>
    /// The Parser-Class parses a Function (for example in a Step of a Dictionary) and compiles it into a dynamic method or delegate
    /// </summary>
    public partial class Parser
    {
        #region private fields
        /// <summary>
        /// Used only to name the emitted DynamicMethod and in warning texts. A null expression is
        /// stored as an empty string.
        /// </summary>
        private string m_Input;
        private Tokenizer m_Tokenizer;
        #endregion private fields
        #region constsruktor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expression">The expression, which will be parsed</param>
        public Parser(string expression)
        {
            m_Input = expression;
            if (m_Input == null)
            {
                m_Input = "";
            }
            m_Tokenizer = new Tokenizer(expression);
            // Primes the first token, so each parse method can begin by inspecting
            // m_Tokenizer.Token.
            m_Tokenizer.NextToken();
        }
        #endregion constsruktor
        #region public fields
        /// <summary>
        /// Token for relational operants like ==, &lt;&gt;, &lt;, &lt;=, &gt;, &gt;= and IN
        /// </summary>
        public static readonly BitSet64<Token> Rel_Operators = new BitSet64<Token>(Token.Eql, Token.Neq, Token.Lss, Token.Leq, Token.Gtr, Token.Geq, Token.In);
        /// <summary>
        /// Token for addition like operants +, -, OR and XOR
        /// </summary>
        public static readonly BitSet64<Token> Add_Operators = new BitSet64<Token>(Token.Add, Token.Sub, Token.Or, Token.Xor);
        /// <summary>
        /// Token for arithmetic operants like +, - and NOT
        /// </summary>
        public static readonly BitSet64<Token> Signs = new BitSet64<Token>(Token.Add, Token.Sub, Token.Not);
        /// <summary>
        /// Token for multiplication like operants *, /, DIVIDE, MOD and AND
        /// </summary>
        public static readonly BitSet64<Token> Mul_Operators = new BitSet64<Token>(Token.Mul, Token.Div, Token.Divide, Token.Mod, Token.And);
        #endregion public fields
        #region private static fields
        /// <summary>
        /// Factor adds these to the followers it passes down. A '.', '[', '{' or cast after a
        /// simple factor is then an allowed follower, and Factor's own loops consume it.
        /// </summary>
        private static readonly BitSet64<Token> m_FactorFollowers = new BitSet64<Token>(Token.Dot, Token.Lbrack, Token.LCurlyBrace, Token.Cast);
        private static BitSet64<Token> m_PrimaryFollowers = new BitSet64<Token>(Token.Primary, Token.Dot, Token.Lbrack);
        #endregion private static fields
        #region private methods
        /// <summary>
        /// Parses an object reference
        /// </summary>
        /// <param name="subject">Subject of the reference</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The referenced object</returns>
        private T ObjectReference<T>(CodeBase subject, BitSet64<Token> followers, Context context) where T : Object
        {
            Object code = null;

            // Referring to a repository object makes the whole expression non-constant.
            context.IsConst = false;
            if (m_Tokenizer.Token == Token.Ident || m_Tokenizer.Token == Token.Sconst)
            {
                code = context.BaseScope.FindUsing(m_Tokenizer.ID.ToString());
                if (code == null)
                {
                    Dictionary dictionary = context.Repository.tryGet<Dictionary>(context.Repository.Root);
                    code = dictionary._Locate(m_Tokenizer.ID.ToString(), '.', false);
                }
                if (code == null)
                {
                    BinaryFileAdapter adapter = context.Repository.Adapter as BinaryFileAdapter;
                    if (adapter == null || 0 < adapter.HighestFileNo)
                    {
                        m_Tokenizer.Warning(String.Format("Identifier {0} not found", m_Tokenizer.ID));
                    }
                }
                m_Tokenizer.NextToken();
            }
            else
            {
                m_Tokenizer.Error("Identifier omitted");
                code = null;
            }
            Dictionary baseDictionary = code as Dictionary;
            // For A.B.C where A and B are dictionaries, A is found first, then B inside A, then C
            // inside B. The loop stops as soon as the current object is not a Dictionary. Any
            // remaining '.' is left in the token stream for Factor's detail loop.
            while (m_Tokenizer.Token == Token.Dot && baseDictionary != null)
            {
                m_Tokenizer.NextToken();
                if (m_Tokenizer.Token == Token.Ident || m_Tokenizer.Token == Token.Sconst)
                {
                    code = baseDictionary._Locate(m_Tokenizer.ID.ToString(), '.', false);
                    if (code != null)
                    {
                        m_Tokenizer.NextToken();
                    }
                    else
                    {
                        // The token is not advanced here. code is null, so baseDictionary becomes
                        // null and the loop ends.
                        m_Tokenizer.Error(String.Format("Object: {0} not found in Dictionary {1} Owner {2}", m_Tokenizer.ID, baseDictionary.Name, context.Owner == null ? "unknown" : context.Owner._FullPath('.')));
                    }
                }
                else
                {
                    m_Tokenizer.Error("Identifier omitted");
                    code = null;
                }
                baseDictionary = code as Dictionary;
            }

            // A found object of the wrong type becomes null through the 'as' cast, without an
            // extra error.
            return code as T;
        }
        /// <summary>
        /// Parses a literal
        /// </summary>
        /// <param name="subject">Subject of the literal</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase ObjectLiteral(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            m_Tokenizer.NextToken();
            Object ob = ObjectReference<Object>(subject, followers, context);
            if (ob != null)
            {
                code = VELNENEX.Core.Expression.Code.ObjectReference.Create(ob._ComplexType, ob.ObjectID);
            }
            else
            {
                code = null;
            }
            return code;
        }
        /// <summary>
        /// Parses a member-detail like X.A.B
        /// </summary>
        /// <param name="subject">Subject of the detail</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase MemberDetail(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            context.IsConst = false;
            if (m_Tokenizer.Token == Token.Ident || m_Tokenizer.Token == Token.Group)
            {
                code = Member(subject, followers, context);
            }
            else
            {
                m_Tokenizer.Error("Member omitted");
            }
            return code;
        }
        /// <summary>
        /// Parses an element-detail like X[I]
        /// </summary>
        /// <param name="subject">Subject of the detail</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase ElementDetail(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            context.IsConst = false;
            // Rbrack is added to the followers, so the index expression stops at the closing
            // bracket.
            CodeBase index = Expression(subject, followers + Token.Rbrack, context);
            if (m_Tokenizer.Token == Token.Rbrack)
            {
                m_Tokenizer.NextToken();
            }
            else
            {
                m_Tokenizer.Error("']' omitted");
            }
            return code;
        }
        /// <summary>
        /// Parses a selection like orders { OrderID > 1000 }
        /// </summary>
        /// <param name="subject">Subject of the selection</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase SelectionDetail(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            ComplexType container;
            Selection selection;
            CodeBase condition;

            context.IsConst = false;
            if (subject != null && subject.ResultType != null && subject.ResultType.IsDictionary())
            {
                subject = new Field(subject, Dictionary._field_Objects);
            }
            if (subject != null && subject.ResultType != null)
            {
                Container complexContainerType = subject.ResultType as Container;

                if (complexContainerType != null)
                {
                    container = complexContainerType._ComponentType as ComplexType;
                    selection = Selection.Create(subject);
                    // Scope and depth are raised before the condition is parsed and restored right
                    // after it. A nested selection such as orders { items { x > 1 } } thus sees
                    // its own element scope and records a MaxSelectDepth of 2.
                    context.PushScope(container);
                    context.SelectDepth++;
                    condition = Expression(followers + Token.RCurlyBrace, context, container);
                    context.SelectDepth--;
                    context.PopScope();
                    if (selection != null && condition != null)
                    {
                        // The condition must yield Bool. Otherwise an error is reported and the
                        // selection node is not returned.
                        if (condition.ResultType is Bool)
                        {
                            selection.Condition = condition;
                            code = selection;
                        }
                        else
                        {
                            m_Tokenizer.Error("Selection Expression must be of Type Bool");
                        }
                    }
                }
                else
                {
                    m_Tokenizer.Error("Container required for Selection Expression");
                    // Parses the braces' contents without a subject, so the tokens are still
                    // consumed up to the '}'.
                    Expression(null, followers + Token.RCurlyBrace, context);
                }
            }
            else
            {
                Expression(null, followers + Token.RCurlyBrace, context);
            }
            if (m_Tokenizer.Token != Token.RCurlyBrace)
            {
                m_Tokenizer.Error("'}' omitted");
            }
            else
            {
                m_Tokenizer.NextToken();
            }
            m_Tokenizer.Accept(followers);
            return code;
        }
        /// <summary>
        /// Parses an element-detail like X[I], member-detail like X.A.B or a selection like orders { OrderID > 1000 }
        /// </summary>
        /// <param name="subject">Subject of the detail</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase Detail(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            switch (m_Tokenizer.Token)
            {
                case Token.Lbrack: /* Element */
                    m_Tokenizer.NextToken();
                    code = ElementDetail(subject, followers, context);
                    break;
                case Token.LCurlyBrace: /* Selection */
                    m_Tokenizer.NextToken();
                    code = SelectionDetail(subject, followers, context);
                    break;
                case Token.Dot: /* Membr */
                    m_Tokenizer.NextToken();
                    code = MemberDetail(subject, followers, context);
                    break;
            }
            return code;
        }
        /// <summary>
        /// Parses a type cast expression
        /// </summary>
        /// <param name="subject">Subject of the cast</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase Cast(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code;
            m_Tokenizer.NextToken();
            if (m_Tokenizer.Token == Token.Guid)
            {
                VELNENEX.Core.Types.Type type = context.Repository.tryGet<VELNENEX.Core.Types.Type>(new ObjectID(m_Tokenizer.ID.ToString()));
                code = VELNENEX.Core.Expression.Code.Cast.Create(type, subject);
                m_Tokenizer.NextToken();
            }
            else
            {
                Types.Type type = ObjectReference<Types.Type>(subject, followers, context);
                code = VELNENEX.Core.Expression.Code.Cast.Create(type, subject);

            }
            return code;
        }
        /// <summary>
        /// Parses a member
        /// </summary>
        /// <param name="subject">Subject of the Member</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase Member(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            context.IsConst = false;
            String name = m_Tokenizer.ID.ToString();
            m_Tokenizer.NextToken();
            List<CodeBase> arguments;
            if (m_Tokenizer.Token == Token.Lparent)
            {
                m_Tokenizer.NextToken();
                arguments = new List<CodeBase>();
                if (m_Tokenizer.Token != Token.Rparent)
                {
                    // Comma and Rparent are added, so each argument stops at the next separator or
                    // at the closing parenthesis.
                    CodeBase arg1 = Expression(followers + Token.Comma + Token.Rparent, context, context.SearchList.BaseScope);
                    arguments.Add(arg1);
                    while (m_Tokenizer.Token == Token.Comma)
                    {
                        m_Tokenizer.NextToken();
                        CodeBase arg2 = Expression(followers + Token.Comma + Token.Rparent, context, context.SearchList.BaseScope);
                        arguments.Add(arg2);
                    }
                }
                if (m_Tokenizer.Token == Token.Rparent)
                {
                    m_Tokenizer.NextToken();
                }
                else
                {
                    m_Tokenizer.Error("')' omitted");
                }
            }
            else
            {
                // A null list means the name had no parentheses. An empty list means a call with
                // no arguments, and the search can tell the two apart.
                arguments = null;
            }
            if (subject != null)
            {
                IMember member = context.SearchList.Search(subject.CurrentScope, name, arguments);
                if (member != null)
                {
                    code = member.GenerateCode(subject, arguments);
                    context.IsConst = false;
                }
                else
                {
                    m_Tokenizer.Error("Identifier " + name + " not found");
                }
            }
            return code;
        }
        /// <summary>
        /// Parses a group member selector, e.g.: (#Notify) orders.Orders
        /// </summary>
        /// <param name="subject">Subject of the Member</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase GroupMember(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            if (m_Tokenizer.Token == Token.Group)
            {
                context.IsConst = false;
                m_Tokenizer.NextToken();
                if (m_Tokenizer.Token == Token.Ident || m_Tokenizer.Token == Token.Sconst)
                {
                    ObjectID id = context.SearchList.GroupType(subject.ResultType);
                    ComplexType groupResultType = context.Repository.get<ComplexType>(id);
                    if (subject != null)
                    {
                        code = new VELNENEX.Core.Expression.Code.GroupMember(subject, groupResultType, m_Tokenizer.ID.ToString());
                    }
                    m_Tokenizer.NextToken();
                }
                else
                {
                    m_Tokenizer.Error("Objectname required");
                }
            }
            return code;
        }
        /// <summary>
        /// Parses one atom per token kind. Literal cases use the repository's standard types and
        /// leave IsConst untouched, so an expression made only of one literal can stay constant.
        /// This refers to the current scope (the element inside a selection), Origin to the base
        /// scope, and Target to the context's result type.
        /// </summary>
        private CodeBase SimpleFactor(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;
            switch (m_Tokenizer.Token)
            {
                case Token.Lparent:
                    m_Tokenizer.NextToken();
                    code = Expression(subject, followers + Token.Rparent, context);
                    if (m_Tokenizer.Token == Token.Rparent)
                    {
                        m_Tokenizer.NextToken();
                    }
                    else
                    {
                        m_Tokenizer.Error("Syntax Error: ')' omitted");
                    }
                    break;
                case Token.Sconst:
                    // Sconst and Cconst both become a StringLiteral.
                    code = new StringLiteral(context.Repository.StandardStringType, m_Tokenizer.ID.ToString());
                    m_Tokenizer.NextToken();
                    break;
                case Token.Cconst:
                    code = new StringLiteral(context.Repository.StandardStringType, m_Tokenizer.ID.ToString());
                    m_Tokenizer.NextToken();
                    break;
                case Token.Int32Const:
                    code = new Int32Literal(context.Repository.StandardInt32Type, m_Tokenizer.I4Value);
                    m_Tokenizer.NextToken();
                    break;
                case Token.Int64Const:
                    code = new Int64Literal(context.Repository.StandardInt64Type, m_Tokenizer.I8Value);
                    m_Tokenizer.NextToken();
                    break;
                case Token.UInt32Const:
                    m_Tokenizer.NextToken();
                    break;
                case Token.FConst:
                    code = new FloatLiteral(context.Repository.StandardFloatType, m_Tokenizer.FValue);
                    m_Tokenizer.NextToken();
                    break;
                case Token.DConst:
                    code = new DoubleLiteral(context.Repository.StandardDoubleType, m_Tokenizer.DValue);
                    m_Tokenizer.NextToken();
                    break;
                case Token.FalseConst:
                    code = new BoolLiteral(context.Repository.StandardBoolType, false);
                    m_Tokenizer.NextToken();
                    break;
                case Token.TrueConst:
                    code = new BoolLiteral(context.Repository.StandardBoolType, true);
                    m_Tokenizer.NextToken();
                    break;
                case Token.Literal:
                    code = ObjectLiteral(subject, followers, context);
                    break;
                case Token.Ident:
                    code = Member(subject, followers, context);
                    break;
                case Token.Group:
                    code = GroupMember(subject, followers, context);
                    break;
                case Token.This:
                    context.IsConst = false;
                    code = new VELNENEX.Core.Expression.Code.This(context.CurrentScope);
                    m_Tokenizer.NextToken();
                    break;
                case Token.Origin:
                    context.IsConst = false;
                    code = new Origin(context.BaseScope);
                    m_Tokenizer.NextToken();
                    break;
                case Token.Target:
                    context.IsConst = false;
                    code = new Target(context.ResultType);
                    m_Tokenizer.NextToken();
                    break;
                case Token.Guid:
                    ObjectID id = new ObjectID(m_Tokenizer.ID.ToString());
                    // A Guid names an object directly by ID. A missing object only warns, and the
                    // token is consumed either way.
                    Object ob = ((IObjectAccess)context.Repository).TryGet<Object>(id);
                    if (ob != null)
                    {
                        code = VELNENEX.Core.Expression.Code.ObjectReference.Create(ob._ComplexType, id);
                    }
                    else
                    {
                        m_Tokenizer.Warning($"Object {id} not found");
                    }
                    m_Tokenizer.NextToken();
                    break;
                default:
                    context.IsConst = false;
                    m_Tokenizer.Error(String.Format("Syntax error: Illegal expression {0} in {1}", m_Tokenizer.ID, context.CurrentScope.FullPath()));
                    // Skips ahead using the followers, and Accept then runs on the following line
                    // as for every case.
                    m_Tokenizer.SkipTokens(followers);
                    break;
            }
            m_Tokenizer.Accept(followers);
            return code;
        }
        /// <summary>
        /// Parses a factor
        /// </summary>
        /// <param name="subject">Subject of the function call</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase Factor(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code;
            BitSet64<Token> f = followers + m_FactorFollowers;

            code = SimpleFactor(subject, f, context);
            while (m_Tokenizer.Token == Token.Cast)
            {
                code = Cast(code, f, context);
            }

            while (m_Tokenizer.Token == Token.Dot || m_Tokenizer.Token == Token.Lbrack ||
                   m_Tokenizer.Token == Token.LCurlyBrace)
            {
                code = Detail(code, f, context);
                while (m_Tokenizer.Token == Token.Cast)
                {
                    code = Cast(code, f, context);
                }
            }
            return code;
        }
        /// <summary>
        /// Parses the primary
        /// </summary>
        /// <param name="subject">Subject of the function call</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase Primary(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code;
            Token op;

            if (Signs[m_Tokenizer.Token])
            {
                op = m_Tokenizer.Token;
                m_Tokenizer.NextToken();
            }
            else
            {
                op = Token.None;
            }
            code = Factor(subject, followers + m_PrimaryFollowers, context);
            if (m_Tokenizer.Token == Token.Primary)
            {
                context.IsConst = false;

                m_Tokenizer.PushMarker();
                m_Tokenizer.NextToken();
                m_Tokenizer.NextToken();
                m_Tokenizer.PopMarker();
            }
            if (code != null)
            {
                switch (op)
                {
                    case Token.Not:
                        context.IsConst = false;
                        code = Not.Create(code);
                        break;
                    case Token.Sub:
                        code = Neg.Create(code);
                        break;
                }
            }
            return code;
        }
        /// <summary>
        /// Parses a multiplication like a*b
        /// </summary>
        /// <param name="subject">Subject of the function call</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase Term(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase left = Primary(subject, followers + Mul_Operators, context);
            Token op;
            CodeBase right;

            while (Mul_Operators[m_Tokenizer.Token])
            {
                // Any binary operator clears IsConst, so even 2*3 is not marked constant.
                context.IsConst = false;
                m_Tokenizer.PushMarker();
                op = m_Tokenizer.Token;
                m_Tokenizer.NextToken();
                right = Primary(subject, followers + Mul_Operators, context);
                m_Tokenizer.PopMarker();
                if (left != null && right != null)
                {
                    switch (op)
                    {
                        case Token.Mul:
                            left = Mul.Create(left, right);
                            break;
                        case Token.Div:
                            left = Div.Create(left, right);
                            break;
                        case Token.Divide:
                            left = Div.Create(left, right);
                            break;
                        case Token.Mod:
                            left = Mod.Create(left, right);
                            break;
                        case Token.And:
                            left = And.Create(left, right);
                            break;
                    }
                }
            }
            return left;
        }
        /// <summary>
        /// Parses a addition like a+b
        /// </summary>
        /// <param name="subject">Subject of the function call</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase SimpleExpression(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase left = Term(subject, followers + Add_Operators, context);
            Token op;
            CodeBase right;

            while (Add_Operators[m_Tokenizer.Token])
            {
                context.IsConst = false;
                m_Tokenizer.PushMarker();
                op = m_Tokenizer.Token;
                m_Tokenizer.NextToken();
                right = Term(subject, followers + Add_Operators, context);
                if (left != null && right != null)
                {
                    switch (op)
                    {
                        case Token.Add:
                            left = Add.Create(left, right);
                            break;
                        case Token.Sub:
                            left = Sub.Create(left, right);
                            break;
                        case Token.Or:
                            left = Or.Create(left, right);
                            break;
                        case Token.Xor:
                            left = Xor.Create(left, right);
                            break;
                    }
                }
                m_Tokenizer.PopMarker();
            }
            return left;
        }
        /// <summary>
        /// Parses a relation like a&gt;b, a==b, a in b, a&lt;&gt;b, a&lt;b  or a&lt;=b
        /// </summary>
        /// <param name="subject">Subject of the function call</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase RelationalExpression(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase left = SimpleExpression(subject, followers + Rel_Operators, context);
            Token op;
            CodeBase right;

            if (Rel_Operators[m_Tokenizer.Token])
            {
                context.IsConst = false;
                m_Tokenizer.PushMarker();
                op = m_Tokenizer.Token;
                m_Tokenizer.NextToken();
                right = SimpleExpression(subject, followers, context);
                if (left != null && right != null)
                {
                    switch (op)
                    {
                        case Token.Eql:
                            left = Eql.Create(left, right, context.Repository.StandardBoolType);
                            break;
                        case Token.Neq:
                            left = Neq.Create(left, right, context.Repository.StandardBoolType);
                            break;
                        case Token.Lss:
                            left = Lss.Create(left, right, context.Repository.StandardBoolType);
                            break;
                        case Token.Leq:
                            left = Leq.Create(left, right, context.Repository.StandardBoolType);
                            break;
                        case Token.Gtr:
                            left = Gtr.Create(left, right, context.Repository.StandardBoolType);
                            break;
                        case Token.Geq:
                            left = Geq.Create(left, right, context.Repository.StandardBoolType);
                            break;
                    }
                }
                m_Tokenizer.PopMarker();
            }
            return left;
        }
        /// <summary>
        /// Parses an Condition, eg If a==b then c else d
        /// </summary>
        /// <param name="subject">Subject of the function call</param>
        /// <param name="followers">Followers</param>
        /// <param name="context">Context for finding local variables</param>
        /// <returns>The root of the built syntax tree</returns>
        private CodeBase ConditionalExpression(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code = null;

            context.IsConst = false;
            m_Tokenizer.NextToken();
            m_Tokenizer.PushMarker();
            CodeBase conditional = Expression(subject, followers + Token.Then, context);
            m_Tokenizer.PopMarker();
            if (m_Tokenizer.Token == Token.Then)
            {
                m_Tokenizer.NextToken();
                m_Tokenizer.PushMarker();
                CodeBase theExpression = Expression(subject, followers + Token.Else, context);
                m_Tokenizer.PopMarker();
                if (m_Tokenizer.Token == Token.Else)
                {
                    m_Tokenizer.NextToken();
                    m_Tokenizer.PushMarker();
                    CodeBase elseExpression = Expression(subject, followers, context);
                    m_Tokenizer.PopMarker();
                    code = Conditional.Create(conditional, theExpression, elseExpression);
                }
                else
                {
                    m_Tokenizer.Error("'else' omitted");
                }
            }
            else
            {
                m_Tokenizer.Error("'then' omitted");
            }
            return code;
        }
        /// <summary>
        /// After an if/then/else or a relational expression, an optional '? :' may follow. Its
        /// else-branch is parsed by calling Expression again, so a ? b : c ? d : e nests as
        /// Conditional(a, b, Conditional(c, d, e)). QuestionMark is added to the followers, so
        /// lower levels stop at '?'.
        /// </summary>
        private CodeBase Expression(CodeBase subject, BitSet64<Token> followers, Context context)
        {
            CodeBase code;

            if (m_Tokenizer.Token == Token.If)
            {
                code = ConditionalExpression(subject, followers + Token.QuestionMark, context);
            }
            else
            {
                code = RelationalExpression(subject, followers + Token.QuestionMark, context);
            }
            if (m_Tokenizer.Token == Token.QuestionMark)
            {
                context.IsConst = false;

                m_Tokenizer.NextToken();
                m_Tokenizer.PushMarker();
                CodeBase thenExpression = Expression(subject, followers + Token.Colon, context);
                m_Tokenizer.PopMarker();
                if (m_Tokenizer.Token == Token.Colon)
                {
                    m_Tokenizer.NextToken();
                    m_Tokenizer.PushMarker();
                    CodeBase elseExpression = Expression(subject, followers, context);
                    m_Tokenizer.PopMarker();
                    code = Conditional.Create(code, thenExpression, elseExpression);
                }
                else
                {
                    // Without ':' the whole expression, including the part before '?', is
                    // discarded.
                    code = null;
                    m_Tokenizer.Error("':' omitted");
                }
            }
            m_Tokenizer.Accept(followers);
            return code;
        }
        /// <summary>
        /// Wraps newScope in a This node used as the implicit subject, so bare identifiers resolve
        /// as members of that type. An exception raised while building nodes becomes a tokenizer
        /// error, using the inner exception's message and stack when present, and null is returned.
        /// </summary>
        private CodeBase Expression(BitSet64<Token> followers, Context context, ComplexType newScope)
        {
            CodeBase thisCode = new VELNENEX.Core.Expression.Code.This(newScope);
            try
            {
                return Expression(thisCode, followers, context);
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    m_Tokenizer.Error(e.InnerException.Message + "\n" + e.InnerException.StackTrace);
                }
                else
                {
                    m_Tokenizer.Error(e.Message + "\n" + e.StackTrace);
                }
                return null;
            }
        }
        #endregion private methods

        /// <summary>
        /// A FunctionScope over scope and the parameter map lets Member lookups find the
        /// parameters. Empty input yields the default value of returnType. A failed conversion only
        /// warns and keeps the code. isAuto stays false, so isConst follows code.IsConst alone. The
        /// IL is emitted with the caller's paramTypes, and the Result holds the DynamicMethod, not
        /// a delegate.
        /// </summary>
        public Result ParseFunction(IRepository repository, Dictionary<string, IMember> parameter, System.Type[] paramTypes, ComplexType scope, VELNENEX.Core.Types.Type returnType)
        {
            const String methodName = "<VELNENEX-Function>: ";
            Context context = new Context(repository, scope, new FunctionScope(scope, parameter), returnType);
            CodeBase code;

            bool isAuto = false;
            if (m_Tokenizer.Token != Token.EOF)
            {
                code = Expression(new BitSet64<Token>(Token.EOF), context, scope);
            }
            else
            {
                code = null;
            }
            // ExpressionShortcut runs first, and Convert may replace code by reference with a node
            // of returnType.
            code = CodeBase.ExpressionShortcut(code);
            if (code != null && false == CodeBase.Convert(ref code, returnType))
            {
                m_Tokenizer.Warning("Function-Expression: " + m_Input + " is not compatible to type: " + returnType.Name);
            }

            bool isConst;
            if (code != null)
            {
                isConst = false == isAuto && code.IsConst;
                code = Return.Create(code);
            }
            else
            {
                isConst = false;
                code = Default.Create(returnType);
                code = Return.Create(code);
            }
            // The input text is appended to the method name, and the method returns returnType's
            // underlying value type.
            DynamicMethod method = new DynamicMethod(methodName + m_Input, returnType._UnderlyingValueType, paramTypes, typeof(Object).Module);
            ILGenerator gen = method.GetILGenerator();
            MSILGenerator codeGen = new MSILGenerator(gen);
            code.Generate(codeGen);

            return new Result(method, false, isConst, false);
        }

        /// <summary>
        /// A leading Explicit keyword marks the result explicit and non-constant. A leading Auto
        /// keyword produces no code, so the default value is emitted and isAuto is set. Unlike
        /// ParseFunction, a type mismatch warns and falls back to the default value. The emitted
        /// method takes a ComplexValue and an IDependenceTarget, and is returned as a typed
        /// delegate.
        /// </summary>
        public Result ParseExpression(VELNENEX.Core.IRepository repository, VELNENEX.Core.Types.ComplexType scope, VELNENEX.Core.Types.Type returnType, Object owner = null)
        {
            const String methodName = "<VELNENEX-Expression>: ";
            Context context = new Context(repository, scope, new ObjectScope(scope), returnType, owner);
            Delegate del;
            CodeBase code;

            bool isExplicit = false;
            bool isConst;
            bool isAuto = false;
            m_Tokenizer.Owner = owner;
            if (m_Tokenizer.Token != Token.EOF)
            {
                if (m_Tokenizer.Token == Token.Explicit)
                {
                    isExplicit = true;
                    context.IsConst = false;
                    m_Tokenizer.NextToken();
                    if (m_Tokenizer.Token != Token.EOF)
                    {
                        code = Expression(new BitSet64<Token>(Token.EOF), context, scope);
                    }
                    else
                    {
                        code = null;
                    }
                }
                else if (m_Tokenizer.Token == Token.Auto)
                {
                    isAuto = true;
                    code = null;
                    m_Tokenizer.NextToken();
                }
                else
                {
                    code = Expression(new BitSet64<Token>(Token.EOF), context, scope);
                }
            }
            else
            {
                code = null;
            }

            code = CodeBase.ExpressionShortcut(code);
            if (code != null && false == CodeBase.Convert(ref code, returnType))
            {
                String ownerPath = owner != null ? owner._FullPath('.') : "unknown";
                m_Tokenizer.Warning("Expression: \"" + m_Input + "\" Type: \"" + code.ResultType.Name + "\" is not compatible to Type: \"" + returnType.Name + "\"  Owner=" + ownerPath);
                code = null;
            }
            if (code != null)
            {
                // Explicit expressions are never reported as constant, whatever their tree says.
                isConst = (false == isExplicit && code.IsConst);
                code = Return.Create(code);
            }
            else
            {
                isConst = false;
                code = Default.Create(returnType);
                code = Return.Create(code);
            }

            // Fixed signature for every expression: the generated IL reads its arguments from
            // these two parameters.
            System.Type[] paramTypes = new System.Type[] { typeof(ComplexValue), typeof(IDependenceTarget) };
            DynamicMethod method = new DynamicMethod(methodName + m_Input, returnType._UnderlyingValueType, paramTypes, typeof(Object).Module);
            ILGenerator gen = method.GetILGenerator();
            MSILGenerator codeGen = new MSILGenerator(gen);
            code.Generate(codeGen);

            // Closes the generic ExpressionDelegate<> over the return value type. For an Int32
            // result, for example, this yields ExpressionDelegate<Int32>.
            del = method.CreateDelegate(typeof(ExpressionDelegate<>).MakeGenericType(returnType._UnderlyingValueType));

            Result result = new Result(del, isExplicit, isConst, isAuto);
            return result;
        }
    }
}
