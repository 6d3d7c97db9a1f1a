/*
 * Keeps the forward side of dependency links: the list of targets to invalidate and re-evaluate
 * when this source changes. AddTarget links both sides by also calling the target's AddSource,
 * while RemoveTarget edits only this side. EvalTargets hands the list off before notifying, so a
 * target must register again to be notified the next time. Each instance gets a sequential numeric
 * ID from a static counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public class DependenceSource : IDependenceSource
    {
        /// <summary>
        /// Counter shared by all instances; the first instance constructed gets ID 1.
        /// </summary>
        private static ulong _s_ID = 0;
        protected ulong _m_ID;

        public DependenceSource()
        {
                _s_ID++;
                _m_ID = _s_ID;      
        }

        public ulong _ID
        {
            get { return _m_ID; }
        }


        private List<IDependenceTarget> m_DependenceTargets = null;
        public IEnumerable<IDependenceTarget> DependenceTargets
        {
            get { return m_DependenceTargets; }
        }

        /// <summary>
        /// Returns "&lt;No Targets&gt;" when no target list has been created.
        /// </summary>
        public string TargetsToString()
        {
            StringBuilder sb = new StringBuilder();

            if (DependenceTargets != null)
            {
                foreach (IProperty prop in DependenceTargets) 
                {
                    if(sb.Length > 0)
                    {
                        sb.Append(", ");
                    }

                }
            }
            else
            {
                sb.Append("<No Targets>");
            }
            return sb.ToString();
        }

        public bool ContainsTarget(IDependenceTarget property)
        {
            return ( m_DependenceTargets!=null && property!=null && m_DependenceTargets.Contains(property));
        }

        /// <summary>
        /// Null and duplicate targets are ignored; a new target is appended and told about this
        /// source, which makes the link two-sided.
        /// </summary>
        public virtual void AddTarget(IDependenceTarget property)
        {
            if (property == null)
            {
                return;
            }

            if (!ContainsTarget(property))
            {
                if (m_DependenceTargets == null)
                {
                    m_DependenceTargets = new List<IDependenceTarget>();
                }

                m_DependenceTargets.Add(property);
                property.AddSource(this);
            }
        }


        /// <summary>
        /// Removes the target from this side only; with finalRemove, a list left empty is dropped,
        /// so DependenceTargets then returns null.
        /// </summary>
        public void RemoveTarget(IDependenceTarget property, bool finalRemove = false)
        {
            if (m_DependenceTargets != null && property != null)
            {
                m_DependenceTargets.Remove(property);
                if (finalRemove && m_DependenceTargets.Count == 0)
                {
                    m_DependenceTargets = null;
                }
            }
        }

        /// <summary>
        /// Hands every target over to dst. This list is detached first, then each target forgets
        /// this source and dst.AddTarget relinks it both ways. Nothing happens when dst is null or
        /// there are no targets.
        /// </summary>
        public void MoveTargets(IDependenceSource dst)
        {
            if ((m_DependenceTargets != null) && (m_DependenceTargets.Count > 0) && (dst != null))
            {
                List<IDependenceTarget> targets = m_DependenceTargets;
                m_DependenceTargets = null;

                foreach (IDependenceTarget target in targets)
                {
                    target.RemoveSource(this);
                    dst.AddTarget(target);
                }
            }
        }

        /// <summary>
        /// Detaches the list before notifying, so targets that register again during Evaluate go
        /// into a fresh list. Every target is invalidated before any is evaluated: with targets A
        /// and B the order is A.Invalidate, B.Invalidate, A.Evaluate(this), B.Evaluate(this).
        /// </summary>
        public void EvalTargets()
        {
            if ((m_DependenceTargets != null) && (m_DependenceTargets.Count > 0))
            {
                List<IDependenceTarget> targets = m_DependenceTargets;
                m_DependenceTargets = null;

                foreach (IDependenceTarget target in targets)
                {
                    target.Invalidate();
                }

                foreach (IDependenceTarget target in targets)
                {
                    target.Evaluate(this);
                }
            }
        }

        /// <summary>
        /// Invalidates the targets but, unlike EvalTargets, keeps them linked.
        /// </summary>
        public void InvalidateTargets()
        {
            if ((m_DependenceTargets != null) && (m_DependenceTargets.Count > 0))
            {
                List<IDependenceTarget> targets = m_DependenceTargets;
                foreach (IDependenceTarget target in targets)
                {
                    target.Invalidate();
                }
            }
        }
    }
}
