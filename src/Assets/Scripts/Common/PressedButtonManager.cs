/*
 * Hit-tests screen positions against the direction-change button, the step button and the
 * direction buttons, using rectangles captured once in the constructor. The rectangles are never
 * refreshed, so the buttons must already have their final place and scale when this object is
 * built. GetDirection also remembers the last direction that was hit and returns it when a
 * position misses every button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PressedButtonManager {
    Button buttonDirectionChange;
    Button buttonStep;
    Button[] buttonDirectionlist;

    //4方向の当たり判定
    Rect rectDirectionChange;
    Rect[] rectDirectionList;
    Rect rectStep;

    Const.DirectionTYPE lastDirectionType;

    public PressedButtonManager (Button buttonDirectionChange, Button[] buttonDirectionlist, Button buttonStep) {
        this.buttonDirectionChange = buttonDirectionChange;
        this.buttonDirectionlist = buttonDirectionlist;
        this.buttonStep = buttonStep;

        //当たり判定するためのボタンの座標を取ってくる
        RectTransform rectTransform = this.buttonDirectionChange.GetComponent<RectTransform> ();
        Vector3 rootScale = rectTransform.root.GetComponent<RectTransform> ().localScale;
        // Each rect starts at the transform's world position, and its size is sizeDelta scaled by
        // the root's scale; a 200 by 100 button under a root scale of 0.5 gives a 100 by 50 rect.
        rectDirectionChange = new Rect (rectTransform.position.x, rectTransform.position.y, rectTransform.sizeDelta.x * rootScale.x, rectTransform.sizeDelta.y * rootScale.y);

        RectTransform stepTransform = this.buttonStep.GetComponent<RectTransform> ();
        rectStep = new Rect (stepTransform.position.x, stepTransform.position.y, stepTransform.sizeDelta.x * rootScale.x, stepTransform.sizeDelta.y * rootScale.y);

        rectDirectionList = new Rect[buttonDirectionlist.Length];

        for (int i = 0; i < buttonDirectionlist.Length; i++) {
            RectTransform rectTransformDirectionList = this.buttonDirectionlist[i].GetComponent<RectTransform> ();
            rectDirectionList[i] = new Rect (rectTransformDirectionList.position.x, rectTransformDirectionList.position.y, rectTransformDirectionList.sizeDelta.x * rootScale.x, rectTransformDirectionList.sizeDelta.y * rootScale.y);
        }

        MyDebug.Log ("当たり判定：" + rectDirectionChange);
    }

    //方向切り替えボタン
    public bool ContainsDirectionChange (Vector2 position) {
        return rectDirectionChange.Contains (position);
    }

    public void DirectionChangeInit (Const.DirectionTYPE directionType) {
        lastDirectionType = directionType;
    }

    //一歩前進ボタン
    public bool ContainsStep (Vector2 position) {
        return rectStep.Contains (position);
    }

    //方向ボタン
    public bool PressedDirection (Vector2 position) {
        for (int i = 0; i < rectDirectionList.Length; i++) {
            if (rectDirectionList[i].Contains (position)) {
                return true;
            }
        }

        return false;
    }

    public Const.DirectionTYPE GetDirection (Vector2 position) {
        for (int i = 0; i < rectDirectionList.Length; i++) {
            if (rectDirectionList[i].Contains (position)) {
                // The index becomes the enum value with the same number, so the direction buttons
                // must be listed in enum order: the button at index 2 yields the member whose
                // value is 2.
                lastDirectionType = (Const.DirectionTYPE) System.Enum.ToObject (typeof (Const.DirectionTYPE), i);
                break;
            }
        }

        // When no rect contains the position, this returns the previous hit, or the value given to
        // DirectionChangeInit, unchanged.
        return lastDirectionType;
    }
}
