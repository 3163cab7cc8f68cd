// Stand-in for Unity's UnityEngine.GameObject (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // components[0] is always the transform (a RectTransform, so that UI code may cast it).
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        // A prefab registered by the host: an asset, outside every scene, never woken up or updated.
        internal bool isAsset;
        // Kept through scene loads (DontDestroyOnLoad, or a child of such an object).
        internal bool persistent;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            var rectTransform = new RectTransform();
            rectTransform.go = this;
            components.Add(rectTransform);
            Engine.roots.Add(rectTransform);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, wasActive);
        }

        // The first GameObject of the scenes with that name that is active in the hierarchy.
        public static GameObject Find(string name)
        {
            foreach (Transform root in Engine.roots)
            {
                GameObject found = root.gameObject.FindActive(name);
                if (!(found is null)) return found;
            }
            return null;
        }

        private GameObject FindActive(string wanted)
        {
            if (!active) return null;
            if (name == wanted) return this;
            foreach (Transform child in transform.children)
            {
                GameObject found = child.gameObject.FindActive(wanted);
                if (!(found is null)) return found;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match) return match;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => FindInChildren<T>(false);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false, false);
            return found.ToArray();
        }

        // The object itself is searched whether it is active or not (as in Unity), then its children.
        internal T FindInChildren<T>(bool includeInactive)
        {
            foreach (Component component in components)
            {
                if (component is T match) return match;
            }
            var found = new List<T>();
            foreach (Transform child in transform.children)
            {
                if (found.Count == 0) child.gameObject.Collect(found, includeInactive, true, false);
            }
            return found.Count > 0 ? found[0] : default;
        }

        // Depth first, self first; an inactive object (and so its subtree) is skipped unless includeInactive.
        internal void Collect<T>(List<T> found, bool includeInactive, bool firstOnly, bool withGameObjects)
        {
            if (!includeInactive && !activeInHierarchy) return;
            if (withGameObjects && this is T self) found.Add(self);
            foreach (Component component in components)
            {
                if (firstOnly && found.Count > 0) return;
                if (component is T match) found.Add(match);
            }
            foreach (Transform child in transform.children)
            {
                if (firstOnly && found.Count > 0) return;
                child.gameObject.Collect(found, includeInactive, firstOnly, withGameObjects);
            }
        }

        // For the host (scene and prefab builders); components listed in [RequireComponent] come first.
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (components.Find(require.requiredType.IsInstanceOfType) is null) AddComponent(require.requiredType);
            }
            Component component = AttachComponent(type);
            if (component is MonoBehaviour behaviour && !isAsset && !Engine.Building && activeInHierarchy) Engine.Awake(behaviour);
            return component;
        }

        // Creates the component (field initialisers run) without waking it up.
        internal Component AttachComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            components.Add(component);
            if (!isAsset) Engine.Register(component);
            return component;
        }

        internal void SetPersistent(bool value)
        {
            persistent = value;
            foreach (Transform child in transform.children) child.gameObject.SetPersistent(value);
        }

        internal void SetAsset()
        {
            isAsset = true;
            foreach (Transform child in transform.children) child.gameObject.SetAsset();
        }
    }
}
