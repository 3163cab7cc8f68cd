/*
 * A confirm window whose two buttons are rewired on each Open. Close is registered before the
 * caller's actions, so a press hides the window first and the action can then reopen it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class YesNoWindow : MonoBehaviour {
    [SerializeField]
    private Button buttonYes;

    [SerializeField]
    private Button buttonNo;

    private void Start () {
    }

    public void Open (UnityAction yesAction, UnityAction noAction) {
        buttonYes.onClick.RemoveAllListeners ();
        buttonNo.onClick.RemoveAllListeners ();
        SetDefaultAction ();
        buttonYes.onClick.AddListener (yesAction);
        buttonNo.onClick.AddListener (noAction);
        gameObject.SetActive (true);
    }

    public void Close () {
        gameObject.SetActive (false);
    }

    public void SetDefaultAction () {
        buttonYes.onClick.AddListener (Close);
        buttonNo.onClick.AddListener (Close);
    }
}
