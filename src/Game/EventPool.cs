/*
 * Pools MonoBehaviour event objects. Registered objects start inactive in a free queue. Allocation
 * activates one and tracks it as active, and release resets, deactivates and requeues it.
 */
using System.Collections.Generic;
using System.Linq;
using Elbevo.Core.ECS.Entities;
using UnityEngine;

namespace Elbevo.Game
{
    public class EventPool<T, State> 
        where T : MonoBehaviour, IEventObject<State> 
        where State : IEvent
    {
        private readonly Queue<T> _freeObjects = new Queue<T>();
        private readonly List<T> _eventObjects = new List<T>();

        
        public void Register(T obj)
        {
            obj.gameObject.SetActive(false);
            _freeObjects.Enqueue(obj);
        }

        public void Clear()
        {
            _eventObjects.Clear();
            _freeObjects.Clear();
        }

        public T AllocateFreeObject()
        {
            // Queue.Dequeue throws when no registered object is free, so callers need enough
            // registered objects.
            T freeObject = _freeObjects.Dequeue();
            freeObject.gameObject.SetActive(true);
            _eventObjects.Add(freeObject);
            return freeObject;
        }

        public void Release(T obj)
        {
            obj.Reset();
            obj.gameObject.SetActive(false);
            _freeObjects.Enqueue(obj);
            _eventObjects.Remove(obj);
        }

        public List<T> GetAllActive()
        {
            // Returns a copy, so callers may Release items while iterating it.
            return _eventObjects.ToList();
        }
    }
}
