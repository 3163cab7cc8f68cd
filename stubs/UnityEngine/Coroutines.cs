// Stand-in for Unity's coroutines (UnityEngine.Coroutine and the yield instructions; engine not available here), on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Resumes at the end of the current frame.
    public sealed class WaitForEndOfFrame
    {
    }

    // Resumes in the next frame.
    public sealed class WaitForFixedUpdate
    {
    }

    public sealed class Coroutine
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        private readonly MonoBehaviour owner;
        // A yielded IEnumerator runs on top of the one that yielded it.
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private int resumeFrame;
        private double resumeTime;
        private bool atEndOfFrame;
        private bool finished;
        private bool stopped;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        // Dies with its MonoBehaviour and when its GameObject becomes inactive.
        private bool Dead => finished || stopped || owner.destroyed;

        // Runs at once up to the first yield, as in Unity.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Console.Error.WriteLine("StartCoroutine: '" + owner.name + "' is not active, so the coroutine does not run.");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        private void Step()
        {
            while (true)
            {
                IEnumerator routine = routines.Peek();
                bool yielded;
                try
                {
                    yielded = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    finished = true;
                    return;
                }
                if (!yielded)
                {
                    routines.Pop();
                    if (routines.Count > 0) continue;
                    finished = true;
                    return;
                }
                // A body that deactivated its own object has reached its next yield: it stops here.
                if (Dead) return;
                switch (routine.Current)
                {
                    case IEnumerator nested:
                        routines.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        resumeFrame = Engine.frameCount + 1;
                        resumeTime = Engine.now + wait.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        atEndOfFrame = true;
                        return;
                    default:
                        resumeFrame = Engine.frameCount + 1;
                        resumeTime = 0;
                        return;
                }
            }
        }

        // The frame's coroutine step: those waiting for a frame or for time that has come.
        internal static void RunDue()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (!coroutine.Dead && !coroutine.atEndOfFrame && Engine.frameCount >= coroutine.resumeFrame && Engine.now + 1e-6 >= coroutine.resumeTime) coroutine.Step();
            }
            Purge();
        }

        // Those that yielded WaitForEndOfFrame before the end of this frame began.
        internal static void RunEndOfFrame()
        {
            foreach (Coroutine coroutine in running.FindAll(c => c.atEndOfFrame))
            {
                if (coroutine.Dead) continue;
                coroutine.atEndOfFrame = false;
                coroutine.Step();
            }
            Purge();
        }

        internal static void StopInactive()
        {
            foreach (Coroutine coroutine in running)
            {
                if (!coroutine.owner.gameObject.activeInHierarchy) coroutine.stopped = true;
            }
        }

        internal static void Purge() => running.RemoveAll(c => c.Dead);
    }
}
