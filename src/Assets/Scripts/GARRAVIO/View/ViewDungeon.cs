/*
 * Town view for the dungeon entrance. It shows the DungeonSelect panel and copies each description
 * into the person's message. When a dungeon is chosen, it checks the carried-item limit before
 * moving to the dungeon.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewDungeon : ATownView
{
    DungeonSelect dungeonSelect;
    public override void Init(TownManager townManager)
    {
        base.Init(townManager);
        dungeonSelect = this.TownManager.GetDungeonSelect();
        dungeonSelect.gameObject.SetActive(true);
        dungeonSelect.Init((string description) => {
            this.TownManager.SetMessage(description);
        }, (int index) =>
        {
            // An index of -1 is ignored and the view stays as it is. Any other index is cast to
            // Const.DifficultyType.
            if (index != -1) {
                Const.DifficultyType difficultyType = (Const.DifficultyType)index;
                DungeonTypeData dungeonTypeData = DungeonGlobal.GetDungeonTypeData(difficultyType);
                //持ち込みアイテム数が上限を超えていたら、警告を表示して遷移をさせない
                if (dungeonTypeData.posession_limit != -1 && this.TownManager.player.ItemSum() > dungeonTypeData.posession_limit) {
                    // For example, a limit of 10 with 12 items carried opens this popup and stays
                    // in town. A limit of -1 skips the check.
                    this.TownManager.OpenPopup("持ち込みアイテム数制限", "持ち込めるアイテムは" + dungeonTypeData.posession_limit + "個までです。\n" + this.TownManager.player.ItemSum() + "個のアイテムを持ち込もうとしています。");
                    return;
                }

                this.TownManager.GoToDungeon(difficultyType);
            }
        });
    }

    public override System.Collections.Generic.List<SelectWindow.NameAndAction> SetupNameAndActions()
    {
        // No menu entries here; choices come from the DungeonSelect panel.
        return new List<SelectWindow.NameAndAction>();
    }

    public override void Fin()
    {
        base.Fin();
        // Hides the panel again when leaving this view.
        dungeonSelect.gameObject.SetActive(false);
    }

    public override TownManager.TownInfo SetupTownInfo()
    {
        return new TownManager.TownInfo()
        {
            placeName = "ダンジョンの入り口",
            personName = "",
            personMessage = "ダンジョンを選択してください。",
            personSpriteNum = -1,
            symbolName = ""
        };
    }
}
