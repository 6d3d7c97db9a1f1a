/*
 * Computes a container-valued property on demand from an expression delegate and keeps its
 * dependency bookkeeping. Reading Value calls Evaluate unless an evaluation is already running.
 * Evaluate runs the delegate with the complex scope, reparents every returned child to this
 * property and stores the result. m_Calculating counts nested evaluations and m_Calculated marks
 * the value as current, so the flag must be cleared, for example by Invalidate, before the value
 * is recomputed. Sources are recorded through AddSource and unlinked by RemoveDependencies at the
 * start of each outermost evaluation.
 */
using System;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using VELNENEX.Core.Serialization;
using VELNENEX.Core.Expression;

namespace VELNENEX.Core
{
    public class ContainerTargetProperty<TPropertyType, TParentIndexType> : ContainerSourceProperty<TPropertyType, TParentIndexType>, IExpressionTargetProperty
    {

        /// <summary>
        /// Upper bound on nested Evaluate calls; a static field in a generic class exists once per
        /// closed generic type, so each TPropertyType/TParentIndexType pair keeps its own copy.
        /// </summary>
        protected static int m_MaxRecursions = 13;

        /// <summary>
        /// Hides an inherited MaxRecursions; the internal setter changes only the bound used by
        /// this class's Evaluate.
        /// </summary>
        public new static int MaxRecursions
        {
            get { return m_MaxRecursions; }
            internal set { m_MaxRecursions = value; }
        }


        /// <summary>
        /// True once an outermost evaluation has finished; Evaluate skips all work while it stays
        /// true.
        /// </summary>
        protected bool m_Calculated;
        /// <summary>
        /// Nesting depth of running evaluations; 0 means idle, and both the Value getter and
        /// Invalidate treat any positive count as busy.
        /// </summary>
        protected int m_Calculating;


        /// <summary>
        /// Sources this target was registered with; stays null until the first AddSource.
        /// </summary>
        protected System.Collections.Generic.List<IDependenceSource> m_DependenceSources;


        public bool Calculated {
            get { return m_Calculated; }
            set { m_Calculated = value; }
        }

        public int Calculating
        {
            get { return m_Calculating; }
            set { m_Calculating = value; }
        }


        private ExpressionDelegate<ContainerValue<IValueProperty<TPropertyType>>> m_Expression;

        /// <summary>
        /// Shared setup for the public constructors: the property starts uncalculated, idle and
        /// with no sources.
        /// </summary>
        private ContainerTargetProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
         : base(propertyType, parent, parentIndex)
        {
            m_Calculated = false;
            m_Calculating = 0;
            m_DependenceSources = null;
        }

        public ContainerTargetProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, ExpressionDelegate<ContainerValue<IValueProperty<TPropertyType>>> expression)
        : this(propertyType, parent, parentIndex)
        {
            m_Expression = expression;
        }

