/*
 * Tests the path from the title to the first floor, then walking and the stairs, by driving the
 * host with Play and reading state through GameAccess reflection. ToTips restarts from a clean
 * Title and taps through to the Tips screen, while most other tests enter through
 * EnterWithoutEnemies and move with Tap, a touch on a pad button followed by release. Cells
 * enumerates every map coordinate, so tests can search for the stairs or for cells left unseen.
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

// The Tips screen, entering the dungeon, moving and the stairs, played through the host's scenes.
[Collection("Engine")]
public class DungeonTests
{

    // The dungeon chosen at the entrance, up to the Tips screen.
    static string ToTips(string dungeon = "はじまりの洞窟")
    {
        // Restarting first makes each call begin at the Title, whatever earlier tests left.
        GameFixture.Restart();
        return Play("tap TAP TO START", "tap ダンジョン", "tap " + dungeon, "tap 決定");
    }

    /// <summary>
    /// Yields every (x, y) from 0 to width-1 and height-1, x outermost; a 2x2 map gives (0,0),
    /// (0,1), (1,0), (1,1).
    /// </summary>
    static IEnumerable<Vector2> Cells() => Enumerable.Range(0, Map.mapSizeWidth).SelectMany(x => Enumerable.Range(0, Map.mapSizeHeight).Select(y => new Vector2(x, y)));

    // A short touch on a pad button.
    static string Tap(Const.DirectionTYPE direction) => Play("touch " + direction, "release");

    [Fact]
    public void TipsCountDownAndLoadTheDungeon()
    {
        string tips = ToTips();
        Assert.StartsWith("== Tips ==", tips);
        Assert.DoesNotContain("\\n", tips);
        Assert.Contains(" 300x250 at ", tips);
        string tip = tips.Split('\n')[1];
        bool changed = false;
        // Up to 30 taps are allowed, since the next tip shown may be the same one again.
        for (int i = 0; i < 30 && !changed; i++) changed = !Play("tap 次のTips").Contains(tip);
        Assert.True(changed);
        // The countdown is taken as the last non-empty all-digit line of the dump; after one
        // second it must be smaller, and after ten more the Dungeon scene must show.
        int counter = int.Parse(Host.Run("show").Split('\n').Reverse().First(line => line != "" && line.All(char.IsDigit)));
        Assert.True(int.Parse(Play("wait 1").Split('\n').Reverse().First(line => line != "" && line.All(char.IsDigit))) < counter);
        Assert.StartsWith("== Dungeon ==", Play("wait 10"));
    }

    [Fact]
    public void EnteringBuildsTheFirstFloor()
    {
        GameFixture.Restart();
        DungeonGlobal.elapseTurn(); // 前のゲームの記録は持ち越さない
        DungeonGlobal.elapseTime(1000);
        // The values set here are the ones the final assertions expect to be reset to zero or
        // under 100 after entering.
        DungeonGlobal.AddDefeatedEnemy(1);
        Play("tap TAP TO START", "tap ダンジョン", "tap 試練の回廊");
        var brought = new Item(102, false);
        // An item added to the possessions before 決定 must reach the bag already judged.
        GlobalData.posessionItemList.Add(brought);
        string screen = Play("tap 決定", "wait 10");

        Player hero = Hero;
        Assert.Contains(brought, hero.itemList);
        Assert.True(DungeonGlobal.IsItemJudged(brought.master.id));
        Assert.Contains(hero.itemList, item => item.master.id == 601);
        Assert.True(Map.GetMapParts(hero.GetPosition()).InFloor());
        Assert.Contains(Cells(), cell => Map.GetOrnamentType(cell) == Const.OrnamentType.DownStairs);
        Assert.NotEmpty(Enemies);
        Assert.Contains("15/15\n100/100\nLv.1\n", screen);
        Assert.Contains("地下1階", screen);
        Assert.StartsWith("== Dungeon == BGM bgm", screen);
        // The hero's "@" must appear in the map drawn after the floor title.
        Assert.Contains("@", screen.Substring(screen.IndexOf("地下1階")));
        Assert.Equal(0, DungeonGlobal.elapsedTurn);
        Assert.Equal(0, DungeonGlobal.defeatedEnemyNum);
        Assert.True(DungeonGlobal.elapsedTime < 100);
    }

    [Fact]
    public void PadWalksTurnsAndSteps()
    {
        Player hero = EnterWithoutEnemies();
        Const.DirectionTYPE direction = FreeDirection();
        Vector2 start = hero.GetPosition();
        Tap(direction);
        Assert.Equal(start + Utility.GetDirection(direction), hero.GetPosition());

        // The opposite direction is taken as 7 minus the enum value, so 0 pairs with 7 and 3 with
        // 4.
        Const.DirectionTYPE back = (Const.DirectionTYPE)(7 - (int)direction);
        // Touching ・ before a direction only turns the hero: the position stays one step from
        // start while the facing becomes back.
        Play("touch ・", "release", "tap 閉じる", "touch ・", "touch " + back, "release");
        Assert.Equal(start + Utility.GetDirection(direction), hero.GetPosition());
        Assert.Equal(back, hero.GetDirectionType());

        // Held, the button walks on until something stops the hero.
        Play("touch " + direction, "wait 2", "release");
        Vector2 moved = hero.GetPosition() - start;
        // The displacement must be a whole multiple of one unit direction; four diagonal steps
        // give (4,4) = (1,1) * 4.
        Assert.Equal(Utility.GetDirection(direction) * Mathf.Max(Mathf.Abs(moved.x), Mathf.Abs(moved.y)), moved);
    }

    [Fact]
    public void StairsAskAndGoDown()
    {
        Player hero = EnterWithoutEnemies();
        Vector2 stairs = Cells().First(p => Map.GetOrnamentType(p) == Const.OrnamentType.DownStairs);
        Const.DirectionTYPE into = Enumerable.Range(0, 8).Select(d => (Const.DirectionTYPE)d)
            .First(d => Map.IsSpace(stairs - Utility.GetDirection(d)) && Map.GetOrnament(stairs - Utility.GetDirection(d)) == null && Utility.IsReachable(Map, stairs - Utility.GetDirection(d), stairs));
        hero.SetPosition(stairs - Utility.GetDirection(into));
        Assert.Contains("階段を降りますか？", Tap(into));
        Tap((Const.DirectionTYPE)(7 - (int)into)); // 答えるまでは動けない
        Assert.Equal(stairs, hero.GetPosition());
        Assert.DoesNotContain("階段を降りますか？", Play("tap いいえ"));
        // 鈍足で乗ったとき (答えるまでに行動できないターンをはさむ) も同じ
        hero.SetStatusEffect(Const.ItemEffectType.Slow, 10);
        Tap((Const.DirectionTYPE)(7 - (int)into));
        Assert.Contains("階段を降りますか？", Tap(into));
        Tap((Const.DirectionTYPE)(7 - (int)into));
        Assert.Equal(stairs, hero.GetPosition());
        Play("tap いいえ");

        hero.SetPosition(stairs);
        DungeonMap first = Map;
        // The fader's title Text is found through reflected fields and watched in place of the
        // message window, so the floor banner is caught.
        Text title = Get<Text>(Get<Fader>(Get<object>("dungeonUIManager"), "fader"), "title");
        Assert.Contains("はじまりの洞窟\n地下2階", Watch(() => Play("tap 足元", "tap はい"), title));
        Assert.Contains("地下2階", Host.Run("show"));
        // 3階へは広告 (その場で閉じる) のあとで
        Vector2 next = Cells().First(p => Map.GetOrnamentType(p) == Const.OrnamentType.DownStairs);
        Assert.NotSame(first, Map);
        hero.SetPosition(next);
        Assert.Contains("地下3階", Play("tap 足元", "tap はい"));
        // 広告が読み込めない (通信できない) ときは広告なしで6階へ
        hero.GetPlayerStatus().floor_num = 5;
        DungeonMap fifth = Map;
        hero.SetPosition(Cells().First(p => Map.GetOrnamentType(p) == Const.OrnamentType.DownStairs));
        GoogleMobileAds.Api.InterstitialAd.TestNoNetwork = true;
        // The finally restores TestNoNetwork even if Play throws, so later tests load ads
        // normally.
        try { Play("tap 足元", "tap はい", "wait 5"); } finally { GoogleMobileAds.Api.InterstitialAd.TestNoNetwork = false; }
        Assert.NotSame(fifth, Map);
        Assert.Contains("地下6階", Host.Run("show"));
    }

    [Fact]
    public void RoomIsSeenWholeAndEnemiesOutOfSightHidden()
    {
        ToTips();
        Host.Run("wait 10");
        Player hero = Hero;
        var room = (MapFloor)Map.GetMapParts(hero.GetPosition()).GetMapAggregate();
        // disruptList is indexed [y, x]; every cell in the room's sight list must be set, and some
        // cell on the map must not be.
        Assert.All(room.GetSightList(), parts => Assert.True(Map.disruptList[(int)parts.GetPosition().y, (int)parts.GetPosition().x]));
        Assert.Contains(Cells(), cell => !Map.disruptList[(int)cell.y, (int)cell.x]);
        // Each enemy's image must be active exactly when InPlayerSignt says the hero can see its
        // cell.
        Assert.All(Enemies, enemy => Assert.Equal(Map.InPlayerSignt(hero.GetPosition(), enemy.GetPosition()), enemy.GetImage().gameObject.activeSelf));
    }
}
