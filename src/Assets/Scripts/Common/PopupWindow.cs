/*
 * A reusable popup that shows a title, a description and a set of generated buttons, and opens and
 * closes through Animator triggers. Open and Close only set a trigger and a status. Update watches
 * the animator: when the open clip finishes it rebuilds the layout, and when the close clip
 * finishes it destroys the added buttons, deactivates the window and runs the queued close action.
 * Callers therefore put follow-up work in AddCloseListener and call Close, and that work runs only
 * after the animation has ended.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//汎用的なウインドウ
public class PopupWindow : MonoBehaviour {
    [SerializeField]
    private Button buttonClose;
    [SerializeField]
    private Text textTitle;
    [SerializeField]
    private GameObject buttonArea;
    [SerializeField]
    private Text textDescription;
    [SerializeField]
    private GameObject popupWindow;
    [SerializeField]
    private Button prefabButton;
    [SerializeField]
    private Button popupBG;
    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Full-path hashes of the open and close states, compared with the animator's current state in
    /// Update.
    /// </summary>
    private int openHash;
    private int closeHash;

    private enum Status {
        None,
        Open,
        Close
    }

    private Status currentStatus = Status.None;

    public CloseAction closeAction;

    private void Start () {
        buttonClose.onClick.AddListener (Close);

        openHash = Animator.StringToHash ("Base Layer.PopupOpen");
        closeHash = Animator.StringToHash ("Base Layer.PopupClose");
    }

    public void HideCloseButton () {
        buttonClose.gameObject.SetActive (false);
    }

    private void Update () {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo (0);

        // The status check makes sure each finish is handled once, because normalizedTime stays at
        // or above 1 once the clip has ended.
        if (currentStatus == Status.Open && stateInfo.fullPathHash == openHash && stateInfo.normalizedTime >= 1.0f) {
            MyDebug.Log ("open finish");
            Rebuild ();
            currentStatus = Status.None;
        }
        else if (currentStatus == Status.Close && stateInfo.fullPathHash == closeHash && stateInfo.normalizedTime >= 1.0f) {
            foreach (Button button in addedButtonList) {
                Destroy (button.gameObject);
            }

            addedButtonList.Clear ();
            currentStatus = Status.None;
            gameObject.SetActive (false);

            // The action is copied and the field cleared before the call, so listeners added
            // inside it survive for the next close, such as one that reopens the popup and queues
            // another close step.
            CloseAction action = closeAction;
            closeAction = null;

            if (action != null) {
                action ();
            }
        }
    }

    public void Open (string title = "title", string description = "説明", Color titleColor = new Color (), bool isBgTapClose = true, bool isRebuld = true) {
        // Removing the listener first keeps repeated opens from registering Close on the
        // background more than once.
        popupBG.onClick.RemoveListener (Close);

        if (isBgTapClose) {
            popupBG.onClick.AddListener (Close);
        }

        // The default new Color() is transparent black and means that no colour was given, so it
        // becomes white; a caller who really passes transparent black also gets white.
        if (titleColor == new Color ()) {
            titleColor = Color.white;
        }

        textTitle.text = title;
        textTitle.color = titleColor;

        if (textDescription != null) {
            textDescription.text = description;
        }

        gameObject.SetActive (true);
        currentStatus = Status.Open;
        animator.SetTrigger ("Open");

        if (isRebuld) {
            StartCoroutine (CRebuild ());
        }
    }

    private System.Collections.IEnumerator CRebuild () {
        yield return new WaitForEndOfFrame ();
        Rebuild ();
    }

    public void Close () {
        currentStatus = Status.Close;
        animator.SetTrigger ("Close");
    }

    public bool IsOpened () {
        // Stays true while the close animation plays, until Update deactivates the object.
        return gameObject.activeSelf;
    }

    public delegate void CloseAction ();

    public void AddCloseListener (UnityEngine.Events.UnityAction action) {
        // The delegates are combined, so several listeners run in the order they were added.
        closeAction += action.Invoke;
    }

    public Button AddButton (string text, bool is_double_line = false) {
        Button button = Instantiate (prefabButton, buttonArea.transform, true);
        // Detaching and reattaching moves the close button to the last child position, so it stays
        // after every added button in the layout.
        buttonClose.transform.SetParent (null);
        buttonClose.transform.SetParent (buttonArea.transform);

        if (is_double_line) {
            Text buttonText = button.GetComponentInChildren<Text> (true);
            buttonText.fontSize = 36;
            buttonText.verticalOverflow = VerticalWrapMode.Overflow;
        }

        button.GetComponent<RectTransform> ().localScale = Vector3.one;
        button.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;

        button.GetComponentInChildren<Text> (true).text = text;
        addedButtonList.Add (button);

        return button;
    }

    public void SetButtonArialFont () {
        var buttons = buttonArea.GetComponentsInChildren<Button> ();
        Font arialFont = Resources.GetBuiltinResource (typeof (Font), "Arial.ttf") as Font;

        foreach (var button in buttons) {
            button.GetComponentInChildren<Text> ().font = arialFont;
        }
    }

    public void SetupLargeButton () {
        // Adds 40 to the cell height on each call, so two calls make the cells 80 taller.
        buttonArea.GetComponent<UnityEngine.UI.GridLayoutGroup> ().cellSize += new Vector2 (0f, 40f);
    }

    public void Rebuild () {
        // The three rebuilds run twice, so the second pass works from the sizes the first pass
        // produced for the other transforms.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate (this.transform as RectTransform);
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate (buttonArea.transform as RectTransform);
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate (popupWindow.transform as RectTransform);
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate (this.transform as RectTransform);
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate (buttonArea.transform as RectTransform);
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate (popupWindow.transform as RectTransform);
    }

    List<Button> addedButtonList = new List<Button> ();
}
