/*
 * Storage view with deposit and withdraw menus. It moves items between
 * GlobalData.posessionItemList and GlobalData.depositedItemList through TownManager, which saves
 * each move. A successful move reopens the same list to show the updated contents. A refused move
 * opens a popup and leaves both lists unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewStorage : ATownView
{
    public override System.Collections.Generic.List<SelectWindow.NameAndAction> SetupNameAndActions()
    {
        List<SelectWindow.NameAndAction> nameAndActions = new List<SelectWindow.NameAndAction>();
        nameAndActions.Add(new SelectWindow.NameAndAction()
        {
            name = "倉庫に預ける",
            unityAction = delegate
            {
                ShowItemListForDeposit();
            }
        });
        nameAndActions.Add(new SelectWindow.NameAndAction()
        {
            name = "倉庫から出す",
            unityAction = delegate
            {
                ShowItemListForWithdraw();
            }
        });
        return nameAndActions;
    }

    public override TownManager.TownInfo SetupTownInfo()
    {
        List<string> tmpMessages = new List<string>();
        tmpMessages.Add("何の用だね。");
        // 30 matches the storage cap checked in DepositStorageItem.
        tmpMessages.Add("アイテムは" + 30 + "個まで預けられるんじゃ。");
        tmpMessages.Add("大事なアイテムは預けるといいぞい。");

        // Sprite number 2 makes CCharacter alternate person sprites 2 and 3.
        return new TownManager.TownInfo()
        {
            placeName = "アイテム倉庫",
            personName = "じじい",
            personMessage = tmpMessages[Utility.GetRandom(0, tmpMessages.Count)],
            personSpriteNum = 2,
            symbolName = "map_storage",
        };
    }
    void ShowItemListForDeposit() {
        ItemListWindow itemListWindow = this.TownManager.GetItemListWindow();
        itemListWindow.ShowAtStorageDeposit(GlobalData.posessionItemList, new List<ItemListWindow.UseAction>()
        {
            new ItemListWindow.UseAction()
            {
                buttonName = (item) => {
                    return "預ける";
                },
                useAction = (item) => {
                    // This is refused only when storage already holds 30 items.
                    if (this.TownManager.DepositStorageItem(item))
                    {
                        // Reopening shows the possession list without the deposited item.
                        ShowItemListForDeposit();
                    }
                    else {
                        this.TownManager.OpenPopup("倉庫のアイテム上限", "倉庫がいっぱいで預けられませんでした。");
                    }
                },
                isDisplay = (item) => {
                    return true;
                }
            }
        });
    }
    void ShowItemListForWithdraw() {
        ItemListWindow itemListWindow = this.TownManager.GetItemListWindow();
        itemListWindow.ShowAtStorageWithdraw(GlobalData.depositedItemList, new List<ItemListWindow.UseAction>()
        {
            new ItemListWindow.UseAction()
            {
                buttonName = (item) => {
                    return "取り出す";
                },
                useAction = (item) => {
                    // This is refused when the player is at item capacity.
                    if (this.TownManager.WithdrawStorageItem(item))
                    {
                        // Reopening shows the storage list without the withdrawn item.
                        ShowItemListForWithdraw();
                    }
                    else {
                        this.TownManager.OpenPopup("所持数上限", "アイテムがいっぱいで取り出せませんでした。");
                    }
                },
                isDisplay = (item) => {
                    return true;
                }
            }
        });
    }
}
