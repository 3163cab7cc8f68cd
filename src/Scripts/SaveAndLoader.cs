/*
 * Persists a run's state to files under Application.persistentDataPath and reads it back. Save
 * writes four per-slot files (dungeon, map, player, enemies). Each is built by copying live game
 * objects into plain [Serializable] SaveData classes, turning them into JSON with JsonUtility, and
 * storing the JSON string through BinaryUtil's BinaryFormatter. SaveGlobalData does the same for
 * cross-run data in one unslotted file. Load reverses the four-file path and returns the parsed
 * objects bundled in SaveData, leaving reconstruction to the caller. ConvertSaveDataToItem is the
 * item-level reverse of ConvertItemToSaveData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SaveAndLoader
{
    //お気に入りのフォルダを指定
    public static readonly string saveRoot = Application.persistentDataPath;

    // セーブファイル
    public static readonly string saveFilePlayer = Path.Combine(saveRoot, "savedataPlayer");
    /// <summary>
    /// Slot files use these paths with the slot index appended and no separator, for example
    /// savedataPlayer0 or savedataEnemies0 for slot 0.
    /// </summary>
    public static readonly string saveFileEnemies = Path.Combine(saveRoot, "savedataEnemies");
    public static readonly string saveFileDungeonMap = Path.Combine(saveRoot, "savedataDungeonMap");
    public static readonly string saveFileDungeon = Path.Combine(saveRoot, "savedataDungeon");
    /// <summary>
    /// The global file holds data shared across runs and never gets a slot suffix.
    /// </summary>
    public static readonly string saveFileGlobal = Path.Combine(saveRoot, "savedataGlobal");

    /// <summary>
    /// ゲームデータをセーブする
    /// </summary>
    public static void SaveGlobalData()
    {
        SaveDataGlobal saveData = new SaveDataGlobal();

        saveData.playerName = GlobalData.playerName;
        saveData.money = GlobalData.money;
        saveData.depositedItemList = new List<SaveDataItem>();

        saveData.posessionList = new List<SaveDataItem>();
        // 所持しているアイテムのリストを保存
        foreach(Item item in GlobalData.posessionItemList)
        {
            // Carried and stored items have no map cell, so a zero vector is saved as their
            // position.
            saveData.posessionList.Add(ConvertItemToSaveData(item, new Vector2()));
        }

        // 倉庫に預けてあるアイテムのリストを保存
        foreach (Item item in GlobalData.depositedItemList)
        {
            saveData.depositedItemList.Add(ConvertItemToSaveData(item, new Vector2()));
        }

        // Flags are copied one by one, so a new GlobalData flag is saved only if it is added both
        // here and to SaveDataGlobal.
        saveData.IsInitDash = GlobalData.IsInitDash;
        saveData.IsInitTrap = GlobalData.IsInitTrap;
        saveData.IsInitReturn = GlobalData.IsInitReturn;
        saveData.IsInitStep = GlobalData.IsInitStep;
        saveData.IsInitStaff = GlobalData.IsInitStaff;
        saveData.IsInitPoison = GlobalData.IsInitPoison;
        saveData.IsInitHungry = GlobalData.IsInitHungry;
        saveData.IsInitMystery = GlobalData.IsInitMystery;
        saveData.IsInitDirectionChange = GlobalData.IsInitDirectionChange;
        saveData.IsRequestedReview = GlobalData.IsRequestedReview;
        saveData.scoreList = GlobalData.scoreList;
        // Reads the live BGM volume, so GlobalData.SoundManager must exist when this runs.
        saveData.bgmVolume = GlobalData.SoundManager.GetBGMVolume();

        // BinaryUtil stores the JSON text rather than the object; LoadGlobalData parses it back
        // with JsonUtility.
        string savedString = saveData.SaveToString();

        BinaryUtil.Serialize(saveFileGlobal, savedString);
    }

    /// <summary>
    /// ゲームの状態を保存する
    /// </summary>
    /// <param name="dungeonMap">ダンジョンマップ</param>
    /// <param name="player">プレイヤー</param>
    public static void Save(DungeonMap dungeonMap, Player player, List<Enemy> enemies, int index = 0)
    {
        // The four files are written in sequence with no rollback: if a later step throws, the
        // slot's earlier files have already been replaced. IsDungeonSaveDataExist looks only at
        // the player file, which is written third.
        SaveDungeon(index);
        SaveDungeonMap(dungeonMap, index);
        SavePlayer(player, index);
        SaveEnemies(enemies, index);
    }

    /// <summary>
    /// ダンジョン情報の保存
    /// </summary>
    /// <param name="index">セーブスロット</param>
    static void SaveDungeon(int index)
    {
        SaveDataDungeon saveData = new SaveDataDungeon();

        // ニックネームが決まっているアイテムのIDとニックネームをリストに収納
        saveData.nicknameIdlist = new List<int>();
        saveData.nicknamelist = new List<string>();

        // The dictionary is split into two parallel lists with matching indexes, because
        // JsonUtility does not serialize dictionaries. A reader must pair nicknameIdlist[i] with
        // nicknamelist[i].
        foreach (KeyValuePair<int, string> entry in DungeonGlobal.nicknamelist)
        {
            saveData.nicknameIdlist.Add(entry.Key);
            saveData.nicknamelist.Add(entry.Value);
        }

        // 識別済みリストを収納
        saveData.judgedlist = new List<int>();

        foreach (int entry in DungeonGlobal.judgedlist)
        {
            saveData.judgedlist.Add(entry);
        }

        // 鑑定名を保存
        saveData.mysteryNameIdList = new List<int>();
        saveData.mysteryNameList = new List<string>();
        // Every ItemData in every group is flattened into parallel id and name lists, following
        // the same index-pairing rule as the nicknames.
        var dic = DungeonGlobal.GetItemDataDic();
        foreach (var entry in dic)
        {
            foreach(ItemData obj in entry.Value)
            {
                saveData.mysteryNameIdList.Add(obj.id);
                saveData.mysteryNameList.Add(obj.mystery_name);
            }
        }

        // その他パラメータ
        saveData.bringInItemNum = DungeonGlobal.BringInItemNum;
        saveData.difficultyType = DungeonGlobal.difficultyType;
        saveData.defeatedEnemyNum = DungeonGlobal.defeatedEnemyNum;
        saveData.elapsedTime = DungeonGlobal.elapsedTime;
        saveData.elapsedTurn = DungeonGlobal.elapsedTurn;

        string savedString = saveData.SaveToString();

        BinaryUtil.Serialize(saveFileDungeon + index, savedString);
    }

    /// <summary>
    /// 敵の状態を保存する
    /// </summary>
    /// <param name="enemies"></param>
    static void SaveEnemies(List<Enemy> enemies, int index)
    {
        var saveData = new SaveDataEnemies();

        saveData.enemies = new List<SaveDataEnemy>();

        foreach (Enemy enemy in enemies)
        {
            SaveDataEnemy saveDataEnemy = new SaveDataEnemy();

            // 敵のステータス
            saveDataEnemy.enemyStatus = enemy.enemyStatus;
            // Stored as the runtime type's full name. The branches below compare exact types, so a
            // subclass of one of these strategies gets no strategy-specific block.
            saveDataEnemy.strategyType = enemy.strategy.GetType().ToString();
            saveDataEnemy.position = enemy.GetPosition();
            saveDataEnemy.id = enemy.id;

            // 状態遷移保存

            // FloorSearch
            if (enemy.strategy.GetType() == typeof(StrategyFloorSearch))
            {
                StrategyFloorSearch floorSearch = (StrategyFloorSearch)enemy.strategy;
                saveDataEnemy.strategyFloorSearch = new SaveDataStrategyFloorSearch();

                saveDataEnemy.strategyFloorSearch.waitCounter = floorSearch.waitCounter;
                saveDataEnemy.strategyFloorSearch.playerScent = floorSearch.playerScent;

                // A null junction is recorded as (0,0), so in saved data that value stands both
                // for no junction and for a junction at that cell.
                if (floorSearch.junction == null)
                {
                    saveDataEnemy.strategyFloorSearch.junction = new Vector2(0, 0);
                } else
                {
                    saveDataEnemy.strategyFloorSearch.junction = floorSearch.junction.GetPosition();
                }
            }
            // PlayerSearch
            else if (enemy.strategy.GetType() == typeof(StrategyPlayerSearch))
            {
                StrategyPlayerSearch playerSearch = (StrategyPlayerSearch)enemy.strategy;
                // Only the junction is copied for this strategy, so the block's waitCounter stays
                // at its default of 0.
                saveDataEnemy.strategyPlayerSearch = new SaveDataStrategyPlayerSearch();

                if (playerSearch.junction == null)
                {
                    saveDataEnemy.strategyPlayerSearch.junction = new Vector2(0, 0);
                }
                else
                {
                    saveDataEnemy.strategyPlayerSearch.junction = playerSearch.junction.GetPosition();
                }
            }
            // Escape
            else if (enemy.strategy.GetType() == typeof(StrategyEscape))
            {
                StrategyEscape escape = (StrategyEscape)enemy.strategy;
                saveDataEnemy.strategyEscape = new SaveDataStrategyEscape();

                saveDataEnemy.strategyEscape.waitCounter = escape.waitCounter;

                if (escape.junction == null)
                {
                    saveDataEnemy.strategyEscape.junction = new Vector2(0, 0);
                }
                else
                {
                    saveDataEnemy.strategyEscape.junction = escape.junction.GetPosition();
                }
            }
            // Dark
            else if (enemy.strategy.GetType() == typeof(StrategyDark))
            {
                StrategyDark dark = (StrategyDark)enemy.strategy;
                saveDataEnemy.strategyDark = new SaveDataStrategyDark();

                saveDataEnemy.strategyDark.waitCounter = dark.waitCounter;

                if (dark.currentDirection == new Vector2())
                {
                    saveDataEnemy.strategyDark.currentDirection = new Vector2(0, 0);
                }
                else
                {
                    saveDataEnemy.strategyDark.currentDirection = dark.currentDirection;
                }
            }

            // Enemies that carry no item leave this field unset.
            if (enemy.item != null)
            {
                saveDataEnemy.item = ConvertItemToSaveData(enemy.item, new Vector2());
            }

            saveData.enemies.Add(saveDataEnemy);
        }

        string savedString = saveData.SaveToString();

        BinaryUtil.Serialize(saveFileEnemies + index, savedString);
    }


    /// <summary>
    /// プレイヤーの状態を保存する
    /// </summary>
    /// <param name="player"></param>
    static void SavePlayer(Player player, int index)
    {
        // 装備品をセーブ用に保存
        player.PrepareSave();

        SaveDataPlayer saveData = new SaveDataPlayer();

        // プレイヤーステータス
        saveData.playerStatus = player.GetPlayerStatus();

        // プレイヤーの所持品
        saveData.itemList = new List<SaveDataItem>();

        foreach (Item item in player.itemList)
        {
            saveData.itemList.Add(ConvertItemToSaveData(item, new Vector2()));
        }

        // プレイヤーの装備
        // Listでインデックスをキーにするのは良くないが、セーブデータは悪さをしないのでOKとする
        saveData.equipItemIndexList = new List<int>();
        // Equipment is saved as indexes into itemList rather than as items. For each equip slot,
        // every index whose item Equals the equipped one is added, and empty slots add nothing.
        // For example, itemList [sword, shield, herb] with weapon = sword and shield = shield
        // gives [0, 1], in the dictionary's enumeration order.
        foreach (KeyValuePair<Const.ItemType, Item> equip in player.equipList)
        {
            for (int i = 0; i < player.itemList.Count; i++)
            {
                Item playerItem = player.itemList[i];

                if (equip.Value != null && equip.Value.Equals(playerItem))
                {
                    saveData.equipItemIndexList.Add(i);
                }
            }
        }

        // プレイヤー情報
        saveData.position = player.GetPosition();
        saveData.hungryState = player.hungryState;

        string savedString = saveData.SaveToString();

        BinaryUtil.Serialize(saveFilePlayer + index, savedString);
    }

    /// <summary>
    /// セーブデータをプレイヤーのアイテム用のクラスに変換して返します
    /// </summary>
    /// <param name="saveDataItem">SaveDataItemタイプのアイテムデータ</param>
    public static Item ConvertSaveDataToItem(SaveDataItem saveDataItem)
    {
        // Rebuilds the Item from its master id, then overwrites each saved attribute.
        Item item = new Item(saveDataItem.id, false);

        item.SetAmount(saveDataItem.amount);
        item.SetCurse(saveDataItem.isCurse);
        item.SetProtection(saveDataItem.isProtect);
        item.SetReveal(saveDataItem.isRevealed);
        item.generatedTurnNum = saveDataItem.generatedTurnNum;
        // The saved list object is reused as is rather than copied; it must be non-null or the
        // next line throws.
        item.statusEffectList = saveDataItem.statusEffectList;
        // Each effect gets the icon_status sprite array loaded from Resources, which is the array
        // that MapObject.ChangeStatusEffectSprite indexes into.
        item.statusEffectList.ForEach(v => v.sprite = Resources.LoadAll<Sprite>("Icon/icon_status"));

        // 0 is the "no target" value written by ConvertItemToSaveData. Any other id creates a new
        // Enemy of that id, placed at the item's saved position.
        if (saveDataItem.transformTargetId != 0)
        {
            Enemy transformTarget = new Enemy(saveDataItem.transformTargetId);
            transformTarget.SetPosition(saveDataItem.position);

            item.SetTransformTarget(transformTarget);
        }

        return item;
    }

    /// <summary>
    /// プレイヤークラスのアイテムをセーブデータのクラスに変換して返します
    /// </summary>
    /// <param name="item">Itemタイプのアイテム</param>
    /// <param name="position">配置されている座標</param>
    public static SaveDataItem ConvertItemToSaveData(Item item, Vector2 position)
    {
        // The position comes from the caller: the map cell for items lying on the floor, and a
        // zero vector for carried or stored items.
        SaveDataItem saveData = new SaveDataItem()
        {
            id = item.master.id,
            amount = item.GetAmount(),
            isCurse = item.isCurse,
            isProtect = item.IsProtection(),
            isRevealed = item.isRevealed,
            transformTargetId = item.transformTarget == null ? 0 : item.transformTarget.id,
            position = position,
            generatedTurnNum = item.generatedTurnNum,
            statusEffectList = item.statusEffectList
    
        };

        return saveData;
    }

    /// <summary>
    /// ダンジョンのデータ
    /// </summary>
    /// <param name="dungeonMap"></param>
    static void SaveDungeonMap(DungeonMap dungeonMap, int index)
    {
        // Stair and goal start at the zero vector, which the checks further down treat as "not
        // found".
        var itemList = new List<SaveDataItem>();
        var trapList = new List<SaveDataTrap>();
        Vector2 stairPosition = new Vector2();
        Vector2 goalPosition = new Vector2();
        SaveDataDungeonMap saveData = new SaveDataDungeonMap()
        {
            fieldTypeList = new List<Const.FieldType>(),
            disruptList = dungeonMap.disruptList.Cast<bool>().ToArray(),
            isSightMap = dungeonMap.IsSightMap(),
            isSightItem = dungeonMap.IsSightItem(),
            isSightEnemy = dungeonMap.IsSightEnemy(),
            mapSizeWidth = dungeonMap.mapSizeWidth,
            mapSizeHeight = dungeonMap.mapSizeHeight
        };

        // Field types are flattened row by row, with dimension 0 as y and dimension 1 as x. Cell
        // (x, y) therefore lands at index y * width + x, where width is GetLength(1). For example,
        // with 10 columns, (3, 2) is entry 23.
        for (int y = 0; y < dungeonMap.GetMapPartsList().GetLength(0); y++)
        {
            for (int x = 0; x < dungeonMap.GetMapPartsList().GetLength(1); x++)
            {
                saveData.fieldTypeList.Add(dungeonMap.GetFieldType(x, y));
            }
        }

        // GetMapAggregate keeps list order, so saved entry i lines up with
        // dungeonMap.mapFloorList[i] in the loop below.
        saveData.mapPathList = GetMapAggregate<MapPath, SaveDataMapPath>(dungeonMap.mapPathList);
        saveData.mapFloorList = GetMapAggregate<MapFloor, SaveDataMapFloor>(dungeonMap.mapFloorList);

        MyDebug.Log("dungeonMap.mapFloorList.count : " + dungeonMap.mapFloorList.Count);
        for (int i = 0; i < dungeonMap.mapFloorList.Count; i++)
        {
            // GetMapAggregate fills only the shared position lists; the floor rectangle belongs to
            // floors alone and is copied here by index.
            saveData.mapFloorList[i].floor = dungeonMap.mapFloorList[i].floor;
        }

        MapParts[,] mapPartsList = dungeonMap.GetMapPartsList();
        // Upper bounds are inclusive, which is why the loops below use <=.
        int y0 = mapPartsList.GetUpperBound(0);
        int x0 = mapPartsList.GetUpperBound(1);
    
        for (int y = mapPartsList.GetLowerBound(0); y <= y0; ++y)
        {
            for (int x = mapPartsList.GetLowerBound(1); x <= x0; ++x)
            {
                var mapParts = mapPartsList[y, x];

                // Items and traps each become a list entry. For stair and goal only a position is
                // kept, and a later cell overwrites an earlier one.
                if (mapParts.GetOrnamentType() == Const.OrnamentType.Item)
                {
                    var saveDataItem = ConvertItemToSaveData(mapParts.ornament as Item, mapParts.GetPosition());
                    itemList.Add(saveDataItem);
                }
                else if (mapParts.GetOrnamentType() == Const.OrnamentType.Stair)
                {
                    stairPosition = mapParts.GetPosition();
                }
                else if (mapParts.GetOrnamentType() == Const.OrnamentType.Goal)
                {
                    goalPosition = mapParts.GetPosition();
                }
                else if (mapParts.GetOrnamentType() == Const.OrnamentType.Trap)
                {
                    var trap = mapParts.ornament as Trap;

                    var saveDataTrap = new SaveDataTrap();
                    saveDataTrap.isRevealed = trap.isRevealed;
                    saveDataTrap.id = trap.master.id;
                    saveDataTrap.position = mapParts.GetPosition();
                    saveDataTrap.durableValue = trap.durableValue;
                    trapList.Add(saveDataTrap);
                }
            }
        }

        saveData.itemList = itemList;
        saveData.trapList = trapList;

        // The zero vector means "none", so stair stays null when no stair cell was found or when
        // the stair sits at (0,0); the goal check below follows the same rule.
        if (stairPosition != new Vector2())
        {
            saveData.stair = new SaveDataStair();
            saveData.stair.position = stairPosition;
        }

        if (goalPosition != new Vector2())
        {
            saveData.goal = new SaveDataGoal();
            saveData.goal.position = goalPosition;
        }

        string saveDataText = saveData.SaveToString();

        BinaryUtil.Serialize(saveFileDungeonMap + index, saveDataText);
    }

    /// <summary>
    /// Copies each aggregate's three MapParts lists into position lists on a new TRES. The new()
    /// constraint runs SaveDataMapAggregate's constructor, which creates the empty lists these Add
    /// calls rely on.
    /// </summary>
    static List<TRES> GetMapAggregate<T, TRES>(List<T> mapAggregateList) where T : MapAggregate where TRES : SaveDataMapAggregate, new()
    {
        var result = new List<TRES>();
      
        foreach (T ma in mapAggregateList)
        {
            var mas = new TRES();

            foreach (MapParts mp in ma.mapPartsList)
            {
                mas.mapPartsPositionList.Add(mp.GetPosition());
            }

            foreach (MapParts mp in ma.mapPartsJunctionList)
            {
                mas.mapPartsJunctionPositionList.Add(mp.GetPosition());
            }
            
            foreach (MapParts mp in ma.mapPartsNoJunctionList)
            {
                mas.mapPartsNoJunctionPositionList.Add(mp.GetPosition());
            }

            result.Add(mas);
        }

        return result;
    }

    /// <summary>
    /// 今あるセーブデータが存在するか調べて返します
    /// </summary>
    /// <returns></returns>
    public static bool IsDungeonSaveDataExist(int index = 0)
    {
        // Only the player file is checked; the other three slot files are assumed to exist
        // alongside it.
        return File.Exists(saveFilePlayer + index);
    }

    public static bool IsDungeonGlobalDataExist()
    {
        return File.Exists(saveFileGlobal);
    }

    public static void DeleteDungeonGlobalData()
    {
        // File.Delete does not throw when the file is already absent.
        File.Delete(saveFileGlobal);
    }

    public static void DeleteDungeonSaveData(int index = 0)
    {
        // Removes all four slot files; any that are missing are passed over without error.
        File.Delete(saveFileDungeon + index);
        File.Delete(saveFileDungeonMap + index);
        File.Delete(saveFilePlayer + index);
        File.Delete(saveFileEnemies + index);
    }

    /// <summary>
    /// セーブを読み込んで値を返す
    /// </summary>
    public static SaveData Load(int index = 0)
    {
        // Each read opens its file with FileMode.Open, so a missing slot file throws
        // FileNotFoundException before anything is returned.
        var dungeonjson = BinaryUtil.Deserialize<string>(saveFileDungeon + index);
        var dungeonMapjson = BinaryUtil.Deserialize<string>(saveFileDungeonMap + index);
        var playerjson = BinaryUtil.Deserialize<string>(saveFilePlayer + index);
        var enemiesjson = BinaryUtil.Deserialize<string>(saveFileEnemies + index);

        var saveDataDungeon = JsonUtility.FromJson<SaveDataDungeon>(dungeonjson);
        var saveDataDungeonMap = JsonUtility.FromJson<SaveDataDungeonMap>(dungeonMapjson);
        var saveDataPlayer = JsonUtility.FromJson<SaveDataPlayer>(playerjson);
        var saveDataEnemies = JsonUtility.FromJson<SaveDataEnemies>(enemiesjson);

        // json出力
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "tmpjsonEnemies" + index), enemiesjson);
        // The raw JSON of each part is also written as a plain text file beside the saves,
        // replacing the previous copy for that slot.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "tmpjsonPlayer" + index), playerjson);
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "tmpjsonDungeonMap" + index), dungeonMapjson);
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "tmpjsonDungeon" + index), dungeonjson);

        // Only parsed save objects are returned; rebuilding the map, player and enemies from them
        // is left to the caller.
        SaveData saveData = new SaveData()
        {
            saveDataPlayer = saveDataPlayer,
            saveDataDungeonMap = saveDataDungeonMap,
            saveDataEnemies = saveDataEnemies,
            saveDataDungeon = saveDataDungeon
        };

        return saveData;
    }

    /// <summary>
    /// セーブを読み込んで値を返す
    /// </summary>
    public static SaveDataGlobal LoadGlobalData()
    {
        var globaljson = BinaryUtil.Deserialize<string>(saveFileGlobal);

        var saveDataGlobal = JsonUtility.FromJson<SaveDataGlobal>(globaljson);

        return saveDataGlobal;
    }
}

public class BinaryUtil
{
    /// <summary>
    /// オブジェクトをシリアル化してファイルに保存する
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="path">保存先パス</param>
    /// <param name="obj"></param>
    public static void Serialize<T>(string path, T obj)
    {
        // FileMode.Create truncates any existing file, so each save completely replaces the
        // previous content.
        using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(fs, obj);
        }
    }

    /// <summary>
    /// シリアライズされたファイルをオブジェクトに変換する
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="path">データのパス</param>
    /// <returns>変換されたオブジェクト</returns>
    public static T Deserialize<T>(string path)
    {
        T result;
        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // Every type lookup the formatter requests goes to NoTypeBinder.
            bf.Binder = new NoTypeBinder();
            result = (T)bf.Deserialize(fs);
        }
        return result;
    }

    /// <summary>
    /// 文字列以外の型の復元を拒否する
    /// </summary>
    private sealed class NoTypeBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Throws for every type name passed in, so deserialization fails with
            // SerializationException whenever the stream asks for a type to be bound.
            throw new SerializationException("Unexpected type in save data: " + typeName);
        }
    }
}

/// <summary>
/// Cross-run data written by SaveGlobalData and returned by LoadGlobalData; its public fields are
/// what JsonUtility writes.
/// </summary>
[Serializable]
public class SaveDataGlobal
{
    public string playerName;

    public List<SaveDataItem> posessionList;

    public List<SaveDataItem> depositedItemList;

    public int money;

    public bool IsInitDirectionChange;
    public bool IsInitDash;
    public bool IsInitStep;
    public bool IsInitMystery;
    public bool IsInitStaff;
    public bool IsInitHungry;
    public bool IsInitTrap;
    public bool IsInitReturn;
    public bool IsInitPoison;
    public bool IsRequestedReview;
    public float bgmVolume;
    public List<int> scoreList;

    public string SaveToString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// Bundle returned by Load, with each part read from its own slot file.
/// </summary>
[Serializable]
public class SaveData
{
    public SaveDataPlayer saveDataPlayer;
    public SaveDataEnemies saveDataEnemies;
    public SaveDataDungeonMap saveDataDungeonMap;
    public SaveDataDungeon saveDataDungeon;
}

/// <summary>
/// nicknameIdlist with nicknamelist, and mysteryNameIdList with mysteryNameList, are parallel pairs
/// matched by index.
/// </summary>
[Serializable]
public class SaveDataDungeon
{
    public List<int> judgedlist;
    public List<int> nicknameIdlist;
    public List<string> nicknamelist;

    public List<int> mysteryNameIdList;
    public List<string> mysteryNameList;

    public int bringInItemNum;
    public Const.DifficultyType difficultyType;

    public float elapsedTime;
    public int elapsedTurn;

    public int defeatedEnemyNum;

    public string SaveToString()
    {
        return JsonUtility.ToJson(this);
    }
}


/// <summary>
/// 個人せーぶデータ
/// </summary>
[Serializable]
public class SaveDataPlayer : SaveDataCharacter
{
    public PlayerStatus playerStatus;
    /// <summary>
    /// Indexes into itemList of this same save, as built in SavePlayer.
    /// </summary>
    public List<int> equipItemIndexList;
    public List<SaveDataItem> itemList;
    public Player.HungryState hungryState;

    public string SaveToString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// 個人せーぶデータ
/// </summary>
[Serializable]
public class SaveDataEnemies
{
    public List<SaveDataEnemy> enemies;

    public string SaveToString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// 個人せーぶデータ
/// </summary>
[Serializable]
public class SaveDataEnemy : SaveDataCharacter
{
    public int id;

    public EnemyStatus enemyStatus;

    /// <summary>
    /// Runtime type name of the enemy's strategy. SaveEnemies fills only the block that matches it
    /// and leaves the other three unset.
    /// </summary>
    public string strategyType;
    public SaveDataItem item;

    public SaveDataStrategyPlayerSearch strategyPlayerSearch;
    public SaveDataStrategyFloorSearch strategyFloorSearch;
    public SaveDataStrategyEscape strategyEscape;
    public SaveDataStrategyDark strategyDark;
}

/// <summary>
/// 敵の状態遷移保存用クラス
/// </summary>
[Serializable]
public class SaveDataStrategyPlayerSearch
{
    public Vector2 junction;
    public int waitCounter;
}

[Serializable]
public class SaveDataStrategyFloorSearch
{
    public Vector2 junction;
    public int waitCounter;
    public float playerScent;
}

[Serializable]
public class SaveDataStrategyEscape
{
    public Vector2 junction;
    public int waitCounter;
}

[Serializable]
public class SaveDataStrategyDark
{
    public Vector2 currentDirection;
    public int waitCounter;
}


/// <summary>
/// Adds no fields; player and enemy saves get their position through SaveDataMapObject.
/// </summary>
[Serializable]
public class SaveDataCharacter : SaveDataMapObject
{}

[Serializable]
public class SaveDataDungeonMap
{
    /// <summary>
    /// 現在のフィールド配置
    /// </summary>
    public List<Const.FieldType> fieldTypeList;

    /// <summary>
    /// 通路リスト
    /// </summary>
    public List<SaveDataMapPath> mapPathList;

    /// <summary>
    /// 部屋リスト
    /// </summary>
    public List<SaveDataMapFloor> mapFloorList;

    /// <summary>
    /// 移動妨害リスト
    /// </summary>
    public bool[] disruptList;

    // マップ配置アイテムリスト
    public List<SaveDataItem> itemList;
    // マップ配置トラップリスト
    public List<SaveDataTrap> trapList;

    public SaveDataStair stair;

    public SaveDataGoal goal;

    public bool isSightMap;
    public bool isSightEnemy;
    public bool isSightItem;

    public int mapSizeWidth; // X軸方向のマップサイズ
    public int mapSizeHeight; // Y軸方向のマップサイズ


    public string SaveToString()
    {
        return JsonUtility.ToJson(this);
    }
}


[Serializable]
public class SaveDataMapFloor : SaveDataMapAggregate
{
    /// <summary>
    /// Floor rectangle, copied in SaveDungeonMap after the position lists have been built.
    /// </summary>
    public Rect floor;
}

[Serializable]
public class SaveDataMapPath : SaveDataMapAggregate
{ }

[Serializable]
public class SaveDataMapAggregate
{
    /// <summary>
    /// Positions of every part, of junction parts and of non-junction parts, each in the
    /// aggregate's own list order.
    /// </summary>
    public List<Vector2> mapPartsPositionList;
    public List<Vector2> mapPartsJunctionPositionList;
    public List<Vector2> mapPartsNoJunctionPositionList;

    /// <summary>
    /// The lists are created here so GetMapAggregate can Add to them without null checks.
    /// </summary>
    public SaveDataMapAggregate()
    {
        this.mapPartsPositionList = new List<Vector2>();
        this.mapPartsJunctionPositionList = new List<Vector2>();
        this.mapPartsNoJunctionPositionList = new List<Vector2>();
    }
}

[Serializable]
public class SaveDataMapParts
{
    public Const.FieldType f;
}

[Serializable]
public class SaveDataItem : SaveDataOrnament
{
    public int id;
    public int amount;
    public bool isCurse;
    public bool isProtect;
    public bool isRevealed;
    /// <summary>
    /// 0 means the item has no transform target.
    /// </summary>
    public int transformTargetId;
    public int generatedTurnNum;
    public List<StatusEffect> statusEffectList;
}

[Serializable]
public class SaveDataTrap : SaveDataOrnament
{
    public int id;
    public bool isRevealed;
    public int durableValue;
}

[Serializable]
public class SaveDataStair : SaveDataOrnament
{ }

[Serializable]
public class SaveDataGoal : SaveDataOrnament
{ }

[Serializable]
public class SaveDataOrnament : SaveDataMapObject
{ }

[Serializable]
public class SaveDataMapObject
{
    /// <summary>
    /// Grid position shared by every saved map object; it is zero for items that are not on the
    /// map.
    /// </summary>
    public Vector2 position;
}
