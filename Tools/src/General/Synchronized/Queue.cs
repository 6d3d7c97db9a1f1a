namespace Tools.General.Synchronized
{
    /// <summary>
    /// First-in first-out queue that may be used from several threads at once. Dequeue does not
    /// block: on an empty queue it returns default(T) (null for classes).
    /// </summary>
    public class Queue<T>
    {
        private readonly System.Collections.Generic.Queue<T> m_Items = new System.Collections.Generic.Queue<T>();

        public void Enqueue(T item)
        {
            lock (m_Items)
                m_Items.Enqueue(item);
        }

        public T Dequeue()
        {
            lock (m_Items)
                return m_Items.Count > 0 ? m_Items.Dequeue() : default(T);
        }
    }
}
