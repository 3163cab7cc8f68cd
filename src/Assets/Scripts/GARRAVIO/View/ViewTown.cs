/*
 * Root town view. Its menu opens the dungeon, storage and shop views as forward transitions, so
 * each of them gets a back link to this view. Its greeting depends on how the player last returned
 * from a dungeon.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewTown : ATownView
{
    public override System.Collections.Generic.List<SelectWindow.NameAndAction> SetupNameAndActions()
    {
        List<SelectWindow.NameAndAction> nameAndActions = new List<SelectWindow.NameAndAction>();
        nameAndActions.Add(new SelectWindow.NameAndAction()
        {
            name = "ダンジョン",
            unityAction = delegate
            {
                // Each entry creates a new view instance, and Transition pushes this view onto the
                // history.
                TownManager.Transition(new ViewDungeon());
            }
        });
        nameAndActions.Add(new SelectWindow.NameAndAction()
        {
            name = "アイテム倉庫",
            unityAction = delegate
            {
                TownManager.Transition(new ViewStorage());
            }
        });
        nameAndActions.Add(new SelectWindow.NameAndAction()
        {
            name = "ショップ",
            unityAction = delegate
            {
                TownManager.Transition(new ViewShop());
            }
        });
        return nameAndActions;
    }
    public override TownManager.TownInfo SetupTownInfo()
    {

        string tmpMessage;
        List<string> tmpMessages = new List<string>();
        tmpMessages.Add("今日もいい天気ね。");
        tmpMessages.Add("ダンジョンは入るたびに形が変わるらしいわ。\nとっても不思議ね。");
        tmpMessages.Add("ショップや倉庫を活用してね。");
        tmpMessages.Add("ダンジョンで死んでしまうとアイテムやマニーがすべて無くなるの。\nでも帰還の巻物があればすべて持ち帰ることができるわ。");
        tmpMessages.Add("マニーはダンジョンでは使えないの。\nだからマニーを持ち込むことはできないわ。");
        // A return result takes priority over the random lines. For example, Dead gives a line
        // that includes the player's name.
        if (GlobalData.playerReturnType == Const.PlayerReturnType.Alive) {
            tmpMessage = "おかえりなさい！";
        }
        else if (GlobalData.playerReturnType == Const.PlayerReturnType.Dead) {
            tmpMessage = this.TownManager.player.GetName() + "様。\n死んでしまうとは情けないですね。";
        }
        else if (GlobalData.playerReturnType == Const.PlayerReturnType.Clear) {
            tmpMessage = "おめでとうございます" + this.TownManager.player.GetName() + "様。\nダンジョンをクリアしても村は変化しませんわ。";
        }
        else {

            // With no return result, one of the five lines above is picked at random.
            tmpMessage = tmpMessages[Utility.GetRandom(0, tmpMessages.Count)];
        }

        
        // Resetting to None makes the return greeting appear once; a later call picks a random
        // line.
        GlobalData.playerReturnType = Const.PlayerReturnType.None;


        // Sprite number 0 makes CCharacter alternate person sprites 0 and 1.
        return new TownManager.TownInfo()
        {
            placeName = "村の広場",
            personName = "村人",
            personMessage = tmpMessage,
            personSpriteNum = 0,
            symbolName = "map_spring"
        };
    }
}
