using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static GameAccess;

// The game's state is static (as in Unity): every test that runs it shares one process-wide start,
// with its save files in a temporary folder.
public class GameFixture
{
    /// <summary>
    /// One folder per process, so concurrent test runs do not share save files.
    /// </summary>
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "dungeon-tests-" + Environment.ProcessId);

    public GameFixture()
    {
        Directory.CreateDirectory(DataPath);
        // Set before Host.Start, so the game's saves go to this folder.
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
        // Saved before Host.Start, so the restarted game loads the cleared data.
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
        // Clipped to the map, so cells at the edge have fewer neighbours.
        List<MapParts> Around(MapParts cell, int r) => Enumerable.Range(-r, 2 * r + 1).SelectMany(dx => Enumerable.Range(-r, 2 * r + 1).Select(dy => cell.GetPosition() + new Vector2(dx, dy)))
            .Where(at => at.x >= 0 && at.y >= 0 && at.x < map.mapSizeWidth && at.y < map.mapSizeHeight).Select(map.GetMapParts).ToList();
        // Tries the widest free area first. At r = 0 only the cell itself must be empty, and if no
        // cell qualifies even then, the hero stays where the game put it.
        for (int r = 3; r >= 0; r--)
        {
            MapParts open = cells.Where(cell => Around(cell, r).All(parts => parts.ornament == null))
                .OrderByDescending(cell => Around(cell, r).Count(parts => parts.GetMapAggregate() == cell.GetMapAggregate())).FirstOrDefault();
            if (open == null) continue;
            Hero.SetPosition(open.GetPosition());
            // Sight and view are redrawn after the move, so they match the new cell.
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

    /// <summary>
    /// The first DungeonManager found; there is one while the Dungeon scene runs.
    /// </summary>
    public static DungeonManager Manager => Object.FindObjectsOfType<DungeonManager>()[0];
    /// <summary>
    /// Reads a public or private instance field. A wrong name gives a null FieldInfo and so a
    /// NullReferenceException.
    /// </summary>
    public static T Get<T>(object owner, string name) => (T)owner.GetType().GetField(name, Private | BindingFlags.Public).GetValue(owner);
    public static T Get<T>(string name) => Get<T>(Manager, name);
    /// <summary>
    /// Only private instance methods of DungeonManager. Exceptions thrown inside arrive wrapped in
    /// TargetInvocationException.
    /// </summary>
    public static object Call(string name, params object[] args) => typeof(DungeonManager).GetMethod(name, Private).Invoke(Manager, args);
    public static Player Hero => Get<Player>("player");
    /// <summary>
    /// The manager's own list object, so changes made through it change the game.
    /// </summary>
    public static List<Enemy> Enemies => Get<List<Enemy>>("enemies");
    public static DungeonMap Map => Get<DungeonMap>("dungeonMap");

    // The first floor of the dungeon without its enemies.
    public static Player EnterWithoutEnemies(string dungeon = "はじまりの洞窟")
    {
        GameFixture.EnterDungeon(dungeon);
        RemoveEnemies();
        return Hero;
    }

    public static void RemoveEnemies()
    {
        // Images first, then both lists, so a removed enemy neither shows nor takes a turn.
        foreach (Enemy enemy in Enemies) Object.Destroy(enemy.GetImage().gameObject);
        Enemies.Clear();
        Get<List<Character>>("activeCharacterList").Clear();
    }

    // A direction in which the hero can take one step onto empty ground.
    public static Const.DirectionTYPE FreeDirection() => Enumerable.Range(0, 8).Select(d => (Const.DirectionTYPE)d)
        .First(d => Utility.IsReachable(Map, Hero.GetPosition(), Hero.GetPosition() + Utility.GetDirection(d))
            && Map.GetOrnamentType(Hero.GetPosition() + Utility.GetDirection(d)) == Const.OrnamentType.Empty
            && !Enemies.Exists(enemy => enemy.GetPosition() == Hero.GetPosition() + Utility.GetDirection(d)));

    // A hidden trap of this kind one step away; returns the direction to it.
    public static Const.DirectionTYPE PlaceTrap(int id)
    {
        Const.DirectionTYPE direction = FreeDirection();
        var trap = new Trap(id);
        DungeonTrapGenerator.Generate(Map, Map.GetMapParts(Hero.GetPosition() + Utility.GetDirection(direction)), trap);
        Generator.GenerateOrnament(trap);
        Call("UpdateView");
        return direction;
    }

    // Chooses the item in the bag and one of its actions.
    public static string Use(Item item, string action, params string[] more) =>
        Play(new[] { "tap 道具", "tap " + item.GetDescriptionName(), "tap " + action }.Concat(more).Append("wait 3").ToArray());

    // An enemy `distance` cells ahead of the hero (who is moved to and turned towards an open line in a room, on bare ground).
    public static Enemy Place(int id, int distance = 1)
    {
        Player hero = Hero;
        // The hero's own cell first, then every room cell. Null if no straight line of `distance`
        // empty, reachable cells in one room is found.
        var starts = new List<Vector2> { hero.GetPosition() };
        foreach (MapFloor floor in Map.mapFloorList) starts.AddRange(floor.mapPartsNoJunctionList.ConvertAll(v => v.GetPosition()));
        foreach (Vector2 start in starts)
            for (int d = 0; d < 8; d++)
            {
                Vector2 step = Utility.GetDirection((Const.DirectionTYPE)d);
                bool open = true;
                // Each cell must be reachable from the one before it, so the line holds no wall or
                // blocked corner.
                for (int i = 1; i <= distance; i++) open &= Utility.IsReachable(Map, start + step * (i - 1), start + step * i) && !Enemies.Exists(e => e.GetPosition() == start + step * i)
                    && Map.GetMapParts(start).InFloor() && Map.GetMapParts(start + step * i).GetMapAggregate() == Map.GetMapParts(start).GetMapAggregate()
                    && Map.GetMapParts(start).ornament == null && Map.GetMapParts(start + step * i).ornament == null;
                if (!open) continue;
                hero.SetPosition(start);
                Call("UpdatePlayerSight", start);
                hero.SetDirection((Const.DirectionTYPE)d);
                hero.UpdatePlayerDirectionSprite();
                var enemy = new Enemy(id);
                enemy.SetPosition(start + step * distance);
                Call("GenerateEnemy", enemy, false, false, true, true);
                Call("UpdateEnemySight", enemy);
                Call("UpdateEnemyStrategy", enemy, false);
                // Rebuilt, so the new enemy is among the characters that take turns.
                typeof(DungeonManager).GetField("activeCharacterList", Private).SetValue(Manager, Call("GetActiveCharacters"));
                Call("UpdateView");
                return enemy;
            }
        return null;
    }

    // Every line that the text (by default the dungeon's message window) showed while the commands ran.
    public static string Messages(params string[] commands) => Watch(() => { foreach (string command in commands) Host.Run(command); });

    /// <summary>
    /// Runs `action` while a coroutine samples the text once a frame. The coroutine only advances
    /// while the host runs frames.
    /// </summary>
    public static string Watch(Action action, Text text = null)
    {
        text ??= Get<Text>(Get<object>(Get<object>("dungeonUIManager"), "dungeonWindow"), "textMessage");
        var seen = new List<string>();
        bool done = false;
        IEnumerator Record()
        {
            string shown = "";
            while (!done)
            {
                if (text.text != shown)
                    seen.AddRange((text.text.StartsWith(shown) ? text.text.Substring(shown.Length) : text.text).Split('\n', StringSplitOptions.RemoveEmptyEntries));
                shown = text.text;
                yield return null;
            }
        }
        Manager.StartCoroutine(Record());
        action();
        // Stops the recorder the next time it runs.
        done = true;
        return string.Join("\n", seen);
    }
}

/// <summary>
/// All classes in this collection share one GameFixture, and xUnit does not run them in parallel
/// with each other.
/// </summary>
[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<GameFixture>
{
}
