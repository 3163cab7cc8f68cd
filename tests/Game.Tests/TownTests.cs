/*
 * Drives the village from the title through the host. Town fills the global bag and storage with
 * herbs (item 101), sets the money and return type, deletes the dungeon save, restarts and taps
 * past the title. Each test then taps through one place and checks the screen text and the global
 * save read back from disk by Saved. Dispose empties and saves the global data after every test.
 */
using System;
using System.Linq;
using Xunit;
using static GameAccess;

// The village played through the host from the title: square, shop, storage, dungeon entrance and reward ad.
[Collection("Engine")]
public class TownTests : IDisposable
{
    // Each test leaves the village as it found it: nothing carried, stored or owned.
    public void Dispose()
    {
        // Saving the emptied data means the next test's load starts from nothing.
        GlobalData.posessionItemList.Clear();
        GlobalData.depositedItemList.Clear();
        GlobalData.money = 0;
        SaveAndLoader.SaveGlobalData();
    }

    // The village entered from the title with that many herbs in the bag and in storage and that much money.
    static string Town(int bag, int storage, int money, Const.PlayerReturnType returnType = Const.PlayerReturnType.None)
    {
        // With no dungeon save, the title leads into the village instead of offering to continue.
        SaveAndLoader.DeleteDungeonSaveData(0);
        GlobalData.posessionItemList.Clear();
        GlobalData.depositedItemList.Clear();
        for (int i = 0; i < bag; i++) GlobalData.posessionItemList.Add(new Item(101));
        for (int i = 0; i < storage; i++) GlobalData.depositedItemList.Add(new Item(101));
        GlobalData.money = money;
        // The return type chooses the square's greeting.
        GlobalData.playerReturnType = returnType;
        Host.Start();
        return Play("tap TAP TO START");
    }

    /// <summary>
    /// Loads from disk, so asserts see what was actually saved rather than the in-memory values.
    /// </summary>
    static SaveDataGlobal Saved() => SaveAndLoader.LoadGlobalData();

    // 広場: 帰り方に応じた挨拶、所持金、メニュー、戻るで前の場所へ、次からは普通の挨拶
    [Fact]
    public void SquareGreetsByTheReturnAndLeadsToEachPlace()
    {
        string square = Town(0, 0, 123, Const.PlayerReturnType.Dead);
        Assert.Contains("村の広場\n村人\n", square);
        Assert.Contains("死んでしまうとは情けないですね。", square);
        Assert.Contains("[ダンジョン]\n[アイテム倉庫]\n[ショップ]\n123\n", square);
        Assert.Contains("ショップ\nばばあ\n", Play("tap ショップ"));
        // Returning to the square shows the normal greeting, not the one for a death.
        string back = Play("tap 戻る");
        Assert.Contains("村の広場\n村人\n", back);
        Assert.DoesNotContain("情けない", back);
        Assert.Contains("おかえりなさい！", Town(0, 0, 0, Const.PlayerReturnType.Alive));
    }

    // ショップ: 購入で所持品に加わり代金が減る、マニー不足・所持数上限は拒否、売却と一括売却で代金が入る
    [Fact]
    public void ShopBuysAndSells()
    {
        Town(0, 0, 60);
        Assert.Contains("[薬草 / 50]", Play("tap ショップ", "tap アイテムを購入"));
        Play("tap 薬草", "tap 購入");
        // A herb costs 50, so 60 leaves 10 and a second purchase lacks money.
        Assert.Equal((1, 10), (Saved().posessionList.Count, Saved().money));
        Assert.Contains("マニー不足", Play("tap 薬草", "tap 購入"));

        Town(30, 0, 5000);
        // With 30 herbs the bag is at its limit, so buying bread is refused.
        Assert.Contains("所持数上限", Play("tap ショップ", "tap アイテムを購入", "tap パン", "tap 購入"));
        Play("tap 閉じる", "tap 閉じる", "tap アイテムを売却", "tap 薬草", "tap 売却");
        // Selling one herb pays 5, taking 5000 to 5005. The bulk sale of the other 29 pays 29 × 5
        // = 145, which gives 5150.
        Assert.Equal((29, 5005), (Saved().posessionList.Count, Saved().money));
        Assert.Contains("一括売却\n所持品を一括で売却します。\n145マニー", Play("tap 一括売却"));
        Play("tap 売却");
        Assert.Equal((0, 5150), (Saved().posessionList.Count, Saved().money));
    }

