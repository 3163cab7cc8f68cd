/*
 * Keeps dungeon messages line by line in one Text; an empty string means there is no message, and
 * Show and Hide switch the whole GameObject on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class DungeonWindnow : MonoBehaviour {
    [SerializeField]
    Text textMessage;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void AddMessage(string message)
    {
        // The newline goes only between messages, so the first line has no leading break.
        if(textMessage.text != "")
        {
            textMessage.text += "\n";
        }
        textMessage.text += message;
    }

    public void SetMessage(string message)
    {
        textMessage.text = message;
    }

    public bool IsSetMessage()
    {
        return textMessage.text != "";
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
