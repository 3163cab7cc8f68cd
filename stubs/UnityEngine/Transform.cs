// Stand-in for Unity's UnityEngine.Transform and RectTransform (engine not available here): the object tree, no real layout.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        // Offset from the parent; for a RectTransform it is the anchored position.
        internal Vector3 localOffset;
        internal Vector3 localEulerAngles;
        private Vector3 scale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Vector3 localScale
        {
            get => scale;
            set => scale = value;
        }

        // World position: the parent's position plus the offset scaled by the parent's world scale (no rotation).
        public Vector3 position
        {
            get
            {
                if (parentTransform is null) return localOffset;
                Vector3 origin = parentTransform.position, unit = parentTransform.lossyScale;
                return new Vector3(origin.x + unit.x * localOffset.x, origin.y + unit.y * localOffset.y, origin.z + unit.z * localOffset.z);
            }
        }

        internal Vector3 lossyScale
        {
            get
            {
                if (parentTransform is null) return scale;
                Vector3 outer = parentTransform.lossyScale;
                return new Vector3(outer.x * scale.x, outer.y * scale.y, outer.z * scale.z);
            }
        }

        public Transform root => parentTransform is null ? this : parentTransform.root;

        public void SetParent(Transform parent) => SetParent(parent, true);

        // worldPositionStays keeps the world position and scale, changing the local ones.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!worldPositionStays)
            {
                Attach(parent);
                return;
            }
            Vector3 world = position, worldScale = lossyScale;
            Vector3 origin = parent is null ? Vector3.zero : parent.position;
            Vector3 unit = parent is null ? Vector3.one : parent.lossyScale;
            Attach(parent);
            localOffset = new Vector3(Divide(world.x - origin.x, unit.x), Divide(world.y - origin.y, unit.y), Divide(world.z - origin.z, unit.z));
            scale = new Vector3(Divide(worldScale.x, unit.x), Divide(worldScale.y, unit.y), Divide(worldScale.z, unit.z));
        }

        // A flat (zero) parent scale leaves the value as it is.
        private static float Divide(float value, float by) => by == 0f ? value : value / by;

        // Moves the transform to the end of the new parent's children (or of the scene roots).
        internal void Attach(Transform parent)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            bool wasActive = go.activeInHierarchy;
            Siblings()?.Remove(this);
            parentTransform = parent;
            if (!(parent is null)) go.SetPersistent(parent.go.persistent);
            Siblings()?.Add(this);
            Engine.ActiveChanged(go, wasActive);
        }

        // The list this transform sits in: its parent's children, the scene roots, or none for a prefab root.
        private List<Transform> Siblings()
        {
            if (!(parentTransform is null)) return parentTransform.children;
            return go.isAsset ? null : Engine.roots;
        }

        public void SetAsFirstSibling()
        {
            List<Transform> siblings = Siblings();
            if (siblings is null) return;
            siblings.Remove(this);
            siblings.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            List<Transform> siblings = Siblings();
            if (siblings is null) return;
            siblings.Remove(this);
            siblings.Add(this);
        }

        // Children by name (also inactive ones); "a/b" goes down a path.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.children.Find(child => child.name == part);
                if (current is null) return null;
            }
            return current;
        }

        public void DetachChildren()
        {
            while (children.Count > 0) children[0].SetParent(null);
        }

        public void Rotate(Vector3 eulers)
        {
            localEulerAngles = new Vector3(Angle(localEulerAngles.x + eulers.x), Angle(localEulerAngles.y + eulers.y), Angle(localEulerAngles.z + eulers.z));
        }

        private static float Angle(float degrees) => ((degrees % 360f) + 360f) % 360f;

        // By index, as in Unity: changing the children while enumerating does not throw.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        internal virtual void CopyLayout(Transform source)
        {
            localOffset = source.localOffset;
            localEulerAngles = source.localEulerAngles;
            scale = source.scale;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get => localOffset;
            set => localOffset = new Vector3(value.x, value.y, localOffset.z);
        }

        public Vector3 anchoredPosition3D
        {
            get => localOffset;
            set => localOffset = value;
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        internal override void CopyLayout(Transform source)
        {
            base.CopyLayout(source);
            var rect = (RectTransform)source;
            sizeDelta = rect.sizeDelta;
            anchorMin = rect.anchorMin;
            anchorMax = rect.anchorMax;
            pivot = rect.pivot;
        }
    }
}