    // 倉庫: 預ける・出すで移動、倉庫30個・所持30個で拒否
    [Fact]
    public void StorageMovesItemsWithinItsLimits()
    {
        Town(1, 30, 0);
        // Storage already holds 30, so depositing is refused.
        Assert.Contains("倉庫のアイテム上限", Play("tap アイテム倉庫", "tap 倉庫に預ける", "tap 薬草", "tap 預ける"));
        Play("tap 閉じる", "tap 倉庫から出す", "tap 薬草", "tap 取り出す");
        // Taking one out moves it across: the bag goes from 1 to 2 and storage from 30 to 29.
        Assert.Equal((2, 29), (Saved().posessionList.Count, Saved().depositedItemList.Count));

        Town(30, 1, 0);
        Assert.Contains("所持数上限", Play("tap アイテム倉庫", "tap 倉庫から出す", "tap 薬草", "tap 取り出す"));
    }

    // ダンジョンの入り口: 未選択の決定は何もしない、持ち込み上限超えは拒否、選んで決定で Tips へ
    [Fact]
    public void DungeonEntranceChecksTheItemLimit()
    {
        Town(30, 0, 0);
        // Tapping 決定 before choosing a dungeon leaves the entrance unchanged.
        string entrance = Play("tap ダンジョン", "tap 決定");
        Assert.Contains("ダンジョンの入り口\nダンジョンを選択してください。", entrance);
        Assert.Contains("[はじまりの洞窟]", entrance);
        // The 30 herbs carried exceed this dungeon's limit of 10.
        string limit = Play("tap 試練の回廊", "tap 決定");
        Assert.Contains("持ち込めるアイテムは10個まで。", limit);
        Assert.Contains("持ち込みアイテム数制限", limit);
        Play("tap 閉じる", "tap はじまりの洞窟", "tap 決定");
        Assert.Equal(Const.DifficultyType.Easy, GlobalData.selectedDifficultyType);
        Assert.StartsWith("== Tips ==", Host.Run("show"));
    }

    // リワード広告: 視聴でマニーが入り保存、ボタンは90秒後に再表示、村のバナーは出るときに消える
    [Fact]
    public void RewardAdPaysAndComesBackAfter90Seconds()
    {
        // MinValue makes the reward button available at once.
        GlobalData.lastRewardedDateTime = DateTime.MinValue;
        Assert.Contains(" 320x50 at Bottom", Town(0, 0, 10));
        string reward = Play("tap 動画でマニー獲得");
        Assert.Contains("リワード獲得\n100マニーを獲得しました。", reward);
        Assert.Equal(110, Saved().money);
        string after = Play("tap 閉じる");
        Assert.Contains("\n110\n", after);
        Assert.DoesNotContain("[動画でマニー獲得]", after);
        // With the last reward 90 seconds ago, the button is back after a 1.5 second wait.
        GlobalData.lastRewardedDateTime = DateTime.Now.AddSeconds(-90);
        Assert.Contains("[動画でマニー獲得]", Play("wait 1.5"));
        Assert.Contains("100マニーを獲得しました。", Play("tap 動画でマニー獲得"));
        Assert.Equal(210, Saved().money); // 一度の視聴で一度だけ
        Play("tap 閉じる");
        // Leaving the village for the dungeon removes the banner.
        Assert.DoesNotContain(" 320x50 at ", Play("tap ダンジョン", "tap はじまりの洞窟", "tap 決定"));
    }
}
