// Stand-in for Unity's UnityEngine.Object and ScriptableObject (engine not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        private string objectName;

        // Set once the engine has really destroyed the object (end of frame or scene unload).
        internal bool destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value;

        // Unity's "fake null": a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return y is null || y.destroyed;
            if (y is null) return x.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => (other is null || other is Object) && this == (Object)other;

        public override int GetHashCode() => base.GetHashCode();

        // Deferred to the end of the frame: a GameObject goes with its children, a component goes alone.
        public static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed) Engine.QueueDestroy(obj);
        }

        // Keeps a root GameObject (or the root a component sits on) through scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            if (!(go.transform.parent is null))
            {
                System.Console.Error.WriteLine("DontDestroyOnLoad: '" + go.name + "' is not a root object and is not kept.");
                return;
            }
            go.SetPersistent(true);
        }

        // Live objects of the scenes (not assets) on active GameObjects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Transform root in Engine.roots) root.gameObject.Collect(found, false, false, true);
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
    }
}
