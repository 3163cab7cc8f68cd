using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static GameAccess;

// The game's state is static (as in Unity): every test that runs it shares one process-wide start,
// with its save files in a temporary folder.
public class GameFixture
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "dungeon-tests-" + Environment.ProcessId);

    public GameFixture()
    {
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        Host.Start();
    }

    // The Title, whatever earlier tests left: nothing carried, stored or owned, every tutorial seen, no dungeon save.
    public static void Restart()
    {
        SaveAndLoader.DeleteDungeonSaveData(0);
        GlobalData.posessionItemList.Clear();
        GlobalData.depositedItemList.Clear();
        GlobalData.money = 0;
        GlobalData.playerReturnType = Const.PlayerReturnType.None;
        GlobalData.IsInitDirectionChange = GlobalData.IsInitDash = GlobalData.IsInitStep = GlobalData.IsInitMystery = GlobalData.IsInitStaff
            = GlobalData.IsInitHungry = GlobalData.IsInitTrap = GlobalData.IsInitReturn = GlobalData.IsInitPoison = false;
        SaveAndLoader.SaveGlobalData();
        Host.Start();
    }

    // The first floor of the dungeon, reached from a clean Title, with the hero moved to open ground: the room cell
    // with nothing on the cells around it as far as possible (up to 3 cells) and the most room cells among them.
    public static void EnterDungeon(string dungeon = "はじまりの洞窟")
    {
        Restart();
        Play("tap TAP TO START", "tap ダンジョン", "tap " + dungeon, "tap 決定", "wait 10");
        DungeonMap map = Map;
        var cells = map.mapFloorList.SelectMany(floor => floor.mapPartsNoJunctionList).ToList();
        List<MapParts> Around(MapParts cell, int r) => Enumerable.Range(-r, 2 * r + 1).SelectMany(dx => Enumerable.Range(-r, 2 * r + 1).Select(dy => cell.GetPosition() + new Vector2(dx, dy)))
            .Where(at => at.x >= 0 && at.y >= 0 && at.x < map.mapSizeWidth && at.y < map.mapSizeHeight).Select(map.GetMapParts).ToList();
        for (int r = 3; r >= 0; r--)
        {
            MapParts open = cells.Where(cell => Around(cell, r).All(parts => parts.ornament == null))
                .OrderByDescending(cell => Around(cell, r).Count(parts => parts.GetMapAggregate() == cell.GetMapAggregate())).FirstOrDefault();
            if (open == null) continue;
            Hero.SetPosition(open.GetPosition());
            Call("UpdatePlayerSight", open.GetPosition());
            Call("UpdateView");
            return;
        }
    }
}

// The host's commands and the running dungeon's private parts, reached by reflection as the tests set up their cases.
public static class GameAccess
{
    public const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    public static string Play(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
        return Host.Run("show");
    }

    public static DungeonManager Manager => Object.FindObjectsOfType<DungeonManager>()[0];
    public static T Get<T>(object owner, string name) => (T)owner.GetType().GetField(name, Private | BindingFlags.Public).GetValue(owner);
    public static T Get<T>(string name) => Get<T>(Manager, name);
    public static object Call(string name, params object[] args) => typeof(DungeonManager).GetMethod(name, Private).Invoke(Manager, args);
    public static Player Hero => Get<Player>("player");
    public static List<Enemy> Enemies => Get<List<Enemy>>("enemies");
    public static DungeonMap Map => Get<DungeonMap>("dungeonMap");
}

[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<GameFixture>
{
}
