/*
 * Uses the same result-from-delegate scheme as ExpressionResultProperty, but built on
 * GossipProperty. Each stored result that differs from the previous one therefore re-evaluates
 * this property's targets and raises value-changed at once. The companion
 * ExpressionDelegateProperty is created lazily unless the owner is frozen, and it has no setter
 * here. SetConstValue writes fixed text, flags and value, and links text, delegate and result.
 */
using VELNENEX.Core.Types;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Serialization;
using System;


namespace VELNENEX.Core
{
    public class GossipResultProperty<TPropertyType, TParentIndexType> : GossipProperty<TPropertyType, TParentIndexType>, IExpressionResultProperty<TPropertyType>
    {

        private ExpressionDelegateProperty<TPropertyType, TParentIndexType> m_ExpressionDelegateProp = null;


        public GossipResultProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression, ExpressionDelegate<TPropertyType> expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }


        public ExpressionDelegateProperty<TPropertyType, TParentIndexType> ExpressionDelegateProp
        {

            get
            {
                if (m_ExpressionDelegateProp == null && !_This._IsFrozen)
                {
                    m_ExpressionDelegateProp = new ExpressionDelegateProperty<TPropertyType, TParentIndexType>(null, _Parent, _ParentIndex, null, null);
                }
                return m_ExpressionDelegateProp;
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

            // Goes through GossipProperty's setter, which calls SetValue with notification and
            // modification push enabled.
            set { base.Value  = value; }
        }

        public override void Evaluate(IDependenceSource source)
        {
            // With a frozen owner and no companion yet, the getter returns null and nothing is
            // evaluated.
            if ((ExpressionDelegateProp != null) && (!m_Calculated))
            {
                if (m_Calculating < MaxRecursions)
                {
                    // Trace: an outer call goes from 0 to 1. A nested call reached while the
                    // expression runs goes to 2 and back to 1 without marking the value
                    // calculated. The outer finally brings the counter to 0 and sets m_Calculated.
                    m_Calculating++;

                    try
                    {
                        TPropertyType value;
                        ExpressionDelegate<TPropertyType> exp = ExpressionDelegateProp.GetValue(this);
                        if (exp != null)
                        {
                            value = exp( _This, this );
                        }
                        else
                        {
                            // For a reference type the default is null, which clears a non-null
                            // current value and still evaluates targets.
                            value = default(TPropertyType);
                        }
                        // A changed result reaches dependents here, while this evaluation is still
                        // counted as running.
                        Value = value;

                    }

                    catch (Exception ex)
                    {
                        // Errors are reported without inner exception details and swallowed.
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
        /// Also drops the companion, which is recreated on the next access unless the owner is
        /// frozen.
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
        /// Requires the parent's ComplexValue to be an ExpressionValue&lt;TPropertyType&gt;. The
        /// assignment inside the try goes through GossipProperty, so a differing constant notifies
        /// targets at once. Finally then marks the value calculated, so Evaluate skips it while the
        /// flag stays set.
        /// </summary>
        public void SetConstValue(string expression, TPropertyType val, bool isExplicit = false, bool isConst = true)
        {
            IComplexProperty pprop = _Parent as IComplexProperty;
            ExpressionValue<TPropertyType> cv = pprop.ComplexValue as ExpressionValue<TPropertyType>;
            cv._prop_Expression._Value = expression;
            cv._IsConst = isConst;
            cv._IsExplicit = isExplicit;
            cv._IsAuto = false;

            try
            {
                Calculating++;
                Value = val;

                if (ExpressionDelegateProp != null)
                {
                    ExpressionDelegateProp.AddTarget(this);
                    cv._prop_Expression.AddTarget(ExpressionDelegateProp);
                }
            }

            finally
            {
                Calculated = true;
                Calculating--;
            }
        }
    }
}
