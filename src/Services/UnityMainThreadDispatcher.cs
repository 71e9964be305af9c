/*
 * Runs actions queued from any thread on Unity's main thread. Enqueue adds to a static concurrent
 * queue, and each Update drains the queue, logging any exception so one failing action does not
 * stop the rest. A later instance destroys its own GameObject in Awake, and the first instance
 * stays as Instance.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Elbevo.Services
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        public static UnityMainThreadDispatcher Instance { get; set; }
        
        /// <summary>
        /// The queue is static, so every instance shares it and no queued action is tied to one
        /// component.
        /// </summary>
        private static readonly ConcurrentQueue<Action> s_executionQueue = new();
        
        private void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
            }
            else
                Instance = this;
        }
        
        public void Enqueue(Action action)
        {
            s_executionQueue.Enqueue(action);
        }
        
        private void Update()
        {
            // TryDequeue loops until the queue is empty, so actions added while it drains also run
            // in this frame.
            while (s_executionQueue.TryDequeue(out var action))
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }
}
