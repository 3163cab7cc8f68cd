using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static GameAccess;

// Dungeon items, played through the host's Dungeon scene: the items are put into the bag with the game's own
// Player.AddItem, the floor's enemies are taken away unless a case places one in front of the hero.
[Collection("Engine")]
public class ItemTests
{

    // The first floor of the dungeon without its enemies, with these items in the bag.
    static List<Item> Enter(string dungeon, params int[] ids)
    {
        EnterWithoutEnemies(dungeon);
        var items = new List<Item>();
        foreach (int id in ids)
        {
            var item = new Item(id, false);
            // Ids 7xx and 8xx are the staffs and arrows used here, where the amount is a charge or
            // stack count. With 1, one swing empties a staff and one shot uses up an arrow stack.
            if (id / 100 == 7 || id / 100 == 8) item.SetAmount(1);
            Hero.AddItem(item);
            items.Add(item);
        }
        return items;
    }

    // 道具: the bag, 整頓 (swords before herbs), and the actions the chosen item allows
    [Fact]
    public void BagListsSortsAndOffersTheItemsActions()
    {
        Enter("はじまりの洞窟", 301);
        string list = Play("tap 道具");
        // The bag already holds more items than Enter adds, so the list shows them before こん棒.
        Assert.Contains("所持アイテム\n[ばかでかパン]\n[あかりの巻物]\n[薬草]\n[こん棒]\n[整頓]", list);
        Assert.Contains("所持アイテム\n[こん棒]\n[あかりの巻物]\n[薬草]\n[ばかでかパン]", Play("tap 整頓"));
        Assert.Contains("薬草\nHPが25回復する。HPが満タンなら最大HPが1増える。\n[飲む]\n[置く]\n[投げる]\n[閉じる]", Play("tap 薬草"));
        Assert.Contains("[装備する]\n[置く]\n[投げる]", Play("tap 閉じる", "tap こん棒"));
    }

    // An unidentified herb is identified on use, heals and is gone; a turn passes
    [Fact]
    public void UsingAnUnidentifiedHerbIdentifiesIt()
    {
        Item herb = Enter("試練の回廊", 101)[0];
        string mystery = herb.GetName();
        Assert.EndsWith("草", mystery);
        int turn = DungeonGlobal.elapsedTurn;
        string shown = Use(herb, "飲む");
        Assert.Contains(mystery + "を飲んだ。\n" + mystery + "は薬草だった。\n最大HPが1増えた。", shown);
        Assert.False(Hero.HasItem(herb));
        Assert.Equal(16, Hero.GetMaxHP());
        Assert.True(DungeonGlobal.elapsedTurn > turn);
    }

    // 強化の巻物 asks for its target, the item underfoot among them
    [Fact]
    public void ScrollAsksForTheItemItWorksOn()
    {
        List<Item> items = Enter("はじまりの洞窟", 203, 301, 401);
        Use(items[2], "置く");
        // Standing on the shield makes it appear as "(足元)" among the scroll's targets.
        Hero.SetPosition(Map.GetMapPartsIncludeOrnament().Find(p => p.ornament == items[2]).GetPosition());
        string choice = Play("tap 道具", "tap 強化の巻物", "tap 読む");
        Assert.Contains("対象のアイテムを選択\n[ばかでかパン]\n[あかりの巻物]\n[薬草]\n[こん棒]\n[(足元)木の盾]", choice);
        // 1割は大きく (+3) 強化される
        string read = Play("tap こん棒", "wait 3");
        // Whether the strengthening is large is random, so the expected amount is read from the
        // message.
        int amount = read.Contains("大きく") ? 3 : 1;
        Assert.Contains("強化の巻物を読んだ。\nこん棒が" + (amount == 3 ? "大きく" : "") + "強化され、\nこん棒+" + amount + "になった！", read);
        Assert.Equal(amount, items[1].GetAmount());
    }

    // あかりの巻物 shows the whole floor (SightFloor's own RectTransform is found while its mask is hidden)
    [Fact]
    public void LightScrollShowsTheWholeFloor()
    {
        Enter("はじまりの洞窟");
        Assert.Contains("あかりの巻物を読んだ。\nこの階全体が見渡せるようになった！", Play("tap 道具", "tap あかりの巻物", "tap 読む", "wait 3"));
        Assert.True(Map.IsSightMap());
    }

