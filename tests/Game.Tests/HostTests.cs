/*
 * Plays the title-screen paths through the host: a start with no dungeon save, resuming or
 * deleting one, and the global delete button. Each test begins with GameFixture.Restart, while
 * Host.Start only returns to the Title and keeps the save files, so the second test can use the
 * dungeon save it has just made.
 */
using System.IO;
using Xunit;
using static GameAccess;

// The jobs played from the start through the host's scenes, as `dotnet run --project host` plays them
// (GameFixture points the saves at a temporary folder).
[Collection("Engine")]
public class HostTests
{
    // セーブがなければタイトルからフェードして村の広場へ
    [Fact]
    public void StartWithoutSaveGoesToTheVillage()
    {
        GameFixture.Restart();
        Assert.StartsWith("== Title == BGM main_theme", Host.Run("show"));
        Assert.Contains("村の広場", Play("tap TAP TO START"));
    }

    // ダンジョンのセーブがあれば続きから、または確認して消して村へ、またはタイトルのまま
    [Fact]
    public void DungeonSaveContinuesOrIsDeleted()
    {
        GameFixture.Restart();
        string saved = Play("tap TAP TO START", "tap ダンジョン", "tap はじまりの洞窟", "tap 決定", "wait 10");
        Assert.True(SaveAndLoader.IsDungeonSaveDataExist(0));

        // Restarting the scenes keeps the dungeon save, so the Title now asks whether to continue.
        Host.Start();
        Assert.Contains("セーブデータがあります\nつづきから開始しますか？", Play("tap TAP TO START"));
        Assert.StartsWith("== Tips ==", Play("tap はい"));
        // The resumed floor must show exactly the same dump as when it was saved.
        Assert.Equal(saved, Play("wait 10"));

        Host.Start();
        // Declining to continue opens a confirmation; declining that too returns to the Title with
        // the save kept, and accepting it deletes the save and goes to the village.
        Assert.Contains("確認\nダンジョンのデータはすべて失われますがよろしいですか？", Play("tap TAP TO START", "tap いいえ"));
        string title = Play("tap いいえ");
        Assert.StartsWith("== Title ==", title);
        Assert.DoesNotContain("確認", title);
        Assert.True(SaveAndLoader.IsDungeonSaveDataExist(0));

        Assert.Contains("村の広場", Play("tap TAP TO START", "tap いいえ", "tap はい"));
        Assert.False(SaveAndLoader.IsDungeonSaveDataExist(0));
    }

    // 削除ボタンで全体のセーブが消え、ボタンが Delete Complete. になる
    [Fact]
    public void DeleteButtonDeletesTheGlobalSave()
    {
        GameFixture.Restart();
        Assert.Contains("[Delete Complete.]", Play("tap Delete Data"));
        Assert.False(File.Exists(SaveAndLoader.saveFileGlobal));
    }
}
