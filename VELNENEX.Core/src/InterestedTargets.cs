/*
 * Collects dependence targets and notifies them in two phases: every target is invalidated first,
 * then every target is evaluated. The list is created on the first non-null Add, so an unused
 * instance allocates nothing.
 */
using System.Collections.Generic;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public struct InterestedTargets
    {
        private List<IDependenceTarget> m_Targets;

        public void Add(IDependenceTarget target)
        {
            if (target != null)
            {
                if (m_Targets == null)
                {
                    m_Targets = new List<IDependenceTarget>(1);
                }
                m_Targets.Add(target);
            }
        }

        public void Evaluate()
        {
            if (m_Targets != null)
            {
                // Detaching the list before notifying means targets added during notification
                // start a new batch instead of changing the list being iterated.
                List<IDependenceTarget> list = m_Targets;
                m_Targets = null;

                foreach (IDependenceTarget t in list)
                {
                    t.Invalidate();
                }

                foreach (IDependenceTarget t in list)
                {
                    t.Evaluate();
                }
            }
        }
    }
}