        /// <summary>
        /// Accepts an untyped delegate; a delegate of any other type becomes a null expression
        /// through the as-cast, and Evaluate then does nothing.
        /// </summary>
        public ContainerTargetProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, Delegate expression)
        : this(propertyType, parent, parentIndex, expression as ExpressionDelegate<ContainerValue<IValueProperty<TPropertyType>>>)
        {
        }

        public override ContainerValue<IValueProperty<TPropertyType>> Value
        {
            // While an evaluation is running the stored value is returned without recomputing, so
            // an expression that reads its own property gets the previous result instead of
            // recursing.
            get
            {
                if (m_Calculating <= 0)
                {
                    Evaluate();
                }
                return base.Value;
            }

            set
            {
                base.Value = value;
            }
        }

        /// <summary>
        /// Does nothing when another property reports a modification.
        /// </summary>
        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
        }


        public ExpressionDelegate<ContainerValue<IValueProperty<TPropertyType>>> Expression
        {
            get
            {
                return m_Expression;
            }

            set
            {
                m_Expression = value;
            }
        }

        public Delegate _Expression
        {
            get
            {
                return m_Expression;
            }

            set
            {
                // Uses the same as-cast as the untyped constructor, so a delegate of the wrong
                // type clears the expression.
                m_Expression = value as ExpressionDelegate<ContainerValue<IValueProperty<TPropertyType>>>;
            }
        }


        public System.Collections.Generic.List<IDependenceSource> DependenceSources
        {
            get
            {
                return m_DependenceSources;
            }

            set
            {
                m_DependenceSources = value;
            }
        }


        public bool ContainsSource(IDependenceSource property)
        {
            return (m_DependenceSources != null) && m_DependenceSources.Contains(property);
        }

        /// <summary>
        /// Ignores duplicates and creates the list on first use; only this side of the link is
        /// recorded.
        /// </summary>
        public void AddSource(IDependenceSource property)
        {
            if (!ContainsSource(property))
            {
                if (m_DependenceSources == null)
                {
                    m_DependenceSources = new System.Collections.Generic.List<IDependenceSource>();
                }
                m_DependenceSources.Add(property);
            }
        }

        public void RemoveSource(IDependenceSource property)
        {
            if (m_DependenceSources != null)
            {
                m_DependenceSources.Remove(property);
            }
        }

        /// <summary>
        /// Unlinks this target from every source with finalRemove false, so each source keeps its
        /// possibly empty list, then empties this list but keeps it allocated.
        /// </summary>
        public void RemoveDependencies()
        {
            if ((m_DependenceSources != null) && (m_DependenceSources.Count > 0))
            {
                foreach (IDependenceSource source in m_DependenceSources)
                {
                    source.RemoveTarget(this, false);
                }
                m_DependenceSources.Clear();
            }
        }

        /// <summary>
        /// Also drops the list, so ContainsSource returns false and the next AddSource allocates a
        /// fresh one.
        /// </summary>
        public void DeleteDependencies()
        {
            RemoveDependencies();
            m_DependenceSources = null;
        }

        /// <summary>
        /// Acts only on a finished, idle value: it clears the flag and passes the invalidation on
        /// to this property's own targets. A repeated call does nothing because m_Calculated is
        /// already false.
        /// </summary>
        public void Invalidate()
        {
            if (m_Calculated && m_Calculating <= 0)
            {
                m_Calculated = false;
                InvalidateTargets();
            }
        }

        public virtual void Evaluate(IDependenceSource source)
        {
            if (m_Expression != null && !m_Calculated)
            {
                if (m_Calculating < MaxRecursions)
                {
                    // Only the outermost call clears the old source links; nested calls keep the
                    // links made by the run that contains them.
                    if (m_Calculating <= 0)
                    {
                        RemoveDependencies();
                    }

                    // Trace: an outer call goes from 0 to 1 and clears links. If the expression
                    // reaches Evaluate again, that call goes from 1 to 2 without clearing, drops
                    // back to 1 in finally and leaves m_Calculated false. Only the outer call's
                    // return to 0 marks the value calculated.
                    m_Calculating++;
                    try
                    {
                        if (m_Expression != null)
                        {
                            ContainerValue<IValueProperty<TPropertyType>> res = m_Expression(_ComplexScope, this);
                            if (res != null)
                            {
                                // Each element is cast to ChildProperty<int>; any other element
                                // type throws InvalidCastException, which the catch below reports.
                                foreach (ChildProperty<int> prop in res)
                                {
                                    prop._Parent = this;
                                }
                            }

                            Value = res;
                        }
                    }

                    catch (Exception ex)
                    {
                        // The error is written to the console and swallowed; finally still runs,
                        // so a failing outermost run is marked calculated and is not retried while
                        // the flag stays set.
                        Console.WriteLine("ERROR: {0} - \n{1}\n  -------\n{2}", ex.Message, ex.StackTrace, ex.InnerException);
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
        /// Evaluates without naming a triggering source; the source argument is not used by the
        /// body above.
        /// </summary>
        public virtual void Evaluate()
        {
            Evaluate(null);
        }

    }
}
