/*
 * Forwards dungeon HUD updates to Unity UI components set in the Inspector: texts for level, HP,
 * hunger, attack, defense and floor, the HP and hunger fill gauges, the message window, the item
 * list and description windows, the fader and the yes/no dialog. The render methods write the text
 * first and then the gauge. Each gauge method picks safeColor or outColor from its fill ratio.
 * None of the references is looked up at runtime, so each one needs a value in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class DungeonUIManager : MonoBehaviour {
    [SerializeField]
    Text textHP;
    [SerializeField]
    Text textHungry;
    [SerializeField]
    Text textLevel;
    [SerializeField]
    Image imageGaugeHP;
    [SerializeField]
    Image imageGaugeHungry;
    [SerializeField]
    Text textAttack;
    [SerializeField]
    Text textDefense;
    [SerializeField]
    DungeonWindnow dungeonWindow;
    [SerializeField]
    Text textCurrentFloor;
    [SerializeField]
    ItemListWindow itemListContainer;
    [SerializeField]
    ItemDescriptionWindow itemDescriptionWindow;
    [SerializeField]
    Fader fader;
    [SerializeField]
    YesNoWindow yesNoWindow;

    /// <summary>
    /// Gauge tints for above and at-or-below the warning threshold; they are public, so the
    /// Inspector can override these defaults.
    /// </summary>
    public Color safeColor = new Color(0.42f, 1f, 0.41f);
    public Color outColor = new Color(0.92f, 0.3f, 0.27f);

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void RenderLevel(int level)
    {
        textLevel.text = "Lv." + level.ToString();
    }

    public void RenderHP(int hp, int max_hp)
    {
        // Negative HP is shown as 0, so -3 of 20 reads "0/20", while the gauge below still gets
        // the raw value.
        textHP.text = Mathf.Max(hp, 0) + "/" + max_hp;
        RenderGaugeHP(hp, max_hp);
    }

    public void RenderHungry(int hungry, int max_hungry)
    {
        // Both numbers are divided by 100 with integer division, so 9950 of 10000 reads "99/100";
        // the gauge gets the undivided values.
        textHungry.text = hungry / 100 + "/" + max_hungry/100;
        RenderGaugeHungry(hungry, max_hungry);
    }

    public void RenderAttack(int attack)
    {
        textAttack.text = attack.ToString();
    }

    public void RenderDefense(int defense)
    {
        textDefense.text = defense.ToString();
    }

    public void UpdateGaugeHPColor(Color color)
    {
        imageGaugeHP.color = color;
    }

    public void UpdateGaugeHungryColor(Color color)
    {
        imageGaugeHungry.color = color;
    }

    public void RenderGaugeHP(int hp, int max_hp)
    {
        // The cast comes before the division so the ratio isn't truncated; 30 of 100 gives 0.3,
        // which is at the threshold and turns the gauge outColor.
        var ratio = (float)hp / max_hp;
        imageGaugeHP.fillAmount = ratio;

        if(ratio <= 0.3f)
        {
            UpdateGaugeHPColor(outColor);
        }
        else
        {
            UpdateGaugeHPColor(safeColor);
        }
    }

    public void RenderGaugeHungry(int hungry, int max_hungry)
    {
        // Works like the HP gauge but with a lower threshold: 1000 of 10000 is 0.1 and already
        // uses outColor.
        var ratio = (float)hungry / max_hungry;
        imageGaugeHungry.fillAmount = ratio;

        if (ratio <= 0.1f)
        {
            UpdateGaugeHungryColor(outColor);
        }
        else
        {
            UpdateGaugeHungryColor(safeColor);
        }
    }

    /// <summary>
    /// Empties the text but leaves the window's visibility as it is.
    /// </summary>
    public void ClearMessage()
    {
        dungeonWindow.SetMessage("");
    }

    /// <summary>
    /// Adds the message on a new line after any text already there and makes the window visible.
    /// </summary>
    public void Message(string message)
    {
        dungeonWindow.AddMessage(message);
        ShowMessage();
    }

    /// <summary>
    /// The text is emptied before hiding so the next Message starts fresh instead of appending to
    /// old lines.
    /// </summary>
    public void HideMessage()
    {
        dungeonWindow.SetMessage("");
        dungeonWindow.Hide();
    }

    public void ShowMessage()
    {
        dungeonWindow.Show();
    }

    public bool IsSetMessage()
    {
        return dungeonWindow.IsSetMessage();
    }

    public void SetCurrentFloor(int currentNum)
    {
        textCurrentFloor.text = "地下" + currentNum.ToString() + "階";
    }

    public void ShowItemList(List<Item> itemList, List<ItemListWindow.UseAction> useActionList)
    {
        itemListContainer.Show(itemList, useActionList, "所持アイテム", null);
    }

    public void ShowItemListBySelect(List<Item> itemList, System.Action<Item> UseItemAction, UnityAction closeAction)
    {
        itemListContainer.ShowBySelect(itemList, UseItemAction, closeAction);
    }

    public void CloseItemList()
    {
        itemListContainer.Close();
    }

    public bool IsOpenedItemList()
    {
        return itemListContainer.IsOpened();
    }

    public void FadeOut(int currentFloorNum, UnityAction action)
    {
        fader.FadeOut(currentFloorNum, action);
    }

    public void FadeIn(UnityAction action)
    {
        fader.FadeIn(action);
    }
    
    public void OpenYesNo(UnityAction yesAction, UnityAction noAction)
    {
        yesNoWindow.Open(yesAction, noAction);
    }

    public void CloseYesNo()
    {
        yesNoWindow.Close();
    }

    /// <summary>
    /// An optional callback is added as a close listener before the window opens. When the window
    /// reports a chosen use action, that action is not run here: it is added as one more close
    /// listener bound to the item, and then the window is closed.
    /// </summary>
    public void ShowItemDescriptionWindow(Item item, List<ItemListWindow.UseAction> userActionList, UnityAction callback = null)
    {
        if(callback != null)
        {
            itemDescriptionWindow.Popup.AddCloseListener(callback);
        }
        itemDescriptionWindow.Open(item, userActionList, (userAction, useItem) => {
            itemDescriptionWindow.Popup.AddCloseListener(() => { userAction(useItem); });
            itemDescriptionWindow.Close();
        }, null);
    }
}
