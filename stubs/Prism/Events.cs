// Stand-in for Prism's event aggregator (Prism.Events).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public abstract class EventBase
    {
        internal SynchronizationContext Context { get; set; }
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase e))
                {
                    events[typeof(TEventType)] = e = new TEventType { Context = context };
                }
                return (TEventType)e;
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<(Action<TPayload> Action, ThreadOption Option)> subscriptions = new List<(Action<TPayload>, ThreadOption)>();

        // Every subscriber is held strongly here, whatever keepSubscriberReferenceAlive says.
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        {
            lock (subscriptions)
            {
                subscriptions.Add((action, threadOption));
            }
        }

        public void Publish(TPayload payload)
        {
            (Action<TPayload> Action, ThreadOption Option)[] list;
            lock (subscriptions)
            {
                list = subscriptions.ToArray();
            }
            foreach (var (action, option) in list)
            {
                // In this stub a UIThread subscriber with no captured context runs on the
                // publisher's thread; Prism rejects such a subscription with
                // InvalidOperationException.
                if (option == ThreadOption.BackgroundThread)
                {
                    Task.Run(() => action(payload));
                }
                else if (option == ThreadOption.UIThread && Context != null)
                {
                    Context.Post(_ => action(payload), null);
                }
                else
                {
                    action(payload);
                }
            }
        }
    }
}
