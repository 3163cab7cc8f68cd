/*
 * Shows one item's name, description and color in its PopupWindow, with an optional price. It adds
 * a button for each use action that applies to the item. Popup is looked up in Start, so Open must
 * come after Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ItemDescriptionWindow : MonoBehaviour
{
    Item item;
    [SerializeField]
    GameObject priceArea;

    public PopupWindow Popup { get; private set; }

    void Start()
    {
        Popup = GetComponent<PopupWindow>();
        gameObject.SetActive(false);
    }

    public void Open(Item item, List<ItemListWindow.UseAction> useActionList, UnityAction<UnityAction<Item>, Item> callbackAction, ItemListWindow.CalcPrice calcPrice = null)
    {
        this.item = item;
        // Actions whose isDisplay returns false get no button; each button's label comes from
        // buttonName for this item.
        foreach (ItemListWindow.UseAction useAction in useActionList)
        {
            if (useAction.isDisplay(item))
            {
                Button button = Popup.AddButton(useAction.buttonName(item));
                // The click hands the chosen action and the item back to the caller instead of
                // running the action itself, then closes this popup.
                button.onClick.AddListener(delegate
                {
                    callbackAction(useAction.useAction, item);
                    Popup.Close();
                });
            }
        }

        if (calcPrice != null)
        {
            priceArea.SetActive(true);
            priceArea.GetComponentInChildren<Text>().text = calcPrice(item).ToString();
        }
        else
        {
            priceArea.SetActive(false);
        }

        string name = item.GetDescriptionName();
        Color color = item.GetColor();
        string str = item.GetDescription();
        Popup.Open(name, str, color);
        // The price area's layout is rebuilt before the popup, so the popup's rebuild sees the
        // price area's final size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(priceArea.transform as RectTransform);
        Popup.Rebuild();
    }

    public void Close()
    {
        Popup.Close();
    }

    public bool IsOpened()
    {
        return gameObject.activeSelf;
    }
}
