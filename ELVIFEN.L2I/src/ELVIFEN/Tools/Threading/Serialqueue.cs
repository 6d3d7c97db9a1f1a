using System;
using System.Threading.Tasks;

namespace ELVIFEN.Tools.Threading
{
    public sealed class SerialQueue
    {
        private static object padlock = new object();
        private static SerialQueue instance = null;

        public static SerialQueue Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        // Checked again inside the lock so concurrent first callers create only
                        // one instance.
                        if (instance == null)
                        {
                            instance = new SerialQueue();
                        }
                    }
                }
                return instance;
            }
        }

        readonly object _locker = new object();
        /// <summary>
        /// Held weakly, so the queue does not keep the last task alive; once it has been collected,
        /// the next call starts a new chain with Task.Run.
        /// </summary>
        readonly WeakReference<Task> _lastTask = new WeakReference<Task>(null);

        public Task Enqueue(Action action)
        {
            // Wrapped as a function so actions share the same chain as functions.
            return this.Enqueue(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Enqueues a single synchronous function on a task queue.
        /// </summary>
        /// <param name="function">The synchronous function the task queue will call..</param>
        /// <returns>A task which can be awaited on for the completion of the action or which will throw an exception if your synchronous action does throw.</returns>
        public Task<T> Enqueue<T>(Func<T> function)
        {
            // Reading and replacing _lastTask under one lock keeps two callers from chaining onto
            // the same predecessor and running side by side.
            lock (_locker)
            {
                Task task;
                Task<T> next;
                if (_lastTask.TryGetTarget(out task))
                {
                    // ContinueWith runs whether the previous item succeeded, faulted or was
                    // canceled, so one failure never stops later items, and each returned task
                    // carries only its own result or exception. ExecuteSynchronously lets it run
                    // on the thread that finished the predecessor.
                    next = task.ContinueWith(_ => function(), TaskContinuationOptions.ExecuteSynchronously);
                }
                else
                {
                    next = Task.Run(function);
                }

                _lastTask.SetTarget(next);
                return next;
            }
        }


        /// <summary>
        /// Enqueues a single asynchronous function on a task queue.
        /// </summary>
        /// <param name="asyncAction">The asynchronous action the task queue will call.</param>
        /// <returns>A task which can be awaited on for the completion of the action or, if the action throws an exception, which the exception can be handled.</returns>
        public Task Enqueue(Func<Task> asyncAction)
        {
            lock (_locker)
            {
                Task next;
                if (_lastTask.TryGetTarget(out Task task))
                {
                    // Unwrap makes next finish when the returned task finishes, so the following
                    // item waits for the whole asynchronous work, not only its start.
                    next = task.ContinueWith(_ => asyncAction(), TaskContinuationOptions.ExecuteSynchronously).Unwrap();
                }
                else
                {
                    next = Task.Run(asyncAction);
                }

                _lastTask.SetTarget(next);
                return next;
            }
        }

        /// <summary>
        /// Enqueues a single asynchronous function on a task queue.
        /// </summary>
        /// <param name="asyncFunction">The asynchronous function the task queue will call.</param>
        /// <returns>A task which can be awaited on for the completion of the action or which will throw an exception if your asynchronous function does there's an exception.</returns>
        public Task<T> Enqueue<T>(Func<Task<T>> asyncFunction)
        {
            lock (_locker)
            {
                Task task;
                Task<T> next;
                if (_lastTask.TryGetTarget(out task))
                {
                    next = task.ContinueWith(_ => asyncFunction(), TaskContinuationOptions.ExecuteSynchronously).Unwrap();
                }
                else
                {
                    next = Task.Run(asyncFunction);
                }

                _lastTask.SetTarget(next);
                return next;
            }
        }

    }
}
