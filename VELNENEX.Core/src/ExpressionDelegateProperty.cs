/*
 * Holds an expression delegate compiled from the text stored in the owning complex value. Evaluate
 * calls Compile, which parses that text in the environment's scope for its result type. Compile
 * copies the parser's explicit, const and auto flags back onto the environment, and Evaluate
 * stores the resulting delegate as this property's value. Evaluation runs at most once until the
 * calculated flag is cleared.
 */
using System;
using VELNENEX.Core.Types;
using VELNENEX.Core.Expression;

namespace VELNENEX.Core
{
    public class ExpressionDelegateProperty<TPropertyType, TParentIndexType> : TargetProperty<ExpressionDelegate<TPropertyType>, TParentIndexType>
    {
       
        public ExpressionDelegateProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, ExpressionDelegate<TPropertyType> initExpression, ExpressionDelegate<TPropertyType> expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        /// <summary>
        /// The parent must be an IComplexProperty whose ComplexValue is an IExpressionEnvironment;
        /// otherwise a null reference is dereferenced and Evaluate's catch reports it. The This and
        /// target parameters are not used.
        /// </summary>
        public ExpressionDelegate<TPropertyType> Compile(ComplexValue This, IDependenceTarget target)
        {
            ExpressionDelegate<TPropertyType> res;
            IComplexProperty pprop = _Parent as IComplexProperty;

            IExpressionEnvironment cv = pprop.ComplexValue as IExpressionEnvironment;
            Core.Expression.Parser parser;
            IValueProperty<string> ev = cv._ExpressionText;


            if (ev != null)
            {
                parser = new Core.Expression.Parser(ev.GetValue(this));
            }
            else
            {
                parser = new VELNENEX.Core.Expression.Parser(""); //Force compilation errors ...
            }


            ComplexType cmp_scope = cv._EnvironmentScope;

            Expression.Parser.Result ptr = parser.ParseExpression(_Repository, cmp_scope, cv._ResultType, pprop._This);

            cv._IsExplicit = ptr.IsExplicit;
            cv._IsConst = ptr.IsConst;
            cv._IsAuto = ptr.IsAuto;
            // Throws InvalidCastException if the parser's delegate is not of this exact delegate
            // type.
            res = (ExpressionDelegate<TPropertyType>)ptr.Delegate;

            return res;
        }

        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
        }

        /// <summary>
        /// Allows nesting while the counter is at most 13. Unlike the result properties, it sets
        /// m_Calculated on every exit, nested exits included.
        /// </summary>
        public override void Evaluate(IDependenceSource source)
        {
            if (!m_Calculated)
            {
                if (m_Calculating <= 13)
                {
                    m_Calculating++;
                    try
                    {
                        // When the global no-parse switch is set, the value stays unchanged but is
                        // still marked calculated.
                        if (!Object._DontParseExpressions)
                        {
                            Value = Compile(_This, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ERROR: {0} - \n{1}\n  -------\n{2}", ex.Message, ex.StackTrace, ex.InnerException);
                    }
                    finally
                    {
                        m_Calculating--;
                        m_Calculated = true;
                    }
                }
            }
        }
    }
}
