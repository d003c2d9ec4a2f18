// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>One event instance per event type, created on first request.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                    _events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }

    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _id = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction) => _unsubscribe = unsubscribeAction;

        public bool Equals(SubscriptionToken other) => other != null && other._id == _id;
        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);
        public override int GetHashCode() => _id.GetHashCode();

        public void Dispose()
        {
            var unsubscribe = _unsubscribe;
            _unsubscribe = null;
            unsubscribe?.Invoke(this);
        }
    }

    /// <summary>
    /// Holds a subscriber delegate. Weak mode keeps only a WeakReference to the target plus the MethodInfo;
    /// static methods and compiler-generated closures (which nothing else references) are kept strongly.
    /// </summary>
    internal sealed class DelegateReference
    {
        private readonly Delegate _strong;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate handler, bool keepAlive)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            var target = handler.Target;
            // Targets of compiler-generated closures are kept strongly here even when keepAlive is
            // false. Prism holds such a target weakly, so there a subscription made with a
            // capturing lambda can end once the closure is collected.
            if (keepAlive || target == null || target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                _strong = handler;
                return;
            }
            _target = new WeakReference(target);
            _method = handler.Method;
            _delegateType = handler.GetType();
        }

        /// <summary>The delegate, or null when its target was collected.</summary>
        public Delegate GetDelegate()
        {
            if (_strong != null) return _strong;
            var target = _target.Target;
            return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
        }

        public bool Matches(Delegate handler)
        {
            if (handler == null) return false;
            if (_strong != null) return ReferenceEquals(_strong.Target, handler.Target) && _strong.Method.Equals(handler.Method);
            return ReferenceEquals(_target.Target, handler.Target) && _method.Equals(handler.Method);
        }
    }

    public abstract class EventBase
    {
        private sealed class Subscription
        {
            public SubscriptionToken Token;
            public DelegateReference Reference;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        protected SubscriptionToken InternalSubscribe(Delegate handler, bool keepSubscriberReferenceAlive)
        {
            var subscription = new Subscription
            {
                Token = new SubscriptionToken(Unsubscribe),
                Reference = new DelegateReference(handler, keepSubscriberReferenceAlive)
            };
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        /// <summary>Snapshot of the live handlers; subscriptions whose target was collected are pruned.</summary>
        protected List<Delegate> GetLiveHandlers()
        {
            var handlers = new List<Delegate>();
            lock (_subscriptions)
            {
                for (var i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    var handler = _subscriptions[i].Reference.GetDelegate();
                    if (handler == null) _subscriptions.RemoveAt(i);
                    else handlers.Add(handler);
                }
            }
            handlers.Reverse();
            return handlers;
        }

        protected void InternalUnsubscribe(Delegate handler)
        {
            lock (_subscriptions)
            {
                var index = _subscriptions.FindIndex(s => s.Reference.Matches(handler));
                if (index >= 0) _subscriptions.RemoveAt(index);
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            if (token == null) return;
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }
    }

    /// <summary>Event without payload; handlers run synchronously on the publishing thread.</summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, false);

        public virtual SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive)
            => InternalSubscribe(action, keepSubscriberReferenceAlive);

        public virtual void Publish()
        {
            foreach (var handler in GetLiveHandlers()) ((Action)handler)();
        }

        public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
    }

    /// <summary>Event with a payload; handlers run synchronously on the publishing thread.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, false);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
            => InternalSubscribe(action, keepSubscriberReferenceAlive);

        public virtual void Publish(TPayload payload)
        {
            foreach (var handler in GetLiveHandlers()) ((Action<TPayload>)handler)(payload);
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
    }
}
