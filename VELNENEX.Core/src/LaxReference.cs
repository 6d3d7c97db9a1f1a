/*
 * Wraps one object so that it can switch between a strong reference, which keeps it alive, and a
 * weak one, which lets the garbage collector reclaim it. Release moves a held object to the weak
 * side unless ProhibitRelease is set. Hold moves it back while it is still alive, and Target reads
 * whichever side is set.
 */
using System;
using log4net;

namespace VELNENEX.Core
{
    public class LaxReference<TTarget> where TTarget: class
    {
        private bool m_ProhibitRelease;
        private WeakReference m_WeakReference;
        private TTarget m_StrongReference;

        public LaxReference(TTarget obj)
        {
            Target = obj;
        }

        /// <summary>
        /// Setting it true also calls Hold, which returns false without effect if the object was
        /// already collected. Setting it false does not release the object.
        /// </summary>
        public bool ProhibitRelease
        {
            get { return m_ProhibitRelease; }
            set
            {
                m_ProhibitRelease = value;
                if (m_ProhibitRelease) Hold();
            }
        }

        /// <summary>
        /// A weakly held target can turn null between calls, so callers should keep the returned
        /// reference rather than read Target again. Assigning always makes the reference strong and
        /// drops any weak one.
        /// </summary>
        public TTarget Target
        {
            get
            {
                if (m_StrongReference != null) return m_StrongReference;
                if (m_WeakReference != null) return m_WeakReference.Target as TTarget;
                return null;
            }
            set
            {
                m_StrongReference = value;
                m_WeakReference = null;
            }
        }

        public bool IsAlive
        {
            get { return ((m_StrongReference != null) || ((m_WeakReference != null) && m_WeakReference.IsAlive)); }
        }
        public bool IsWeak
        {
            get { return ((m_WeakReference != null) && m_WeakReference.IsAlive); }
        }
        public bool IsStrong
        {
            get { return (m_StrongReference != null); }
        }

        public bool Collected
        {
            // Also true when neither a strong nor a weak reference is set, as after
            // assigning null.
            get { return (((m_StrongReference == null) && (m_WeakReference != null) && !m_WeakReference.IsAlive) || ((m_StrongReference == null) && (m_WeakReference == null))); }
        }

        /// <summary>
        /// transition from strong to weak reference.
        /// </summary>
        public bool Release()
        {
            if (!ProhibitRelease && (m_StrongReference != null))
            {
                if (m_WeakReference == null)
                    m_WeakReference = new WeakReference(m_StrongReference);
                else
                    m_WeakReference.Target = m_StrongReference;

                m_StrongReference = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// transition from weak to strong reference. If
        /// value is already collected, this call will fail.
        /// </summary>
        public bool Hold()
        {
            // An object that is already strongly held counts as success and is left unchanged.
            if ((m_StrongReference != null) || ((m_WeakReference != null) && m_WeakReference.IsAlive))
            {
                if ((m_WeakReference != null) && m_WeakReference.IsAlive)
                {
                    m_StrongReference = (TTarget)m_WeakReference.Target;
                    m_WeakReference = null;
                    return true;
                }
                else
                    return true;
            }
            else

                return false;
        }
    }
}