    // A staff hits the first enemy ahead and uses a charge; empty, it breaks; into nothing it still uses one
    [Fact]
    public void StaffHitsTheFirstEnemyAndBreaksWhenEmpty()
    {
        List<Item> staffs = Enter("はじまりの洞窟", 702, 701, 708);
        Place(2, 2);
        // With the flag set, the first swing opens the staff explanation first. Closing it saves
        // the flag as false.
        GlobalData.IsInitStaff = true;
        Assert.Contains("杖について", Use(staffs[0], "振る"));
        Assert.Contains("睡眠の杖を振った。\nコボルトに睡眠の効果を与えた！", Play("tap 閉じる", "wait 3"));
        Assert.False(SaveAndLoader.LoadGlobalData().IsInitStaff);
        // The one charge set by Enter is used, so the next swing breaks the staff.
        Assert.Equal(0, staffs[0].GetAmount());
        Assert.Contains("睡眠の杖を壊してしまった。", Use(staffs[0], "振る"));
        Assert.False(Hero.HasItem(staffs[0]));

        RemoveEnemies();
        Use(staffs[1], "振る");
        Assert.Equal(0, staffs[1].GetAmount());
        // Swinging into nothing still uses the charge and lets isUpdate fall back to false.
        Assert.False(Get<bool>("isUpdate"));

        // 分裂の杖: 周りに空きがなければ分裂しないが、ターンは終わる
        Enemy boxed = Place(1);
        // Fills every free tile around the enemy. GetRandomAroundPosition returns Vector2.zero
        // once none is left.
        for (Vector2 around; (around = Utility.GetRandomAroundPosition(boxed.GetPosition(), true, Map, Hero, Enemies)) != Vector2.zero;)
        {
            var neighbour = new Enemy(1);
            neighbour.SetPosition(around);
            Call("GenerateEnemy", neighbour, false, false, true, true);
        }
        // Frozen enemies stay put, so the count around the boxed one can only change by splitting.
        Enemies.ForEach(v => v.SetFreeze(true));
        int count = Enemies.FindAll(v => Utility.IsExistAroundPosition(boxed, v)).Count; // ターンの終わりに離れた所へ湧く敵は数えない
        Use(staffs[2], "振る");
        Assert.Equal(count, Enemies.FindAll(v => Utility.IsExistAroundPosition(boxed, v)).Count);
        Assert.False(Get<bool>("isUpdate"));
    }

    // Equipped arrows: the arrow button shows the stack and counts down
    [Fact]
    public void ArrowButtonShootsTheEquippedStack()
    {
        List<Item> items = Enter("はじまりの洞窟", 801, 803);
        Item arrows = items[0], silver = items[1];
        Use(silver, "置く");
        Hero.SetPosition(Map.GetMapPartsIncludeOrnament().Find(p => p.ornament == silver).GetPosition());
        // The silver arrow's amount is 1, so this shot uses it up and it leaves the floor.
        Play("tap 足元", "tap 撃つ", "wait 3"); // 装備していない最後の銀の矢を足元から
        Assert.Null(Map.GetMapPartsIncludeOrnament().Find(p => p.ornament == silver));
        Assert.False(Get<bool>("isUpdate"));
        arrows.SetAmount(3);
        Assert.Contains("[3]\n", Use(arrows, "装備する"));
        Place(2, 2);
        // The arrow button is labelled with the stack size, so it is tapped as "3".
        Assert.Contains("[2]\n", Play("tap 3", "wait 3"));
        Assert.Equal(2, arrows.GetAmount());
    }

    // Sword and shield add attack and defense; a cursed one cannot be taken off or put down
    [Fact]
    public void CursedEquipmentCannotBeTakenOff()
    {
        List<Item> items = Enter("はじまりの洞窟", 301, 401);
        items[1].SetCurse(true);
        Use(items[0], "装備する");
        Assert.Contains("木の盾[呪]を装備した。\n木の盾[呪]は呪われていた！", Use(items[1], "装備する"));
        // The club and the shield each add 1 to the hero's starting attack and defense.
        Assert.Equal((2, 2), (Hero.GetAttack(), Hero.GetDefense()));
        Assert.Contains("木の盾は呪われていて外せない。", Use(items[1], "置く"));
        Assert.True(items[1].IsEquip());
    }

