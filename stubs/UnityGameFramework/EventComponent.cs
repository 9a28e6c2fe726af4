// Small replacement of UnityGameFramework.Runtime: EventComponent (Subscribe by id, Fire queued to its Update).
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class EventComponent : GameFrameworkComponent
    {
        private readonly Dictionary<int, List<EventHandler<GameEventArgs>>> m_EventHandlers = new Dictionary<int, List<EventHandler<GameEventArgs>>>();
        private readonly Queue<KeyValuePair<object, GameEventArgs>> m_Events = new Queue<KeyValuePair<object, GameEventArgs>>();

        /// <summary>
        /// Subscribing the same handler twice to one id throws, as in the framework.
        /// </summary>
        public void Subscribe(int id, EventHandler<GameEventArgs> handler)
        {
            if (handler == null)
            {
                throw new GameFrameworkException("Event handler is invalid.");
            }

            List<EventHandler<GameEventArgs>> handlers;
            if (!m_EventHandlers.TryGetValue(id, out handlers))
            {
                handlers = new List<EventHandler<GameEventArgs>>();
                m_EventHandlers.Add(id, handlers);
            }
            else if (handlers.Contains(handler))
            {
                throw new GameFrameworkException(Utility.Text.Format("Event '{0}' not allow duplicate handler.", id));
            }

            handlers.Add(handler);
        }

        /// <summary>
        /// Unsubscribing a handler that is not subscribed throws, as in the framework.
        /// </summary>
        public void Unsubscribe(int id, EventHandler<GameEventArgs> handler)
        {
            if (handler == null)
            {
                throw new GameFrameworkException("Event handler is invalid.");
            }

            List<EventHandler<GameEventArgs>> handlers;
            if (!m_EventHandlers.TryGetValue(id, out handlers) || !handlers.Remove(handler))
            {
                throw new GameFrameworkException(Utility.Text.Format("Event '{0}' not exists specified handler.", id));
            }
        }

        /// <summary>
        /// Queued; the handlers run in this component's next Update, then e goes back to ReferencePool.
        /// </summary>
        public void Fire(object sender, GameEventArgs e)
        {
            if (e == null)
            {
                throw new GameFrameworkException("Event is invalid.");
            }

            m_Events.Enqueue(new KeyValuePair<object, GameEventArgs>(sender, e));
        }

        private void Update()
        {
            // Events fired by a handler here are handled in this same loop, as in the framework.
            while (m_Events.Count > 0)
            {
                KeyValuePair<object, GameEventArgs> eventNode = m_Events.Dequeue();
                HandleEvent(eventNode.Key, eventNode.Value);
            }
        }

        private void HandleEvent(object sender, GameEventArgs e)
        {
            List<EventHandler<GameEventArgs>> handlers;
            if (m_EventHandlers.TryGetValue(e.Id, out handlers) && handlers.Count > 0)
            {
                EventHandler<GameEventArgs>[] snapshot = handlers.ToArray();
                for (int i = 0; i < snapshot.Length; i++)
                {
                    // A handler unsubscribed by an earlier one in this dispatch is skipped.
                    if (!handlers.Contains(snapshot[i]))
                    {
                        continue;
                    }

                    try
                    {
                        snapshot[i](sender, e);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }

            ReferencePool.Release(e);
        }
    }
}
