/*
 * Clears はじまりの洞窟 through the host and checks what follows. NextToTheGoal restarts the game, enters
 * the dungeon, jumps to the deepest floor and stands the hero facing the goal, so one attack tap
 * brings up the clear prompt. The tests check the carried items and money, the Result screen's
 * row-by-row reveal and score sum, sharing, and the high score. They also check the global save
 * read back after a restart, and the defaults that a separate host process shows with an empty
 * data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static GameAccess;

// Clearing the dungeon through the host: the goal on the deepest floor, the Result screen, the global save.
[Collection("Engine")]
public class ResultTests
{
    /// <summary>
    /// The Result screen's eight row labels. Counting how many of them are on screen tracks the
    /// reveal.
    /// </summary>
    static readonly string[] Rows = { "はじまりの洞窟クリア", "レベル", "ちから", "所持アイテムの総額", "アイテムの持ち込み数", "倒した敵の数", "経過ターン", "経過時間" };


    // はじまりの洞窟の最下層へ降り、勇者をゴールの隣にゴールへ向けて置く
    static Player NextToTheGoal()
    {
        GameFixture.Restart();
        Play("tap TAP TO START", "tap ダンジョン", "tap はじまりの洞窟", "tap 決定", "wait 10");
        Player player = Hero;
        // Setting floor_num one short of the deepest and calling GoToNextFloor lands the hero on
        // the deepest floor, where the goal is.
        player.GetPlayerStatus().floor_num = DungeonGlobal.GetDungeonTypeData(DungeonGlobal.difficultyType).deepest_num - 1;
        Call("GoToNextFloor");
        Play("wait 10");
        DungeonMap map = Map;
        // Scans cells in row order, where index i is (i % width, i / width). With width 40, i = 85
        // is (5, 2). The first goal found is used.
        Vector2 goal = Enumerable.Range(0, map.mapSizeWidth * map.mapSizeHeight)
            .Select(i => new Vector2(i % map.mapSizeWidth, i / map.mapSizeWidth)).First(map.IsGoal);
        // Picks the first direction d whose tile at goal minus d is not a wall and has no
        // ornament. The hero stands there facing d, so the goal is the next tile ahead.
        Const.DirectionTYPE direction = Enum.GetValues<Const.DirectionTYPE>()
            .First(d => !map.IsWall(goal - Utility.GetDirection(d)) && map.GetOrnamentType(goal - Utility.GetDirection(d)) == Const.OrnamentType.Empty);
        player.SetPosition(goal - Utility.GetDirection(direction));
        player.SetDirection(direction);
        return player;
    }

    // 結晶に向かって攻撃すると確認、いいえで続行、はいで持ち物（識別済み）とマニーを持ち帰りセーブしてResultへ
    [Fact]
    public void AttackingTheGoalClearsTheDungeon()
    {
        Player player = NextToTheGoal();
        int money = GlobalData.money;
        player.GetPlayerStatus().money = 120;
        // An unrevealed item checks that clearing reveals everything carried home.
        var unknown = new Item(101);
        unknown.SetReveal(false);
        player.itemList.Add(unknown);

        Assert.Contains("不思議な結晶を見つけた！\nダンジョンをクリアしますか？\n[はい]\n[いいえ]", Play("tap 攻撃"));
        // Answering no closes the prompt and leaves the dungeon running.
        string goingOn = Play("tap いいえ");
        Assert.StartsWith("== Dungeon ==", goingOn);
        Assert.DoesNotContain("不思議な結晶", goingOn);

        Assert.StartsWith("== Result ==", Play("tap 攻撃", "tap はい"));
        // Clearing deletes the dungeon save and adds the carried 120 to the saved global money.
        Assert.False(SaveAndLoader.IsDungeonSaveDataExist(0));
        Assert.Equal(money + 120, SaveAndLoader.LoadGlobalData().money);
        // The carried items arrive in the same order, compared by true name.
        Assert.Equal(player.itemList.Select(item => item.GetTrueName()), GlobalData.posessionItemList.Select(item => item.GetTrueName()));
        Assert.True(GlobalData.posessionItemList.All(item => item.isRevealed));
    }

    // タイトルのアニメーションの後に行が一つずつ出て合計、ハイスコアを保存、シェア、OKで村へ
    [Fact]
    public void ResultScoresTheRunAndSavesTheHighScore()
    {
        NextToTheGoal();
        // A high score of zero makes this run's total the saved high score.
        GlobalData.scoreList[0] = 0;
        Play("tap 攻撃", "tap はい");
        var shown = new List<int>();
        Animator title = Get<UnityEngine.UI.Image>(Object.FindObjectsOfType<ResultManager>().First(), "titleImage").GetComponent<Animator>();
        // Runs frames one at a time until OK appears, up to 30 × 15 = 450 frames.
        for (int frame = 0; frame < 30 * 15 && !Host.Show().Contains("[OK]"); frame++)
        {
            Engine.RunFrame(Host.FrameTime);
            int rows = Rows.Count(Host.Show().Contains);
            // The first row may only appear after the title animation has finished, that is, once
            // normalizedTime is at least 1.
            if (rows > 0 && shown.Count == 0) Assert.True(title.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
            // Records each new row count. The list reads 1 to 8 only if the rows appear one at a
            // time.
            if (rows > 0 && !shown.Contains(rows)) shown.Add(rows);
        }
        Assert.Equal(Enumerable.Range(1, 8), shown);

        string result = Play();
        // A score is the number line after a label containing a full-width space, or after the
        // line ending in クリア. Commas are stripped, so "1,234" reads 1234.
        int[] scores = Regex.Matches(result, "^[^\\n]*　[^\\n]*\\n([\\d,]+)$|クリア\\n([\\d,]+)$", RegexOptions.Multiline)
            .Select(m => int.Parse((m.Groups[1].Value + m.Groups[2].Value).Replace(",", ""))).ToArray();
        int total = int.Parse(Regex.Match(result, "TOTAL SCORE\\n([\\d,]+)").Groups[1].Value.Replace(",", ""));
        Assert.Equal(8, scores.Length);
        Assert.Equal(scores.Sum(), total);
        Assert.Equal(total, SaveAndLoader.LoadGlobalData().scoreList[0]);

        // Console output is captured to read the share lines, and it is restored in finally.
        TextWriter console = Console.Out;
        var shared = new StringWriter();
        Console.SetOut(shared);
        try { Play("tap シェア"); } finally { Console.SetOut(console); }
        string capture = Path.Combine(Application.persistentDataPath, "aaaaCapture.png");
        // The share output carries the total score and the screenshot path under
        // persistentDataPath.
        Assert.Equal("[share] text: はじまりの洞窟クリア！\n[share] url: SCORE:" + total + "\n#勇者ああああの不思議なダンジョン\n[share] image: " + capture + "\n", shared.ToString());
        Assert.True(File.Exists(capture));

        Assert.Contains("おめでとうございます", Play("tap OK"));
        // The dungeon list shows the saved high score with thousands separators.
        Assert.Contains("[はじまりの洞窟 / HIGH SCORE " + total.ToString("#,#") + "]", Play("tap ダンジョン"));
    }

    // 全体のセーブ（マニー、持ち物、倉庫、チュートリアル、ハイスコア、BGM音量）は再起動で読み込まれ、なければ新規
    [Fact]
    public void GlobalSaveSurvivesARestart()
    {
        Host.Start();
        // Sets non-default values for every saved field before writing the global save.
        GlobalData.money = 4321;
        GlobalData.posessionItemList = new List<Item> { new Item(101) };
        GlobalData.depositedItemList = new List<Item> { new Item(102) };
        GlobalData.IsInitDash = GlobalData.IsInitPoison = false;
        GlobalData.scoreList = new List<int> { 11, 22, 33 };
        GlobalData.SoundManager.SetBGMVolume(0.25f);
        SaveAndLoader.SaveGlobalData();

        // Resets the in-memory values, so the asserts after the restart can only pass if the
        // values were loaded from disk.
        GlobalData.money = 0;
        GlobalData.posessionItemList.Clear();
        GlobalData.depositedItemList.Clear();
        GlobalData.IsInitDash = GlobalData.IsInitPoison = true;
        GlobalData.scoreList = new List<int> { 0, 0, 0 };
        GlobalData.SoundManager.SetBGMVolume(1f);
        // Re-runs the runtime initialize methods, as a launch would, before the host starts again.
        Engine.CallRuntimeInitializeMethods(typeof(GameInitializer).Assembly);
        Host.Start();
        Assert.Contains("\n4321\n", Play("tap TAP TO START"));
        Assert.Contains("[はじまりの洞窟 / HIGH SCORE 11]", Play("tap ダンジョン"));
        Assert.Equal("薬草", GlobalData.posessionItemList.Single().GetTrueName());
        Assert.Equal("弟切草", GlobalData.depositedItemList.Single().GetTrueName());
        Assert.False(GlobalData.IsInitDash);
        Assert.False(GlobalData.IsInitPoison);
        Assert.Equal(0.25f, GlobalData.SoundManager.GetBGMVolume());
        // Sets both tutorial flags back to true.
        GlobalData.IsInitDash = GlobalData.IsInitPoison = true;

        // セーブのない新しいフォルダで本当に起動し直す
        string empty = Path.Combine(GameFixture.DataPath, "fresh");
        Directory.CreateDirectory(empty);
        // Starts a separate host process whose PERSISTENT_DATA_PATH is the empty folder, and
        // drives it with commands on stdin.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "host.dll"))
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["PERSISTENT_DATA_PATH"] = empty;
        using Process host = Process.Start(start);
        host.StandardInput.Write("tap TAP TO START\ntap ダンジョン\nshow\nquit\n");
        // Closing stdin ends the input after quit.
        host.StandardInput.Close();
        // Stderr is read asynchronously and discarded, so a full stderr pipe cannot block the
        // child while stdout is read to the end.
        host.ErrorDataReceived += (_, _) => { };
        host.BeginErrorReadLine();
        string fresh = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        // With no save, the host starts with 0 money and no high score on the entrance list.
        Assert.Contains("\n0\n", fresh);
        Assert.Contains("[はじまりの洞窟]", fresh);
    }
}
