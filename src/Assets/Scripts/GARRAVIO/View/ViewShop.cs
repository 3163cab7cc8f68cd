/*
 * Shop view with buy and cell menus. The constructor builds a catalogue of revealed shop items
 * each time the view is created. Buying adds a copy of a catalogue item and deducts its price.
 * Cell removes an item from the possession list and credits its player cell price. Each successful
 * action reopens the same list so it shows the new state, and money changes are saved. The money
 * display is drawn in front while this view is active.
 */
using System.Collections.Generic;
using UnityEngine;


public class ViewShop : ATownView
{
    /// <summary>
    /// Catalogue entries stay in this list; a purchase adds item.Copy() rather than the entry
    /// itself.
    /// </summary>
    List<Item> cellItemList;

    public ViewShop() 
    {
        List<int> cellItemIdList = DungeonGlobal.GetShopItemIdList();
        cellItemList = new List<Item>();
        foreach (int cellItemId in cellItemIdList) {
            Item item = new Item(cellItemId);
            item.SetReveal(true);
            // Arrows and staffs are stocked with an amount of 5. Power rings take their master
            // effect_amount as their amount.
            if (item.itemType == Const.ItemType.Arrow) {
                item.SetAmount(5);
            } else if (item.itemType == Const.ItemType.Staff) {
                item.SetAmount(5);
            }
            if (item.itemType == Const.ItemType.Ring && item.master.effect_type == Const.ItemEffectType.Power) {
                item.SetAmount(item.master.effect_amount);
            }

            cellItemList.Add(item);
        }
    }
    public override System.Collections.Generic.List<SelectWindow.NameAndAction> SetupNameAndActions()
    {
        List<SelectWindow.NameAndAction> nameAndActions = new List<SelectWindow.NameAndAction>();
        nameAndActions.Add(new SelectWindow.NameAndAction() {
            name = "アイテムを購入",
            unityAction = delegate {
                ShowItemListForBuy();
            }
        });
        nameAndActions.Add(new SelectWindow.NameAndAction() {
            name = "アイテムを売却",
            unityAction = delegate {
                ShowItemListForCell();
            }
        });
        return nameAndActions;
    }

    public override void Init(TownManager townManager)
    {
        base.Init(townManager);
        //所持金UIを手前に持って来る
        Canvas overSortCanvas = this.TownManager.GetPosessionMoneyObject().GetComponent<Canvas>();
        overSortCanvas.overrideSorting = true;
        // With overrideSorting on, sorting order 10 draws the money canvas above canvases with a
        // lower order.
        overSortCanvas.sortingOrder = 10;
    }

    public override void Fin()
    {
        base.Fin();
        //所持金UIを手前に持って来る処理を解除
        this.TownManager.GetPosessionMoneyObject().GetComponent<Canvas>().overrideSorting = false;
    }

    public override TownManager.TownInfo SetupTownInfo()
    {
        List<string> tmpMessages = new List<string>();
        tmpMessages.Add("何の用だい。");
        tmpMessages.Add("セールなんてやらないよ。");
        tmpMessages.Add("アイテムを沢山揃えてるよ。買っていきな。");
        tmpMessages.Add("アイテムを一括売却する前に、必ず大事なアイテムを倉庫のじいさんに預けるんじゃぞ。");

        // Sprite number 4 makes CCharacter alternate person sprites 4 and 5.
        return new TownManager.TownInfo()
        {
            placeName = "ショップ",
            personName = "ばばあ",
            personMessage = tmpMessages[Utility.GetRandom(0, tmpMessages.Count)],
            personSpriteNum = 4,
            symbolName = "map_shop",
        };
    }

    void ShowItemListForBuy() {
        ItemListWindow itemListWindow = this.TownManager.GetItemListWindow();
        // The same delegate prices both the list display and the purchase check.
        ItemListWindow.CalcPrice getPrice = (Item item) => {
            return item.GetPrice();
        };
        itemListWindow.ShowAtShopBuy(cellItemList, new List<ItemListWindow.UseAction>()
        {
            new ItemListWindow.UseAction()
            {
                buttonName = (item) => {
                    return "購入";
                },
                useAction = (item) => {
                    // Money is deducted only after AddItem succeeds, so a full inventory costs
                    // nothing. For example, 100 money and a price of 80 leaves 20.
                    if (GlobalData.money >= getPrice(item)) {
                        if (this.TownManager.AddItem(item.Copy())) {
                            GlobalData.money -= getPrice(item);
                            this.TownManager.UpdatePosessionMoney();
                            SaveAndLoader.SaveGlobalData();
                            // Reopening the buy list refreshes it after the purchase.
                            ShowItemListForBuy();
                        }
                        else {
                            this.TownManager.OpenPopup("所持数上限", "アイテムがいっぱいで購入できませんでした。");
                        }
                    }
                    else {
                        this.TownManager.OpenPopup("マニー不足", "マニー不足で購入できませんでした。");
                    }
                },
                isDisplay = (item) => {
                    return true;
                }
            }
        },
        getPrice);
    }
    void ShowItemListForCell() {
        ItemListWindow itemListWindow = this.TownManager.GetItemListWindow();
        ItemListWindow.CalcPrice getPrice = (Item item) => {
            // The sale price comes from GetPlayerCellPrice, separate from the buy price.
            return item.GetPlayerCellPrice();
        };
        itemListWindow.ShowAtShopCell(GlobalData.posessionItemList, new List<ItemListWindow.UseAction>()
        {
            new ItemListWindow.UseAction()
            {
                buttonName = (item) => {
                    return "売却";
                },
                useAction = (item) => {
                    // RemoveItem already saves; the save below also records the money credit.
                    if (this.TownManager.RemoveItem(item)) {
                        GlobalData.money += getPrice(item);
                        this.TownManager.UpdatePosessionMoney();
                        SaveAndLoader.SaveGlobalData();
                        ShowItemListForCell();
                    }
                    else {
                        this.TownManager.OpenPopup("売却に失敗", "アイテムの売却に失敗しました。");
                    }
                },
                isDisplay =　(item) => {
                    return true;
                }
            }
        },
        getPrice,
        delegate {
            PopupWindow popup = this.TownManager.tmpPopup;
            popup.AddButton("売却").onClick.AddListener(delegate {
                // The sum is taken before Clear, so it covers every carried item.
                GlobalData.money += this.TownManager.player.GetItemPlayerCellPriceSum();
                this.TownManager.player.itemList.Clear();
                this.TownManager.UpdatePosessionMoney();
                SaveAndLoader.SaveGlobalData();
                popup.Close();
                this.TownManager.GetItemListWindow().Close();
            });
            // The total shown is computed when the popup opens.
            popup.Open("一括売却", "所持品を一括で売却します。\n" + this.TownManager.player.GetItemPlayerCellPriceSum() + "マニー");
        });
    }
}
