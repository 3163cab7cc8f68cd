/*
 * Turns the first touch, or the left mouse button when no touch is present, into a per-frame press
 * state and a screen position that other scripts poll. Update advances a small state machine each
 * frame. A touch or mouse press starts at Down and moves to Pressed on the next frame if it is
 * still held. A release shows Up, which turns to None on the next frame if nothing is pressed.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {
    public InputState inputState { get; private set; }
    public enum InputState {
        None,
        Down,
        Up,
        Pressed
    }

    public Vector3 position { get; private set; }

    private void Start () {
        inputState = InputState.None;
    }

    private void Update () {
        //スマートフォン用
        if (Input.touchCount > 0) {
            Touch touch = Input.GetTouch (0);
            position = new Vector3 (touch.position.x, touch.position.y, 0f);

            if (touch.phase == TouchPhase.Began) {
                inputState = InputState.Down;
            } else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
                inputState = InputState.Up;
            } else {
                // Only Down advances to Pressed, so after Release has forced None, a touch that is
                // still held stays None until a new touch begins.
                if (inputState == InputState.Down) {
                    inputState = InputState.Pressed;
                } else if (inputState == InputState.Up) {
                    inputState = InputState.None;
                }
            }
        } else { //エディタからのテスト用
            position = Input.mousePosition;

            if (Input.GetMouseButtonDown (0)) {
                inputState = InputState.Down;
            } else if (Input.GetMouseButton (0)) {
                if (inputState == InputState.Down) {
                    inputState = InputState.Pressed;
                }
            } else if (Input.GetMouseButtonUp (0)) {
                inputState = InputState.Up;
            } else {
                // Up lasts one frame: if the button is still released on the next frame, the state
                // falls back to None.
                if (inputState == InputState.Up) {
                    inputState = InputState.None;
                }
            }
        }
    }

    public bool IsDown () {
        return this.inputState == InputState.Down;
    }

    public bool IsPressed () {
        return this.inputState == InputState.Pressed;
    }

    public bool IsDownOrPressed () {
        return this.IsDown () || this.IsPressed ();
    }

    public bool IsUp () {
        return this.inputState == InputState.Up;
    }

    /// <summary>
    /// Stops this press from being reported; while the same press stays held, Update keeps the
    /// state at None.
    /// </summary>
    public void Release () {
        inputState = InputState.None;
    }

    public Vector3 GetPosition () {
        return position;
    }
}
