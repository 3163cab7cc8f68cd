// Stand-in for Unity's script attributes (UnityEngine.SerializeField, RequireComponent, RuntimeInitializeOnLoadMethod,
// CreateAssetMenu; engine not available here).
using System;

namespace UnityEngine
{
    // Instantiate copies a non-public field that carries it.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    // Engine.CallRuntimeInitializeMethods calls the static methods that carry it.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    // AddComponent adds the required component first when the GameObject lacks it.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type requiredType;

        public RequireComponent(Type requiredComponent)
        {
            requiredType = requiredComponent;
        }
    }

    // Editor menu entry for a ScriptableObject class; no editor here, it only describes the class.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }

        public string menuName { get; set; }

        public int order { get; set; }
    }
}
