// Stand-in for Unity's UnityEngine.Animator (engine not available here): states and triggers that the host
// configures in place of the controller asset, timed on simulated time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, float normalizedTime)
        {
            this.fullPathHash = fullPathHash;
            this.normalizedTime = normalizedTime;
        }

        public int fullPathHash { get; }

        // Time in the state divided by its length: reaches 1 when the state has played once.
        public float normalizedTime { get; }
    }

    public class Animator : Behaviour
    {
        // The configuration, shared by the copies of an animator like Unity's controller asset.
        [Serializable]
        private sealed class Controller
        {
            public readonly Dictionary<string, State> states = new Dictionary<string, State>();
            public readonly Dictionary<string, string> triggers = new Dictionary<string, string>();
            public string defaultState;
        }

        private sealed class State
        {
            public float length;
            public string next;
            public string endEvent;
        }

        [SerializeField] private Controller controller = new Controller();
        private string current;
        private float timeInState;
        private bool ended;
        private readonly List<string> pendingTriggers = new List<string>();

        public static int StringToHash(string name)
        {
            // FNV-1a: stable across runs.
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        // For the host. The first state added is the default one. At the end of the state (after length
        // seconds) endEvent, if given, is called on the scripts of this GameObject, then next, if given, is entered.
        public void AddState(string state, float length, string next = null, string endEvent = null)
        {
            controller.states[state] = new State { length = length, next = next, endEvent = endEvent };
            if (controller.defaultState == null)
            {
                controller.defaultState = state;
                Enter(state);
            }
        }

        // For the host: the trigger takes the animator from any state into this one.
        public void AddTrigger(string trigger, string state) => controller.triggers[trigger] = state;

        public void SetTrigger(string name)
        {
            if (!pendingTriggers.Contains(name)) pendingTriggers.Add(name);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (current == null) Enter(controller.defaultState);
            if (current == null) return new AnimatorStateInfo(0, 0f);
            return new AnimatorStateInfo(StringToHash("Base Layer." + current), timeInState / controller.states[current].length);
        }

        // Back to the default state, triggers cleared (Unity does this when the object is deactivated).
        internal void ResetState()
        {
            pendingTriggers.Clear();
            Enter(controller.defaultState);
        }

        private void Enter(string state)
        {
            current = state;
            timeInState = 0f;
            ended = false;
        }

        // One frame: a pending trigger enters its state; otherwise the state plays on.
        internal void Advance(float deltaTime)
        {
            if (current == null) Enter(controller.defaultState);
            string target = null;
            foreach (string trigger in pendingTriggers.ToArray())
            {
                if (!controller.triggers.TryGetValue(trigger, out string state)) continue;
                pendingTriggers.Remove(trigger);
                target = state;
            }
            if (target != null)
            {
                Enter(target);
                return;
            }
            if (current == null) return;
            timeInState += deltaTime;
            State playing = controller.states[current];
            if (ended || timeInState < playing.length) return;
            ended = true;
            if (playing.endEvent != null) Engine.SendMessage(gameObject, playing.endEvent);
            if (playing.next != null) Enter(playing.next);
        }
    }

    // Only named as a field type by the scripts.
    public class Animation : Behaviour
    {
    }
}
