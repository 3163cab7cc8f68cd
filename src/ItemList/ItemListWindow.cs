/*
 * Lists items as buttons under itemListObject inside a PopupWindow. Clicks go either to a
 * selection callback (ShowBySelect) or to ItemDescriptionWindow (Show and its storage and shop
 * variants). Each opening registers Close as a close listener, and Close destroys the item
 * buttons, so every opening rebuilds the list from scratch. A use action picked in the description
 * window is deferred: it is registered as a close listener and runs when the list popup closes.
 * Price labels appear only when a CalcPrice is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ItemListWindow : MonoBehaviour
{
    [SerializeField]
    Button prefabItemListButton;
    [SerializeField]
    GameObject prefabPriceObject;
    [SerializeField]
    GameObject itemListObject;
    [SerializeField]
    ItemDescriptionWindow itemDescriptionWindow;

    /// <summary>
    /// One button offered in the description window: its label, what it does to the item, and
    /// whether it appears for that item.
    /// </summary>
    public class UseAction
    {
        public ButtonName buttonName;
        public UnityAction<Item> useAction;
        public IsDisplay isDisplay;
    }

    public delegate string ButtonName(Item item);

    public delegate bool IsDisplay(Item item);

    public delegate int CalcPrice(Item item);

    PopupWindow popupWindow;
    Action<Item> selectedItemAction;
    Item targetItem;
    UnityAction<Item> targetAction;

    void Start()
    {
        popupWindow = GetComponent<PopupWindow>();
        gameObject.SetActive(false);
    }

    public void ShowBySelect(List<Item> itemList, Action<Item> callbackAction, UnityAction closeAction)
    {
        popupWindow.AddCloseListener(Close);
        popupWindow.AddCloseListener(closeAction);

        // Each click passes that item to callbackAction through UseSelectedItem and then closes
        // the popup.
        foreach (Item item in itemList)
        {
            SetItemObject(item, delegate
            {
                UseSelectedItem(item);
            });
        }

        selectedItemAction = callbackAction;

        popupWindow.Open("対象のアイテムを選択", "説明");
    }

    public void ShowAtStorageDeposit(List<Item> itemList, List<UseAction> useActionList)
    {
        Show(itemList, useActionList, "預けるアイテムを選択");
    }

    public void ShowAtStorageWithdraw(List<Item> itemList, List<UseAction> useActionList)
    {
        Show(itemList, useActionList, "取り出すアイテムを選択");
    }

    public void ShowAtShopBuy(List<Item> itemList, List<UseAction> useActionList, CalcPrice calcPrice)
    {
        Show(itemList, useActionList, "購入するアイテムを選択", calcPrice: calcPrice);
    }

    public void ShowAtShopCell(List<Item> itemList, List<UseAction> useActionList, CalcPrice calcPrice, UnityAction cellAll)
    {
        Show(itemList, useActionList, "売却するアイテムを選択", calcPrice: calcPrice);
        // The bulk-sell button calls cellAll directly and does not close the list.
        popupWindow.AddButton("一括売却").onClick.AddListener(delegate
        {
            cellAll();
        });
    }

    public void Sort(List<Item> itemList)
    {
        // Sorts in place by descending GetSortOrder; items with orders 3, 7 and 5 end up as 7, 5,
        // 3.
        itemList.Sort(delegate (Item item1, Item item2)
        {
            return item2.GetSortOrder() - item1.GetSortOrder();
        });
    }

    public void Show(List<Item> itemList, List<UseAction> useActionList, string popupTitle = "所持アイテム", CalcPrice calcPrice = null)
    {
        popupWindow.AddCloseListener(Close);
        // The sort button is offered only when no prices are shown.
        if (calcPrice == null)
            popupWindow.AddButton("整頓").onClick.AddListener(delegate
            {
                // Sorts the caller's list, closes the popup, and registers a close listener that
                // calls Show again with the same arguments, so the list is redrawn in the new
                // order.
                Sort(itemList);
                popupWindow.Close();
                popupWindow.AddCloseListener(delegate
                {
                    Show(itemList, useActionList, popupTitle, calcPrice: calcPrice);
                });
            });

        foreach (Item item in itemList)
        {
            SetItemObject(item, delegate
            {
                itemDescriptionWindow.Open(item, useActionList, delegate (UnityAction<Item> useAction, Item useItem)
                {
                    // targetItem is a field, so the deferred action uses whichever item was picked
                    // last before the popup closed.
                    targetItem = useItem;
                    popupWindow.AddCloseListener(delegate
                    {
                        useAction(targetItem);
                    });
                    popupWindow.Close();
                }, calcPrice);
            }, calcPrice);
        }

        popupWindow.Open(popupTitle, "説明");
    }

    void SetItemObject(Item item, UnityAction action, CalcPrice calcPrice = null)
    {
        Button button = Instantiate(prefabItemListButton);
        Text text = button.GetComponentInChildren<Text>();
        text.text = item.GetDescriptionName();
        text.color = item.GetColor();
        button.onClick.AddListener(action);
        button.transform.SetParent(itemListObject.transform);
        // SetParent kept world coordinates, so scale and position are reset here to fit the list
        // layout.
        RectTransform rectTransform = button.GetComponent<RectTransform>();
        rectTransform.localScale = Vector3.one;
        rectTransform.anchoredPosition3D = Vector3.zero;

        if (calcPrice != null)
        {
            GameObject priceObject = Instantiate(prefabPriceObject);
            // Passing false keeps the price label's local layout relative to the button.
            priceObject.transform.SetParent(button.transform, false);
            priceObject.GetComponentInChildren<Text>().text = calcPrice(item).ToString();
        }
    }

    public void UseSelectedItem(Item targetItem)
    {
        // Relies on ShowBySelect having set selectedItemAction.
        selectedItemAction(targetItem);
        popupWindow.Close();
    }

    public void Close()
    {
        Transform parentTransform = itemListObject.transform;
        // Destroy takes effect at the end of the frame, so destroying children while iterating
        // over them is allowed.
        foreach (Transform childTransform in parentTransform)
            Destroy(childTransform.gameObject);
    }

    public bool IsOpened()
    {
        return popupWindow.IsOpened();
    }
}
