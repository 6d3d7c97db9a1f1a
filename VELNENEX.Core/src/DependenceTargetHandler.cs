/*
 * Adapts a callback into a dependence target that runs the callback each time it is evaluated,
 * passing the triggering source, or null when it is evaluated through Evaluate().
 */
using System;

namespace VELNENEX.Core
{
    public class DependenceTargetHandler : DependenceTarget
    {
        private Action<IDependenceSource> m_Action;

        public DependenceTargetHandler(Action<IDependenceSource> action)
        {
            m_Action = action;
        }

        public override void Evaluate(IDependenceSource source)
        {
            if (m_Action != null)
            {
                m_Action(source);
            }
        }
    }
}
