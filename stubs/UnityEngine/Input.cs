// Stand-in for Unity's UnityEngine.Input, Touch and TouchPhase (engine not available here): one finger, whose state
// the host sets; it is read as of the start of each frame. The host plays as on a phone: there is no mouse.
using System;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // As set by the host.
        private static Vector2 hostTouchPosition;
        private static bool hostTouching;

        // As seen during the current frame.
        private static bool touching;
        private static Touch touch;

        public static Vector3 mousePosition => Vector3.zero;

        public static int touchCount { get; private set; }

        public static Touch GetTouch(int index)
        {
            if (index >= touchCount) throw new ArgumentException("GetTouch: there is no touch " + index + ".");
            return touch;
        }

        // No mouse: no button is ever pressed.
        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonUp(int button) => false;

        // For the host: whether a finger touches the screen and where, from the next frame on.
        public static void SetTouch(bool down, Vector2 position)
        {
            hostTouching = down;
            hostTouchPosition = position;
        }

        // "Began" only in the frame the touch began, "Ended" only in the frame it ended.
        internal static void BeginFrame()
        {
            if (hostTouching)
            {
                TouchPhase phase = !touching ? TouchPhase.Began : touch.position != hostTouchPosition ? TouchPhase.Moved : TouchPhase.Stationary;
                touch = new Touch { position = hostTouchPosition, phase = phase };
            }
            else if (touching)
            {
                touch = new Touch { position = touch.position, phase = TouchPhase.Ended };
            }
            touchCount = hostTouching || touching ? 1 : 0;
            touching = hostTouching;
        }
    }
}
