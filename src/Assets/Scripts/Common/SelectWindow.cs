/*
 * Shows a list of buttons, one for each name and action pair, as children of this window. Open
 * adds buttons without removing earlier ones, so Clear has to run between uses or the old buttons
 * remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectWindow : MonoBehaviour {
    [SerializeField]
    private Button prefabSelectButton;

    private List<NameAndAction> nameAndActions;

    private void Start () { 
    }

    public void Open (List<NameAndAction> nameAndActions) {
        this.nameAndActions = nameAndActions;

        foreach (var action in this.nameAndActions) {
            Button button = Instantiate (prefabSelectButton);
            button.transform.SetParent (transform);
            (button.transform as RectTransform).localScale = Vector3.one;
            (button.transform as RectTransform).anchoredPosition3D = Vector3.zero;
            button.GetComponentInChildren<Text> ().text = action.name;
            // Each loop iteration has its own action variable, so every button runs the action of
            // its own entry.
            button.onClick.AddListener (() => {
                action.unityAction ();
            });
        }

        gameObject.SetActive (true);
    }

    public void Close () {
        gameObject.SetActive (false);
    }

    public void Clear () {
        foreach (Transform child in transform) {
            // Destroy takes effect at the end of the frame, so the children still exist for the
            // rest of this one.
            Destroy (child.gameObject);
        }
    }

    public class NameAndAction { //ボタンで表示する文字列と、ボタンを押されたときの処理
        public string name;
        public UnityEngine.Events.UnityAction unityAction;
    }
}
