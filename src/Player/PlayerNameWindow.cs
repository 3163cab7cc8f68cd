/*
 * Asks for the player's name in a popup with its close button hidden, so the decide button is the
 * way to finish. The callback passed to Open is registered as a close listener. Name ignores empty
 * input; otherwise it stores the name in GlobalData, saves global data and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PlayerNameWindow : MonoBehaviour
{
    [SerializeField]
    PopupWindow popup;
    [SerializeField]
    InputField inputFieldName;
    [SerializeField]
    Text noticeText;

    Item item;

    void Awake()
    {

    }

    public void Open(UnityAction callback,bool isInit = false)
    {
        // The notice text is shown only when isInit is true.
        noticeText.gameObject.SetActive(isInit);
        popup.HideCloseButton();
        popup.AddCloseListener(callback);
        popup.AddButton("決定").onClick.AddListener(Name);
        // Prefilled with the current name, so confirming without editing keeps it.
        inputFieldName.text = GlobalData.playerName;

        popup.Open("あなたの名前を入力", "説明");
        popup.Rebuild(); 
    }

    void Name()
    {
        string name = inputFieldName.text;
        // On empty input the popup simply stays open.
        if (name != "")
        {
            GlobalData.playerName = name;
            SaveAndLoader.SaveGlobalData();
            popup.Close();
        }
    }

    public void Close()
    {
        popup.Close();
    }

    public void AddCloseListener(UnityAction unityAction)
    {
        popup.AddCloseListener(unityAction);
    }
}
