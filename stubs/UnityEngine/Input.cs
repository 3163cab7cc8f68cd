// Stand-in for Unity's UnityEngine.Input, Touch and TouchPhase (engine not available here): one mouse button and
// one finger, whose state the host sets; it is read as of the start of each frame.
using System;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // As set by the host.
        private static Vector3 hostMousePosition;
        private static bool hostMouseHeld;
        private static Vector2 hostTouchPosition;
        private static bool hostTouching;

        // As seen during the current frame.
        private static bool mouseHeld, mouseDown, mouseUp;
        private static bool touching;
        private static Touch touch;

        public static Vector3 mousePosition { get; private set; }

        public static int touchCount { get; private set; }

        public static Touch GetTouch(int index)
        {
            if (index >= touchCount) throw new ArgumentException("Index out of bounds.");
            return touch;
        }

        // Left button (0) only.
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;

        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

        // For the host: where the mouse is and whether its left button is held, from the next frame on.
        public static void SetMouse(Vector3 position, bool held)
        {
            hostMousePosition = position;
            hostMouseHeld = held;
        }

        // For the host: whether a finger touches the screen and where, from the next frame on.
        public static void SetTouch(bool down, Vector2 position)
        {
            hostTouching = down;
            hostTouchPosition = position;
        }

        // "Down"/"Began" only in the frame the press began, "Up"/"Ended" only in the frame it ended.
        internal static void BeginFrame()
        {
            mousePosition = hostMousePosition;
            mouseDown = hostMouseHeld && !mouseHeld;
            mouseUp = !hostMouseHeld && mouseHeld;
            mouseHeld = hostMouseHeld;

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
