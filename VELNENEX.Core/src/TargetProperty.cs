/*
 * Property whose value comes from an expression delegate invoked with the complex scope and this
 * property. Reading Value evaluates lazily when no evaluation is running. Evaluate drops old
 * dependencies at the outermost level, invokes the expression, stores the result through Value,
 * and marks the property calculated when the outermost run ends. m_Calculating counts nested runs,
 * capped by MaxRecursions, so a cycle among computed properties stops instead of recursing without
 * end. Invalidate clears Calculated and invalidates targets, so the next read recomputes.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using Tools.General;

namespace VELNENEX.Core
{
	public class TargetProperty<TPropertyType, TParentIndexType>
	: SourceProperty<TPropertyType, TParentIndexType>
	, IExpressionTargetProperty
	, IDependenceTarget
	{
		/// <summary>
		/// Static in a generic class, so it is shared by all instances of one closed TargetProperty
		/// type.
		/// </summary>
		protected static int                                  m_MaxRecursions = 13;
		/// <summary>
		/// True after the outermost evaluation has finished; while it holds, Evaluate does nothing.
		/// </summary>
		protected bool                                        m_Calculated;
		/// <summary>
		/// Number of evaluations of this property currently running; 0 when idle.
		/// </summary>
		protected int                                         m_Calculating;
		/// <summary>
		/// Stays null until the first AddSource, so every use checks for null.
		/// </summary>
		protected List<IDependenceSource>                     m_DependenceSources;
		ExpressionDelegate<TPropertyType>                     m_Expression;

		TargetProperty(VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression)
		: base (propertyType, parent, parentIndex, initExpression)
		{
			m_Calculated = false;
			m_Calculating = 0;
			m_DependenceSources = null;
		}
		
		public TargetProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression, ExpressionDelegate<TPropertyType> expression)
		: this(propertyType, parent, parentIndex, initExpression)
		{
			m_Expression = expression;
		}

		/// <summary> form used by the property factories </summary>
		public TargetProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression)
		: this(propertyType, parent, parentIndex, initExpression is TPropertyType ? (TPropertyType)initExpression : default(TPropertyType), expression as ExpressionDelegate<TPropertyType>)
		{
		}
		
		public static int MaxRecursions
		{
			get { return m_MaxRecursions; }
			internal set { m_MaxRecursions = value; }
		}

		public bool Calculated
		{
			get { return m_Calculated; }
			set { m_Calculated = value; }
		}
		
		public int Calculating
		{
			get { return m_Calculating; }
			set { m_Calculating = value; }
		}

		/// <summary>
		/// While this property is being evaluated, the get returns the stored value without
		/// evaluating, so an expression reading its own property sees the old value.
		/// </summary>
		public override TPropertyType Value
		{
			get
			{
				if (m_Calculating <= 0)
				{
					Evaluate ();
				}
				return base.Value;
			}
			set { base.Value = value; }
		}
		
		public override void PropertyModified (IPropertyBase sender, object oldValue)
		{
			//No recalculation of Targets here, because invalidation of Targets is performed in calculation of property
		}
		public ExpressionDelegate<TPropertyType> Expression
		{
			get { return m_Expression; }
			set { m_Expression = value; }
		}
		public Delegate _Expression
		{
			get { return m_Expression; }
			set { m_Expression = value as ExpressionDelegate<TPropertyType>; }
		}

		public List<IDependenceSource> DependenceSources
		{
			get { return m_DependenceSources; }
			set { m_DependenceSources = value; }
		}

		public bool ContainsSource (IDependenceSource property)
		{
			return m_DependenceSources != null && m_DependenceSources.Contains (property);
		}

		public void AddSource (IDependenceSource property)
		{
			if (!ContainsSource (property))
			{
				if (m_DependenceSources == null)
				{
					m_DependenceSources = new List<IDependenceSource> ();
				}
				m_DependenceSources.Add (property);
			}
		}

		public void RemoveSource (IDependenceSource property)
		{
			if (m_DependenceSources != null)
			{
				m_DependenceSources.Remove (property);
			}
		}
		
		/// <summary>
		/// Passes false to RemoveTarget and keeps the emptied list for reuse.
		/// </summary>
		public void RemoveDependencies ()
		{
			if (m_DependenceSources != null && m_DependenceSources.Count > 0)
			{
				foreach (IDependenceSource exr in m_DependenceSources)
				{
					exr.RemoveTarget (this, false);
				}
				m_DependenceSources.Clear ();
			}
		}
		
		/// <summary>
		/// Passes true to RemoveTarget and also sets the list to null.
		/// </summary>
		public virtual void DeleteDependencies ()
		{
			if (m_DependenceSources != null)
			{
				if (m_DependenceSources.Count > 0)
				{
					foreach (IDependenceSource exr in m_DependenceSources)
					{
						exr.RemoveTarget (this, true);
					}
					m_DependenceSources.Clear ();
				}
				m_DependenceSources = null;
			}
		}

		/// <summary>
		/// Acts only on a calculated property outside evaluation, so a property that is already
		/// invalid does not pass invalidation on again.
		/// </summary>
		public void Invalidate ()
		{
			if (Calculated && m_Calculating <= 0)
			{
				Calculated = false;
				InvalidateTargets ();
			}
		}
		/// <summary>
		/// Runs only with an expression, when not calculated, and below MaxRecursions. With the
		/// default 13, evaluation that leads back into this property nests until m_Calculating
		/// reaches 13, after which further calls return at once.
		/// </summary>
		public virtual void Evaluate (IDependenceSource source)
		{
			if (m_Expression != null && !Calculated && m_Calculating < m_MaxRecursions)
			{
				if (m_Calculating <= 0)
				{
					// Dependencies are cleared only at the outermost level, so a nested run does
					// not empty the list during the outer run.
					RemoveDependencies ();
				}
				++m_Calculating;
				try
				{
					if (m_Expression != null)
					{
						TPropertyType val = m_Expression.Invoke (_ComplexScope, this);
						// Stored through Value, so an equal result raises nothing and a changed
						// one re-evaluates targets and fires ValueChanged.
						Value = val;
					}
				}
				catch (Exception ex)
				{
					// Exceptions from the expression are logged, the inner exception preferred,
					// and the previous value is kept.
					if (ex.InnerException != null)
					{
						Console.WriteLine  ("ERROR: {0}\n{1}", ex.InnerException.Message, ex.InnerException.StackTrace);
					}
					else
					{
						Console.WriteLine  ("ERROR: {0}\n{1}", ex.Message, ex.StackTrace);
					}
				}
				finally
				{
					// Runs even after an exception, so a failing expression is marked calculated
					// and is not retried until invalidated.
					if (--m_Calculating <= 0)
					{
						Calculated = true;
					}
				}
			}
		}
		public virtual void Evaluate ()
		{
			Evaluate (null);
		}
	}
}
