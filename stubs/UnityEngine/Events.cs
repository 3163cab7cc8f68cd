// Stand-in for Unity's UnityEngine.Events (UnityAction delegates, UnityEvent; engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // The listeners added from code, called in the order they were added.
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate call) => listeners.Add(call);

        // Delegate equality: the same method on the same target (a method group given twice matches).
        protected void Remove(Delegate call) => listeners.RemoveAll(listener => listener.Equals(call));

        public void RemoveAllListeners() => listeners.Clear();

        // A listener added or removed during the call takes effect from the next Invoke, as in Unity.
        protected Delegate[] Snapshot() => listeners.ToArray();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate listener in Snapshot()) ((UnityAction)listener)();
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Snapshot()) ((UnityAction<T0>)listener)(arg0);
        }
    }
}
