// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events, not served): one event
// object per event type; Publish calls every subscriber on the publishing thread.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : class, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> m_events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : class, new()
        {
            lock (m_events)
            {
                object existing;
                if (!m_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    m_events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> m_subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Returns no token and holds the action strongly, where Prism 4 returns a
        /// SubscriptionToken and by default holds the subscriber by weak reference.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            if (action == null) throw new ArgumentNullException("action");
            lock (m_subscribers) m_subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (m_subscribers) subscribers = m_subscribers.ToArray();
            foreach (var subscriber in subscribers) subscriber(payload);
        }
    }
}
