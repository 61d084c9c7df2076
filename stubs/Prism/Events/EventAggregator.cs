// Stand-in for Prism 6's Prism.Events (IEventAggregator, EventAggregator, PubSubEvent, PubSubEvent<T>,
// ThreadOption): loosely coupled events, one instance per event type. Free of WPF types.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>The subscriber runs on the publisher's thread.</summary>
        PublisherThread,
        /// <summary>The subscriber runs on the UI thread (the aggregator's synchronization context).</summary>
        UIThread,
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var ev))
                {
                    ev = new TEventType { SynchronizationContext = _uiContext };
                    _events.Add(typeof(TEventType), ev);
                }
                return (TEventType)ev;
            }
        }
    }

    public abstract class EventBase
    {
        /// <summary>
        /// Subscribers are held by strong references and cannot be removed, unlike Prism, whose
        /// Subscribe defaults to a weak reference and returns a SubscriptionToken for Unsubscribe.
        /// </summary>
        private readonly List<KeyValuePair<Action<object>, ThreadOption>> _subscribers = new List<KeyValuePair<Action<object>, ThreadOption>>();

        /// <summary>Where UIThread subscribers run; null runs them on the publisher's thread.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        protected void InternalSubscribe(Action<object> action, ThreadOption threadOption)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_subscribers)
                _subscribers.Add(new KeyValuePair<Action<object>, ThreadOption>(action, threadOption));
        }

        protected void InternalPublish(object payload)
        {
            KeyValuePair<Action<object>, ThreadOption>[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToArray();
            foreach (var s in subscribers)
            {
                // A UIThread subscriber with no synchronization context runs on the publisher's
                // thread here, whereas Prism throws when it is subscribed.
                if (s.Value == ThreadOption.UIThread && SynchronizationContext != null)
                    SynchronizationContext.Post(p => s.Key(p), payload);
                else
                    s.Key(payload);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            InternalSubscribe(_ => action(), threadOption);
        }

        public void Publish() => InternalPublish(null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            InternalSubscribe(p => action((TPayload)p), threadOption);
        }

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