    // Put, pick up from underfoot, throw at an enemy, and a full bag refuses the item underfoot but can exchange
    [Fact]
    public void PutPickUpThrowAndExchange()
    {
        List<Item> items = Enter("はじまりの洞窟", 102);
        Assert.Contains("弟切草を地面に置いた。", Use(items[0], "置く"));
        Hero.SetPosition(Map.GetMapPartsIncludeOrnament().Find(p => p.ornament == items[0]).GetPosition());
        Assert.Contains("弟切草\nHPが100回復する。HPが満タンなら最大HPが2増える。\n[飲む]\n[投げる]\n[拾う]\n[交換する]", Play("tap 足元"));
        Assert.Contains("弟切草を拾った。", Play("tap 拾う", "wait 2"));
        Assert.True(Hero.HasItem(items[0]));

        // Evasion 0 makes the thrown herb always hit.
        Place(2, 2).enemyStatus.evasion = 0;
        Assert.Contains("勇者は弟切草を投げた。\nコボルトのHPが100回復した。", Use(items[0], "投げる"));
        Assert.False(Hero.HasItem(items[0]));

        RemoveEnemies();
        // Puts a 薬草 (id 101) on the floor so there is one underfoot to refuse and exchange.
        Use(Hero.itemList[2], "置く");
        Hero.SetPosition(Map.GetMapPartsIncludeOrnament().Find(p => p.ornament is Item i && i.master.id == 101).GetPosition());
        while (Hero.itemList.Count < 30) Hero.AddItem(new Item(604, false));
        Assert.Contains("アイテムがいっぱいでこれ以上拾えない。\n薬草の上に乗った。", Play("tap 足元", "tap 拾う", "wait 2"));
        Assert.Contains("手持ちのあかりの巻物と足元の薬草を入れ替えた。", Play("tap 足元", "tap 交換する", "tap あかりの巻物", "wait 2"));
        // The exchanged herb takes the freed last slot, index 29.
        Assert.Equal(101, Hero.itemList[29].master.id);
    }

    // Unidentified items show their mystery name in green; 名付ける names every item of that kind
    [Fact]
    public void NamingAnUnidentifiedKind()
    {
        List<Item> rings = Enter("試練の回廊", 501, 501);
        Assert.EndsWith("腕輪", rings[0].GetName());
        Assert.Equal(new Color(0.3f, 0.8f, 0.3f), rings[0].GetColor());
        Assert.Contains("名前をつける\n{ItemNameInput: }", Play("tap 道具", "tap " + rings[0].GetName(), "tap 名付ける"));
        Assert.Contains("[腕輪:きんわ]\n[腕輪:きんわ]\n", Play("type ItemNameInput きんわ", "tap 決定", "tap 道具"));
    }

    // 足元: nothing, the stairs, a trap
    [Fact]
    public void UnderfootButton()
    {
        Enter("はじまりの洞窟");
        Assert.Contains("足元には何も無かった。", Play("tap 足元"));
        List<MapParts> parts = Map.GetMapPartsIncludeOrnament();
        Hero.SetPosition(parts.Find(p => p.GetOrnamentType() == Const.OrnamentType.DownStairs).GetPosition());
        Assert.Contains("階段を降りますか？\n[はい]\n[いいえ]", Play("tap 足元"));
        // PlaceTrap returns the trap's direction from the hero, so this moves the hero onto the
        // trap.
        Hero.SetPosition(Hero.GetPosition() + Utility.GetDirection(PlaceTrap(2)));
        Assert.Contains("毒矢の罠を踏みますか?\n[はい]\n[いいえ]", Play("tap いいえ", "tap 足元"));
    }

    // Names with +N, [N], [呪], [★]; prices; sort order by kind
    [Fact]
    public void ItemNamesPricesAndSortOrder()
    {
        Enter("はじまりの洞窟");
        var sword = new Item(302, false);
        sword.SetReveal(true);
        sword.SetAmount(2);
        sword.SetCurse(true);
        Assert.Equal("カタナ+2[呪]", sword.GetName());
        Assert.Equal(800 + 100 - 100, sword.GetPrice());
        var shield = new Item(401, false);
        shield.SetReveal(true);
        shield.SetProtection(true);
        Assert.Equal("木の盾[★]", shield.GetName());
        var arrows = new Item(802, false);
        arrows.SetAmount(5);
        Assert.Equal(("鉄の矢[5]", 40), (arrows.GetName(), arrows.GetPrice()));
        Assert.Equal(10, new Item(603, false).GetPrice());
        Assert.True(sword.GetSortOrder() > new Item(101, false).GetSortOrder());
    }

    // The bag holds 30 items; arrows join their stack and money goes to the purse even then
    [Fact]
    public void BagLimit()
    {
        Enter("はじまりの洞窟", 801);
        while (Hero.itemList.Count < 30) Hero.AddItem(new Item(604, false));
        // At 30 items a new kind is refused, but arrows join their stack and money goes to the
        // purse.
        Assert.False(Hero.IsItemGainable(new Item(101, false)));
        Assert.True(Hero.IsItemGainable(new Item(801, false)));
        var gold = new Item(901, false);
        gold.SetAmount(120);
        Assert.True(Hero.IsItemGainable(gold));
        Hero.AddItem(gold);
        // The gold does not take a slot: the count stays 30 and the 120 is added to the purse.
        Assert.Equal((30, 120), (Hero.itemList.Count, Hero.GetPlayerStatus().money));
    }
}
