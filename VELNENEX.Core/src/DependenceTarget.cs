/*
 * Keeps the backward side of dependency links for a target: the list of sources it was registered
 * with, plus the calculated flag and the nesting counter used by evaluating subclasses. Invalidate
 * and Evaluate(source) do nothing here and are overridden by subclasses such as
 * DependenceTargetHandler. Evaluate() clears all source links before calling Evaluate(null).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using VELNENEX.Core.Serialization;


namespace VELNENEX.Core
{
    public class DependenceTarget : IDependenceTarget
    {

        protected bool m_Calculated;
        protected int m_Calculating;

        protected List<IDependenceSource> m_DependenceSources;

        public DependenceTarget()
        {
            m_Calculated = false;
            m_Calculating = 0;
            m_DependenceSources = null;
        }

        public bool Calculated {
            get { return m_Calculated; }
            set { m_Calculated = value; }
        }

        public int Calculating
        {
            get { return m_Calculating; }
            set { m_Calculating = value; }
        }

        public List<IDependenceSource> DependenceSources
        {
            get { return m_DependenceSources; }
            set { m_DependenceSources = value; }
        }


        public bool ContainsSource(IDependenceSource property)
        {
            return ( m_DependenceSources != null && m_DependenceSources.Contains(property) );
        }

        /// <summary>
        /// Duplicates are skipped and the list is created on first use; the source's own target
        /// list is not touched.
        /// </summary>
        public void AddSource(IDependenceSource property)
        {
            if (!ContainsSource(property))
            {
                if (m_DependenceSources == null)
                {
                    m_DependenceSources = new List<IDependenceSource>();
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
        /// Asks each source to drop this target without discarding its list, then empties this list
        /// but keeps it allocated.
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
        /// Runs RemoveDependencies, then releases the list itself.
        /// </summary>
        public void DeleteDependencies()
        {
            RemoveDependencies();
            m_DependenceSources = null;
        }

        public virtual void Invalidate()
        {
        }

        /// <summary>
        /// Because the links are cleared first, the evaluation starts with no recorded sources.
        /// </summary>
        public virtual void Evaluate()
        {
            RemoveDependencies();
            Evaluate(null);
        }

        public virtual void Evaluate(IDependenceSource source)
        {
        }
    }
}
