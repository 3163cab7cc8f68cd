// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (engine not available here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        // A component's name is its GameObject's name.
        internal override string GetName() => go.name;

        internal override void SetName(string value) => go.name = value;

        public T GetComponent<T>() => go.GetComponent<T>();

        public T GetComponentInChildren<T>() => go.FindInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => go.FindInChildren<T>(includeInactive);

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component component in go.components)
            {
                if (component is T match) found.Add(match);
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool isEnabled = true;

        // A disabled behaviour gets no Start or Update (it still wakes up, as in Unity).
        public bool enabled
        {
            get => isEnabled;
            set => isEnabled = value;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
    }
}
