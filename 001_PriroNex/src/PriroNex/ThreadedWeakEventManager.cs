/*
 * Static front to the WPF generic WeakEventManager that adds or removes a handler by event name,
 * doing nothing when an argument is null or the name is blank. The owner argument is only checked
 * for null and is never passed on. eventSource is cast to TEventSource, so a source of another
 * type throws InvalidCastException.
 */
using PriroNex.BaseClass;

namespace PriroNex
{
    public static class ThreadedWeakEventManager // default class apparently not thread safe
    {
        static ThreadedWeakEventManager()
        {
        }

        #region Methods

        public static void AddHandler<TEventSource, TEventArgs>(object owner, object eventSource, string eventName, System.EventHandler<TEventArgs> eventHandler) where TEventArgs : System.EventArgs
        {
            if (owner == null)
                return;
            if (eventSource == null)
                return;

            if (string.IsNullOrWhiteSpace(eventName))
                return;

            if (eventHandler == null)
                return;

            // WeakEventManager holds the handler's target weakly, so the event source does not
            // keep the listener alive.
            System.Windows.WeakEventManager<TEventSource, TEventArgs>.AddHandler((TEventSource)eventSource, eventName, eventHandler);
        }

        public static void RemoveHandler<TEventSource, TEventArgs>(object owner, object eventSource, string eventName, System.EventHandler<TEventArgs> eventHandler) where TEventArgs : System.EventArgs
        {
            if (owner == null)
                return;

            if (eventSource == null)
                return;

            if (string.IsNullOrWhiteSpace(eventName))
                return;

            if (eventHandler == null)
                return;

            System.Windows.WeakEventManager<TEventSource, TEventArgs>.RemoveHandler((TEventSource)eventSource, eventName, eventHandler);
        }
        #endregion Methods

    }
}
