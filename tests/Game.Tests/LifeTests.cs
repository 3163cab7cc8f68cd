/*
 * Plays life in the dungeon through the host's scripted commands (tap, touch, release, wait, show)
 * and checks the returned screen text together with the live game state reached through
 * GameAccess. Step is the building block: it starts a coroutine that lifts the finger once the
 * hero's position changes, so a touch ends after one move. StepAlone clears enemies before
 * stepping, and StepOnTrap repeats steps until a trap goes off. Most tests begin with
 * EnterWithoutEnemies and switch off a tutorial flag, so that no explanation popup covers the
 * screens the asserts read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static GameAccess;

// Life in the dungeon: traps, hunger, tutorials, saving and resuming, death, the return scroll and the menu,
// played through the host's scenes.
[Collection("Engine")]
public class LifeTests
{

    // A short touch on a pad button: the finger is lifted once the hero has moved.
    static string Step(Const.DirectionTYPE direction)
    {
        // The watcher starts before the touch so that it records the tile the hero leaves from.
        // Without it the touch would stay held for the whole wait.
        Manager.StartCoroutine(LiftOnMove(Hero.GetPosition()));
        return Play("touch " + direction, "wait 2");
    }

    // A step with no enemy about (one can appear at the end of any turn and get in the way).
    static string StepAlone(Const.DirectionTYPE direction)
    {
        RemoveEnemies();
        return Step(direction);
    }

    /// <summary>
    /// Polls once per frame. If the step is blocked and the hero never moves, it keeps waiting and
    /// the finger stays down.
    /// </summary>
    static IEnumerator LiftOnMove(Vector2 from)
    {
        while (Hero.GetPosition() == from) yield return null;
        Input.SetTouch(false, Vector2.zero);
    }

    // Steps onto the trap (and back off) until it goes off.
    static string StepOnTrap(Const.DirectionTYPE direction)
    {
        // Seven minus the direction's value is the direction used to step back off the trap tile.
        Const.DirectionTYPE back = (Const.DirectionTYPE)(7 - (int)direction);
        // Allows at most 20 tries. After each failed go-off the hero steps back, so the next Step
        // lands on the trap again.
        for (int i = 0; i < 20; i++)
        {
            string screen = Step(direction);
            if (!screen.Contains("罠は発動しなかった。")) return screen;
            Play("wait 2");
            Step(back);
        }
        // Returns an empty string when the trap failed all 20 times, which makes the callers'
        // Contains asserts fail.
        return "";
    }

    // The status bar and the mini map, without the messages.
    static string Board(string screen) => string.Join("\n", screen.Split('\n').Where(line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^([.@>!?E^ ]+|[0-9/]+|Lv\.[0-9]+|地下[0-9]+階)$")));

    // 罠: 見えないまま踏むと発動するか不発、効果 (毒矢のダメージ) のあと耐久が尽きて壊れる
    [Fact]
    public void TrapsAreHiddenGoOffOrFailAndBreak()
    {
        EnterWithoutEnemies();
        // Switching off the trap tutorial flag keeps its explanation from appearing over the
        // screens checked below.
        GlobalData.IsInitTrap = false;
        // PlaceTrap(2) returns the direction from the hero to the new trap. The next lines cast
        // the ornament on that tile.
        Const.DirectionTYPE direction = PlaceTrap(2);
        Const.DirectionTYPE back = (Const.DirectionTYPE)(7 - (int)direction);
        var trap = (Trap)Map.GetMapParts(Hero.GetPosition() + Utility.GetDirection(direction)).ornament;
        // The trap starts hidden, so the map shows no ^ before it is stepped on.
        Assert.DoesNotContain("^", Host.Run("show"));
        // Durability 100 keeps the trap from breaking while the loop collects both outcomes.
        trap.SetDurableValue(100);
        var seen = new HashSet<string>();
        // Stops as soon as both a failure and a hit have been seen, or after 30 rounds. HP is
        // topped up every round so the poison arrow cannot kill the hero.
        for (int i = 0; i < 30 && seen.Count < 2; i++)
        {
            Hero.AddHP(99);
            string screen = StepAlone(direction);
            Assert.Contains("毒矢の罠を踏んだ。", screen);
            // "?" marks a screen with neither message, and it would make the set comparison below
            // fail.
            seen.Add(screen.Contains("罠は発動しなかった。") ? "failed" : screen.Contains("のダメージを受けた！") ? "hit" : "?");
            Step(back);
        }
        Assert.Equal(new HashSet<string> { "failed", "hit" }, seen);
        // After it has been stepped on, the trap is visible as ^ on the map.
        Assert.Contains("^", Host.Run("show"));
        // With durability 1, the next time the trap goes off it breaks.
        trap.SetDurableValue(1);
        string broken = "";
        for (int i = 0; i < 30 && !broken.Contains("罠は壊れた。"); i++)
        {
            Hero.AddHP(99);
            broken = StepAlone(direction);
            // The hero stays on the tile once the trap breaks, so the check below reads the
            // ornament at the hero's own position.
            if (!broken.Contains("罠は壊れた。")) Step(back);
        }
        Assert.Contains("罠は壊れた。", broken);
        Assert.Equal(Const.OrnamentType.Empty, Map.GetOrnamentType(Hero.GetPosition()));
        // PlaceTrap(0) gives a pit. After the wait the status shows 地下2階, and the hero's image is
        // parented under mapObjectsContainer.
        Assert.Contains("落とし穴を踏んだ。", Watch(() => StepOnTrap(PlaceTrap(0))));
        Assert.Contains("地下2階", Play("wait 5"));
        Assert.Equal(2, Hero.GetCurrentFloorNum());
        Assert.Same(Get<GameObject>("mapObjectsContainer").transform, Hero.GetImage().transform.parent);
    }

    // 満腹度: 歩くと減り、警告は一度ずつ、0 で HP が減る; パンで回復、満腹なら最大値が上がる
    [Fact]
    public void HungerFallsWarnsOnceStarvesAndBreadRestores()
    {
        EnterWithoutEnemies();
        // The hunger tutorial is switched off so its popup does not cover the warnings.
        GlobalData.IsInitHungry = false;
        Const.DirectionTYPE direction = FreeDirection(), back = (Const.DirectionTYPE)(7 - (int)direction);
        // Leaves hunger at 3010, so one step takes it to the 3000 asserted below and brings up the
        // first warning.
        Hero.SubHungry(Hero.GetHungry() - 3010);
        Assert.Contains("お腹が空いてきた…", StepAlone(direction));
        Assert.Equal(3000, Hero.GetHungry());
        // The first warning is shown only once, so the next step does not repeat it.
        Assert.DoesNotContain("お腹が空いてきた…", StepAlone(back));
        // Works the same way as before: 1010 falls to 1000 on the next step, which brings up the
        // stronger warning.
        Hero.SubHungry(Hero.GetHungry() - 1010);
        Assert.Contains("ものすごくお腹が空いてきた…", StepAlone(direction));
        // At hunger 0 the next three steps each show a different starvation message in turn. After
        // that, each step costs 1 HP.
        Hero.SubHungry(Hero.GetHungry());
        Assert.Contains("お腹が空きすぎて死にそう…！", StepAlone(back));
        Assert.Contains("早く何か食べないと…！", StepAlone(direction));
        Assert.Contains("死んでしまう…！", StepAlone(back));
        int hp = Hero.GetHP();
        StepAlone(direction);
        Assert.Equal(hp - 1, Hero.GetHP());
        RemoveEnemies();
        // Item 601 in the starting bag is the bread whose eating message is checked on the next
        // line.
        Item bread = Hero.itemList.First(item => item.master.id == 601);
        Assert.Contains("ばかでかパンを食べた。\n満腹度が100回復した。", Use(bread, "食べる"));
        // Eating a second bread after adding 100 more hunger raises the maximum, which is checked
        // as 11000.
        Hero.AddHungry(100);
        var more = new Item(601, true);
        Hero.AddItem(more);
        // Enemies are cleared again because using an item ends a turn, and an enemy can appear at
        // the end of a turn.
        RemoveEnemies();
        Use(more, "食べる");
        Assert.Equal(11000, Hero.GetMaxHungry());
        Hero.SubHungry(Hero.GetHungry());
        // With hunger 0, this hunger state and 1 HP, the next step is death by starvation.
        Hero.hungryState = Player.HungryState.NoticedThird3;
        Hero.SubHP(Hero.GetHP() - 1);
        Assert.Contains("勇者は死んでしまった！", StepAlone(back)); // 餓死
        Assert.Contains("死んでしまいました", Play("wait 3"));
    }

    // チュートリアル: DASH と STEP の説明は最初の一度だけ、見たことはセーブされる
    [Fact]
    public void TutorialsOpenOnceAndAreSaved()
    {
        EnterWithoutEnemies();
        // Both flags set to true mean the DASH and STEP explanations have not been seen yet.
        GlobalData.IsInitDash = GlobalData.IsInitStep = true;
        Assert.Contains("DASHボタンをいちどタップするとDASHモードになります。", Play("tap DASH", "wait 1"));
        // After closing, a second DASH tap no longer shows the explanation.
        Assert.DoesNotContain("DASHモード", Play("tap 閉じる", "tap DASH", "wait 1"));
        // A touch released at once opens the STEP explanation.
        Assert.Contains("STEPボタンを長押しすると", Play("touch STEP", "release", "wait 1"));
        Play("tap 閉じる");
        int steps = Hero.GetPlayerStatus().step_num;
        // Held for a second, the STEP button now steps instead of explaining, which raises
        // step_num.
        Assert.DoesNotContain("STEPボタンを長押しすると", Play("touch STEP", "wait 1", "release", "wait 1"));
        Assert.True(Hero.GetPlayerStatus().step_num > steps);
        // The flags have been written as JSON false values to the global save file.
        string saved = System.Text.Encoding.UTF8.GetString(System.IO.File.ReadAllBytes(SaveAndLoader.saveFileGlobal));
        Assert.Contains("\"IsInitDash\":false", saved);
        Assert.Contains("\"IsInitStep\":false", saved);
    }

    // セーブと再開: ターンの終わりにセーブされ、タイトルから続けると同じ階・勇者・持ち物・敵・罠が戻る
    [Fact]
    public void SavedTurnResumesFromTheTitle()
    {
        GameFixture.EnterDungeon();
        PlaceTrap(3);
        // A nickname given to item 109 must come back after the restart.
        DungeonGlobal.nicknamelist[109] = "にがい草";
        Hero.SetStatusEffect(Const.ItemEffectType.Slow);
        Enemies.ForEach(enemy => enemy.SetStatusEffect(Const.ItemEffectType.Sleep)); // 誰も勇者を襲わない
        // The step ends a turn, which writes the save that is resumed below.
        string before = Step(FreeDirection());
        // A tuple snapshot of position, HP, hunger, elapsed turns and item ids, compared as a
        // whole after resuming.
        var hero = (Hero.GetPosition(), Hero.GetHP(), Hero.GetHungry(), DungeonGlobal.elapsedTurn, string.Join(",", Hero.itemList.Select(item => item.master.id)));
        string enemies = string.Join(",", Enemies.Select(enemy => enemy.GetPosition()));
        int traps = Map.GetMapPartsIncludeOrnament().Count(parts => parts.IsTrap());

        Host.Start();
        // The saved Easy difficulty must win over this value, as asserted after resuming.
        GlobalData.selectedDifficultyType = Const.DifficultyType.Hard; // 起動し直した後の既定値
        Assert.Contains("つづきから開始しますか？", Play("tap TAP TO START"));
        // Only the map and status lines are compared; the message lines are left out.
        Assert.Equal(Board(before), Board(Play("tap はい", "wait 10")));
        Assert.Equal(Const.DifficultyType.Easy, DungeonGlobal.difficultyType);
        Assert.Equal(hero, (Hero.GetPosition(), Hero.GetHP(), Hero.GetHungry(), DungeonGlobal.elapsedTurn, string.Join(",", Hero.itemList.Select(item => item.master.id))));
        Assert.Equal("にがい草", DungeonGlobal.nicknamelist[109]);
        Assert.Equal(enemies, string.Join(",", Enemies.Select(enemy => enemy.GetPosition())));
        Assert.Equal(traps, Map.GetMapPartsIncludeOrnament().Count(parts => parts.IsTrap()));
        Assert.True(Hero.hasStatusEffect(Const.ItemEffectType.Slow));
        Vector2 at = Hero.GetPosition();
        // Movement still works in the resumed game.
        Step(FreeDirection());
        Assert.NotEqual(at, Hero.GetPosition());
    }

    // 帰還の巻物: 持ち物 (鑑定済み) とマニーを持って村へ
    [Fact]
    public void ReturnScrollGoesHomeWithTheBag()
    {
        EnterWithoutEnemies();
        // The return tutorial is switched off so only the scroll's own message appears.
        GlobalData.IsInitReturn = false;
        var scroll = new Item(207, true);
        Hero.AddItem(scroll);
        // Money held in the dungeon is added to the global money on return.
        Hero.GetPlayerStatus().money = 150;
        int money = GlobalData.money, count = Hero.itemList.Count;
        Assert.Contains("村へ帰還します。", Play("tap 道具", "tap " + scroll.GetDescriptionName(), "tap 読む"));
        string town = Play("wait 3");
        Assert.Contains("おかえりなさい！", town);
        Assert.Equal(money + 150, GlobalData.money);
        // The bag loses only the scroll that was read.
        Assert.Equal(count - 1, GlobalData.posessionItemList.Count);
        // Returning home deletes the dungeon save in slot 0.
        Assert.False(SaveAndLoader.IsDungeonSaveDataExist(0));
    }

    // 死亡: 復活・帰還はストアが未払いで失敗、諦めるは確認のあと村へ (持ち物なし); 支払われれば復活して続く
    [Fact]
    public void DeathOffersRebirthThatFailsUnpaidAndGivingUpReturnsEmptyHanded()
    {
        EnterWithoutEnemies();
        // At 1 HP, the poison arrow damage kills the hero.
        Hero.SubHP(Hero.GetHP() - 1);
        GlobalData.IsInitTrap = false;
        Assert.Contains("勇者は死んでしまった！", StepOnTrap(PlaceTrap(2)));
        Assert.Contains("死んでしまいました", Play("wait 3"));
        // With TestAnswerPaid false, the purchase fails with PaymentDeclined.
        Assert.Contains("購入に失敗しました\nPaymentDeclined", Play("tap 復活 ¥120"));
        // Tapping the popup background closes the error and leaves the death screen up.
        Assert.Contains("死んでしまいました", Play("tap PopupBG"));
        // The flag is reset in finally, so a failing assert cannot leave purchases paid for the
        // later tests in the collection.
        UnityEngine.Purchasing.UnityPurchasing.TestAnswerPaid = true;
        try
        {
            Assert.Contains("HP、満腹度、ちからが全回復した！", Play("tap 復活 ¥120"));
        }
        finally
        {
            UnityEngine.Purchasing.UnityPurchasing.TestAnswerPaid = false;
        }
        Assert.Equal(Hero.GetMaxHP(), Hero.GetHP());

        Hero.SubHP(Hero.GetHP() - 1);
        // An item in the global possession list shows that giving up empties it.
        GlobalData.posessionItemList.Add(new Item(101, true));
        Assert.Contains("勇者は死んでしまった！", StepOnTrap(PlaceTrap(2)));
        Assert.Contains("諦めると現在持っているアイテムとマニーはすべて無くなります。", Play("wait 3", "tap 諦める"));
        // Answering no to the confirmation returns to the death screen.
        Assert.Contains("死んでしまいました", Play("tap いいえ"));
        // Answering yes ends in the village with the greeting used after a death.
        Assert.Contains("死んでしまうとは情けないですね。", Play("tap 諦める", "tap はい", "wait 3"));
        Assert.Empty(GlobalData.posessionItemList);
    }

    // メニュー: 状態の表示、音量の保存、プライバシーポリシー、名前、リタイア (持ち物なしで村へ)
    [Fact]
    public void MenuShowsStatusSavesVolumeRenamesAndRetires()
    {
        EnterWithoutEnemies();
        Assert.Contains("メニュー\nダンジョン　はじまりの洞窟\nちから　　　", Play("tap メニュー"));
        // The volume dialog lists the BGM slider by name.
        Assert.Contains("<BGMSlider: ", Play("tap 音量設定"));
        Play("slide BGMSlider 0.25", "tap 閉じる");
        // Closing the dialog writes the slider value to the global save.
        Assert.Equal(0.25f, SaveAndLoader.LoadGlobalData().bgmVolume);
        Assert.Contains("あなたの名前を入力", Play("tap 名前変更"));
        // An empty name keeps the name dialog open.
        Assert.Contains("あなたの名前を入力", Play("type PlayerNameInput", "tap 決定"));
        Assert.DoesNotContain("あなたの名前を入力", Play("type PlayerNameInput ああああ", "tap 決定"));
        Assert.Equal("ああああ", SaveAndLoader.LoadGlobalData().playerName);
        GlobalData.posessionItemList.Add(new Item(101, true));
        // Retiring goes straight to the village. The bag is emptied and the dungeon save is
        // removed.
        Assert.StartsWith("== Town ==", Play("tap メニュー", "tap リタイア"));
        Assert.Empty(GlobalData.posessionItemList);
        Assert.False(SaveAndLoader.IsDungeonSaveDataExist(0));
    }
}
