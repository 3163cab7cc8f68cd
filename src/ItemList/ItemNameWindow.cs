/*
 * Lets the player give a nickname keyed by an item's master id. Open prefills any existing
 * nickname, shows the popup and focuses the input field. The decide button stores the text through
 * DungeonGlobal.SetNickname and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ItemNameWindow : MonoBehaviour
{
    [SerializeField]
    PopupWindow popup;
    [SerializeField]
    InputField inputFieldName;

    Item item;

    void Start()
    {
        gameObject.SetActive(false);
    }

    public void Open(Item item)
    {
        popup.AddButton("決定").onClick.AddListener(Name);
        this.item = item;

        string nickName = "";
        if (DungeonGlobal.IsNicknamed(item.master.id))
        {
            nickName = DungeonGlobal.GetNickname(item.master.id);
        }
        inputFieldName.text = nickName;

        popup.Open("名前をつける", "説明");
        popup.Rebuild();
        inputFieldName.ActivateInputField();
    }

    void Name()
    {
        string name = inputFieldName.text;
        // The text is stored exactly as typed, including an empty string, and is passed with the
        // master id rather than with this item instance.
        DungeonGlobal.SetNickname(item.master.id,name);
        popup.Close();
    }

    public void Close()
    {
        popup.Close();
    }
}
