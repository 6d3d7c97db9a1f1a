/*
 * Computes a typed result by running the delegate held in a companion ExpressionDelegateProperty
 * built with this property's parent and index. The companion is created lazily unless the owning
 * object is frozen, so on a frozen object without a companion this property never evaluates.
 * Evaluate fetches the compiled delegate, runs it against the owning object and stores the result,
 * bounding recursion and reporting errors to the console. SetConstValue skips compilation: it
 * writes a fixed value and wires the text, delegate and result properties together.
 */
using VELNENEX.Core.Types;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Serialization;
using System;


namespace VELNENEX.Core
{
    public class ExpressionResultProperty<TPropertyType, TParentIndexType> : TargetProperty<TPropertyType, TParentIndexType>, IExpressionResultProperty<TPropertyType>
    {

        private ExpressionDelegateProperty<TPropertyType, TParentIndexType> m_ExpressionDelegateProp = null;


        public ExpressionResultProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression, ExpressionDelegate<TPropertyType> expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }


        public ExpressionDelegateProperty<TPropertyType, TParentIndexType> ExpressionDelegateProp
        {

            get
            {
                if (m_ExpressionDelegateProp == null && !_This._IsFrozen)
                {
                    // Created with no property type and with neither an initial nor a compiled
                    // expression.
                    m_ExpressionDelegateProp = new ExpressionDelegateProperty<TPropertyType, TParentIndexType>(null, _Parent, _ParentIndex, null, null);
                }
                return m_ExpressionDelegateProp;
            }

            internal set
            {
                    m_ExpressionDelegateProp = value;
            }
        }

        public Delegate _ExpressionDelegateProp
        {
            get
            {
                return ExpressionDelegateProp.Value;
            }
        }

        public override TPropertyType Value {
            get { return base.Value; }

            set
            {
                base.Value  = value;
            }
        }

        public override void Evaluate(IDependenceSource source)
        {
            if (ExpressionDelegateProp != null && !m_Calculated)
            {
                // Nested calls decrement the counter without marking the value calculated, so only
                // completion of the outermost call sets m_Calculated.
                if (m_Calculating < MaxRecursions)
                {
                    m_Calculating++;

                    try
                    {
                        TPropertyType value;
                        ExpressionDelegate<TPropertyType> exp = ExpressionDelegateProp.GetValue(this);
                        if (exp != null)
                        {
                            value = exp(_This, this);
                        }
                        else
                        {
                            // A missing delegate stores the type's default, for example 0 for int
                            // or null for a reference type.
                            value = default(TPropertyType);
                        }
                        Value = value;

                    }
                    catch (Exception ex)
                    {
                        // Unlike the container variant, inner exceptions are not printed; the
                        // failure is swallowed and finally still runs.
                        Console.WriteLine("ERROR: {0} - \n{1}", ex.Message, ex.StackTrace);
                    }
                    finally
                    {
                        m_Calculating--;
                        if (m_Calculating <= 0)
                        {
                            m_Calculated = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also tears down the companion, so the next access to ExpressionDelegateProp creates a
        /// new one unless the object is frozen.
        /// </summary>
        public override void DeleteDependencies()
        {
            base.DeleteDependencies();
            if (m_ExpressionDelegateProp != null)
            {
                m_ExpressionDelegateProp.DeleteDependencies();
                m_ExpressionDelegateProp = null;
            }
        }

        /// <summary>
        /// The parent must be an IComplexProperty whose ComplexValue is an
        /// ExpressionValue&lt;TPropertyType&gt;, or the first dereference throws before anything is
        /// set. The expression text and flags are written first, and _IsAuto is always cleared.
        /// </summary>
        public void SetConstValue(string expression, TPropertyType val, bool isExplicit=false, bool isConst=true)
        {
            IComplexProperty pprop = _Parent as IComplexProperty;
            ExpressionValue<TPropertyType> cv = pprop.ComplexValue as ExpressionValue<TPropertyType>;
            cv._prop_Expression._Value = expression;
            cv._IsConst = isConst;
            cv._IsExplicit = isExplicit;
            cv._IsAuto = false;

            try
            {
                // Calculating stays raised while the value is assigned and the links are made;
                // finally lowers it again even on failure.
                Calculating++;
                Value = val;

                if (ExpressionDelegateProp != null)
                {
                    // Makes this property a target of the delegate property, and the delegate
                    // property a target of the expression text property, giving the chain text →
                    // delegate → result.
                    ExpressionDelegateProp.AddTarget(this);
                    cv._prop_Expression.AddTarget(ExpressionDelegateProp);
                }
            }

            finally
            {
                // With the flag set, Evaluate's !m_Calculated check keeps it from overwriting the
                // constant.
                Calculated = true;
                Calculating--;
            }
        }
    }

}
