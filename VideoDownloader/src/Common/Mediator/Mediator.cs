using System;
using System.Collections.Generic;

namespace VideoDownloader.Common.Mediator
{
    /// <summary>
    /// Process-wide message hub: colleagues register a callback for a message, and every callback
    /// registered for it runs when the message is sent, until Unregister removes it.
    /// </summary>
    public class Mediator<T>
    {
        private static readonly Mediator<T> _instance = new Mediator<T>();

        private readonly Dictionary<T, List<Action<object>>> _colleagues = new Dictionary<T, List<Action<object>>>();

        public static Mediator<T> Instance
        {
            get { return _instance; }
        }

        public void Register(Action<object> callback, T message)
        {
            lock (_colleagues)
            {
                List<Action<object>> callbacks;
                if (!_colleagues.TryGetValue(message, out callbacks))
                {
                    callbacks = new List<Action<object>>();
                    _colleagues.Add(message, callbacks);
                }

                callbacks.Add(callback);
            }
        }

        public void Unregister(Action<object> callback, T message)
        {
            lock (_colleagues)
            {
                List<Action<object>> callbacks;
                if (_colleagues.TryGetValue(message, out callbacks))
                {
                    callbacks.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Runs the callbacks on the caller's thread, on a copy of the list, so a callback may
        /// register further colleagues.
        /// </summary>
        public void NotifyColleagues(T message, object args)
        {
            Action<object>[] callbacks;
            lock (_colleagues)
            {
                List<Action<object>> registered;
                if (!_colleagues.TryGetValue(message, out registered))
                {
                    return;
                }

                callbacks = registered.ToArray();
            }

            foreach (Action<object> callback in callbacks)
            {
                callback(args);
            }
        }
    }
}
