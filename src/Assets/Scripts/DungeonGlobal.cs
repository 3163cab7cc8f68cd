/*
 * Loads the dungeon master asset once, indexes its enemy, item, trap, difficulty and floor tables
 * into dictionaries, and holds the state of the current run: difficulty, elapsed time and turns,
 * defeated enemies, hierarchy number, identified items and nicknames. The static constructor fills
 * the lookup tables. One of the two Init overloads must run before the judgement and nickname
 * methods, because only they create those collections. Init() starts a fresh run and shuffles
 * unidentified names, while Init(SaveDataDungeon) restores the same state from a save. Weighted
 * random picks for enhancement values and floor layouts draw from UnityEngine.Random.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

//=================================================
// ダンジョンでグローバルに使用するクラス
//=================================================
public static class DungeonGlobal
{
	private static SoundManager soundManager;
	private static Dictionary<int, EnemyData> enemyDataDic;
	/// <summary>
	/// Drop weight per item type, copied from each type row's drop_rate; DungeonItemGenerator
	/// spreads these weights over 100 slots.
	/// </summary>
	private static Dictionary<Const.ItemType, int> itemTypeDropRateDic;
	/// <summary>
	/// Items grouped by type, where the type is the item id divided by 100, so id 305 lands in the
	/// list for type value 3.
	/// </summary>
	private static Dictionary<Const.ItemType, List<ItemData>> itemDataDic;
	private static Dictionary<int, ItemData> itemDataDicById;
	private static Dictionary<Const.ItemType, ItemTypeData> itemTypeDataDic;
	private static Dictionary<int, TrapData> trapDataDic;
	private static Dictionary<Const.DifficultyType, DungeonTypeData> dungeonTypeDataDic;
	/// <summary>
	/// Floor layout candidates grouped by hierarchy id; GetHierarchyDungeonData picks one of a
	/// group by appear_rate.
	/// </summary>
	private static Dictionary<int, List<HierarchyDungeonData>> hierarchyDungeonDataDic;
	/// <summary>
	/// Keyed by floor_num; GetEnemyAppearList clamps floors to Count - 1, so the keys are read as
	/// running from 0 upward.
	/// </summary>
	private static Dictionary<int, EnemyAppearData> enemyAppearDataDic;
	public static MasterDungeon masterData;
	/// <summary>
	/// Kept free of duplicates by JudgeItem, and null until one of the Init overloads creates it.
	/// </summary>
	public static List<int> judgedlist;       // 判定ずみのアイテム
	/// <summary>
	/// Likewise null until an Init overload runs.
	/// </summary>
	public static Dictionary<int, string> nicknamelist; // id-nickname
	public static int currentHierarchyNum;  // 階層数
	public static float elapsedTime { get; private set; }    // ゲーム開始からの経過時間（秒）
	public static int elapsedTurn { get; private set; }    // ゲーム開始からの経過ターン
	public static int defeatedEnemyNum { get; private set; }
	public static Const.DifficultyType difficultyType { get; private set; }
	public static Player Player { get; set; }   // プレイヤー
	public static int BringInItemNum { get; set; } // 持ち込めるアイテム数

	static DungeonGlobal()
    {
		// floatの小数点以下の誤差を避けるためここで0クリアしておく
		elapsedTime = 0.0f;
		elapsedTurn = 0;
		defeatedEnemyNum = 0;

		// Every table below is built from this one asset, so a failed load breaks all later
		// lookups.
		masterData = Resources.Load<MasterDungeon>("DungeonGlobalData");

		// ダンジョンの種類
		dungeonTypeDataDic = masterData.dungeonTypeData.ConvertDictionaryByKey<Const.DifficultyType, DungeonTypeData>("difficulty_type");

		// 敵
		enemyDataDic = masterData.enemyDataList.ConvertDictionaryByKey<int, EnemyData>("id");


		// アイテム
		itemTypeDropRateDic = new Dictionary<Const.ItemType, int>();
		itemTypeDataDic = masterData.itemTypeDataList.ConvertDictionaryByKey<Const.ItemType, ItemTypeData>("type");
        foreach (var typeData in masterData.itemTypeDataList)
        {
			// A later row with the same type overwrites an earlier one here.
			itemTypeDropRateDic[typeData.type] = typeData.drop_rate;
		}

		itemDataDic = new Dictionary<Const.ItemType, List<ItemData>>();
		itemDataDicById = masterData.itemDataList.ConvertDictionaryByKey<int, ItemData>("id");
		foreach (var data in masterData.itemDataList)
        {
			// Integer division drops the last two digits, so ids 300 to 399 all map to type value
			// 3, the same key GetItemData computes.
			Const.ItemType itemType = (Const.ItemType)System.Enum.ToObject(typeof(Const.ItemType), data.id / 100);
			if (!itemDataDic.ContainsKey(itemType))
			{
				itemDataDic[itemType] = new List<ItemData>();
			}
			itemDataDic[itemType].Add(data);
		}

		// 出現する敵
		enemyAppearDataDic = new Dictionary<int, EnemyAppearData>();
        foreach (EnemyAppearData data in masterData.enemyAppearList)
        {
			// Add throws on a repeated floor_num, so each floor may appear only once in
			// enemyAppearList.
			enemyAppearDataDic.Add(data.floor_num, data);
		}

		// トラップ
		trapDataDic = masterData.trapDataList.ConvertDictionaryByKey<int, TrapData>("id");



		// ダンジョン生成用のデータ
		hierarchyDungeonDataDic = new Dictionary<int, List<HierarchyDungeonData>>();
        foreach (HierarchyDungeonData dungeonData in masterData.hierarchyDungeonDataList)
        {
            if (!hierarchyDungeonDataDic.ContainsKey(dungeonData.hierarchy_id)) {
				hierarchyDungeonDataDic[dungeonData.hierarchy_id] = new List<HierarchyDungeonData>();
			}
			hierarchyDungeonDataDic[dungeonData.hierarchy_id].Add(dungeonData);
		}
	}

	public static void Init()
	{
		// Difficulty is set first because ShuffleItemMysteryName reads it to decide which item
		// types stay unidentified.
		difficultyType = GlobalData.selectedDifficultyType;
		elapsedTime = 0.0f;
		elapsedTurn = 0;
		defeatedEnemyNum = 0;
		currentHierarchyNum = 0;
		// Both collections are recreated before JudgeItem runs, so identifications and nicknames
		// from a previous run do not carry over.
		judgedlist = new List<int>();
		nicknamelist = new Dictionary<int, string>();
		JudgeItem(207);
		ShuffleItemMysteryName();
	}

	public static List<int> GetShopItemIdList()
    {
		List<int> retList = new List<int>();

        foreach(KeyValuePair<int, ItemData> pair in itemDataDicById)
        {
            if (pair.Value.is_shop)
            {
				retList.Add(pair.Key);
			}
        }
        return retList;
	}
	

	public static bool StartWithBigBread()
    {
		return DungeonGlobal.dungeonTypeDataDic[difficultyType].start_with_big_bread;
	}

	public static string GetDungeonName()
    {
		return dungeonTypeDataDic[difficultyType].name;
    }

	// 指定したダンジョンの難易度でドロップするかを返す
	public static bool IsDropWithDifficulty(int itemId)
    {
		return itemDataDicById[itemId].is_drop[(int)difficultyType];
	}



	/// <summary>
	/// Restores a saved run in place of Init(): saved mystery names are written back instead of
	/// reshuffled, so the names match those seen before saving. The id and value lists in the save
	/// are parallel and paired by index. currentHierarchyNum is left unchanged.
	/// </summary>
	public static void Init(SaveDataDungeon saveDataDungeon)
    {
		// 経過時間
		elapsedTime = saveDataDungeon.elapsedTime;
		elapsedTurn = saveDataDungeon.elapsedTurn;
		defeatedEnemyNum = saveDataDungeon.defeatedEnemyNum;

		// アイテムのニックネーム
		DungeonGlobal.nicknamelist = new Dictionary<int, string>();
		for (int i = 0; i < saveDataDungeon.nicknameIdlist.Count; i++)
        {
			int id = saveDataDungeon.nicknameIdlist[i];
			string nickname = saveDataDungeon.nicknamelist[i];
			// Add throws if the save repeats an id.
			DungeonGlobal.nicknamelist.Add(id, nickname);
		}

		// アイテムの判定済みか
		DungeonGlobal.judgedlist = new List<int>();
        for (int i = 0; i < saveDataDungeon.judgedlist.Count; i++)
        {
			DungeonGlobal.judgedlist.Add(saveDataDungeon.judgedlist[i]);
		}

		// アイテムの謎の名前
		for (int i = 0; i < saveDataDungeon.mysteryNameIdList.Count; i++)
		{
			int id = saveDataDungeon.mysteryNameIdList[i];
			string mysteryName = saveDataDungeon.mysteryNameList[i];
			// Overrides the name currently stored on that item row, whether it came from the
			// master data or an earlier shuffle.
			DungeonGlobal.itemDataDicById[id].mystery_name = mysteryName;
		}

		// 持ち込み数
		DungeonGlobal.BringInItemNum = saveDataDungeon.bringInItemNum;
		difficultyType = saveDataDungeon.difficultyType;
	}


	public static void SetSoundManager(SoundManager soundManager)
    {
		DungeonGlobal.soundManager = soundManager; // フィールド側で各オブジェクトにセットする
	}


	// ====================================
	// 敵
	// ====================================
	public static Dictionary<int, EnemyData> GetAllEnemyData()
    {
		return enemyDataDic;
	}
	public static EnemyData GetEnemyData(int id)
    {
		return enemyDataDic[id];
	}



	// ====================================
	// アイテム
	// ====================================
	public static Dictionary<Const.ItemType, int> GetItemTypeDropRateDic()
    {
		return DungeonGlobal.itemTypeDropRateDic;
	}
	public static string GetVerb1(Const.ItemType itemType)
    {
		return itemTypeDataDic[itemType].verb1;
	}
	public static string GetVerb2(Const.ItemType itemType)
	{
		return itemTypeDataDic[itemType].verb2;
	}

	public static string GetItemTypeName(Const.ItemType itemType)
    {
		return itemTypeDataDic[itemType].description;
	}

	public static ItemData GetItemData(int id)
    {
		Const.ItemType itemType = (Const.ItemType)System.Enum.ToObject(typeof(Const.ItemType), id / 100);
		return itemDataDic[itemType].Find((item)=> {
			return item.id == id;
		});
	}

	public static Dictionary<Const.ItemType, List<ItemData>> GetItemDataDic()
    {
		return DungeonGlobal.itemDataDic;
	}

	public static TrapData GetTrapData(int id)
	{
		return trapDataDic[id];
	}



	// フロアの深さから敵出現リストを返す
	public static Dictionary<int, int> GetEnemyAppearList(int floor_num)
    {
		Dictionary<int, int> retList = new Dictionary<int, int>();

		// Floors past the last entry reuse it: with 10 entries, floor 15 becomes 9 and reads key
		// 9.
		if (floor_num >= enemyAppearDataDic.Keys.Count)
        {
			floor_num = enemyAppearDataDic.Keys.Count - 1;
		}
		EnemyAppearData data = enemyAppearDataDic[floor_num];
        for (int i = 0; i < data.enemy_id.Count; i++)
        {
			// Maps enemy id to its appearance weight; Add throws if an enemy id repeats within one
			// row.
			retList.Add(data.enemy_id[i], data.enemy_rate[i]);
		}

		return retList;
	}

	// 橙巻物が出現する可能性があるか
	public static bool AppearableTransformItem(int floor_num)
    {
		// 今回出現する敵に色が変わるものがあれば橙巻物は湧かない
		return (GetEnemyAppearList(floor_num).Keys.ToList().Exists((v) => {
			return enemyDataDic[v].attack_type == Const.EnemyType.TransformItem;
		}));
	}

	// 出現するアイテムのための強化値作成
	// 15 : 50 : 20 : 10 : 05
	public static int GetEnhanceNum()
    {
		// rnd is 0 to 99 because the integer Random.Range excludes its maximum.
		int rnd = Random.Range(0, 100);

		int[] table = { 15, 50, 20, 10, 5 };

		int rate_sum = 0;

		// Cumulative buckets map rnd to -1, 0, 1, 2 or 3. Below 15 gives -1, below 65 gives 0,
		// below 85 gives 1, below 95 gives 2, and the rest give 3. For example, rnd 70 passes 15
		// and 65 and stops at 85 after two increments, returning 1.
		int ret = -1;
		foreach(var rate in table)
        {
			rate_sum += rate;
			if (rnd < rate_sum)
            {
				return ret;
            }
			ret++;
		}

        // Reached only when rnd is not below the table total. With a total of 100, every rnd
        // returns earlier; otherwise this logs and returns 0.
        if (rate_sum != 100)
        {
			MyDebug.LogError("確率異常 : 100分率の合計値 = " + rate_sum);
		}
		else
        {
			MyDebug.LogError("想定外のエラー");
		}
		return 0;
	}

	// ソート順を取ってくる
	public static int GetSortOrder(Const.ItemType itemType)
    {
		return itemTypeDataDic[itemType].sort_order;
	}

	// =============================
	// 判定
	// =============================
	public static void JudgeItem(int id)
	{
		// The check keeps judgedlist free of duplicates.
		if (IsItemNoJudged(id)) judgedlist.Add(id);
	}

	public static bool IsItemJudged(int id)
	{
		return judgedlist.Contains(id);
	}

	public static bool IsItemNoJudged(int id)
	{
		return !IsItemJudged(id);
	}


	public static bool IsNicknamed(int id)
	{
		// A stored empty nickname counts as none.
		return nicknamelist.ContainsKey(id) && (nicknamelist[id] != "");
	}
	public static string GetNickname(int id)
    {
		// Throws for ids with no entry, so callers check IsNicknamed first.
		return nicknamelist[id];
	}

	public static  void SetNickname(int id, string nickname)
    {
		nicknamelist[id] = nickname;
	}


	public static int GetRandomEnemyId()
    {
		List<int> enemyIdList = enemyDataDic.Keys.ToList();
		return enemyIdList[Utility.GetRandom(0, enemyIdList.Count)];
	}
	public static int GetRandomTrapId()
    {
		int index = Random.Range(0, masterData.trapDataList.Count);
		return masterData.trapDataList[index].id;
    }

	public static List<Const.ItemType> GetJudgeableItemTypeLIst()
    {
		List<Const.ItemType> retlist = new List<Const.ItemType>();

		foreach(var data in itemTypeDataDic)
        {
			// is_mystery is indexed by the difficulty's enum value, so its length has to cover
			// every difficulty.
			if (data.Value.is_mystery[(int)difficultyType]) retlist.Add(data.Key);
		}
		return retlist;
    }


	// ゲーム開始時に謎の名前をシャッフルする
	public static void ShuffleItemMysteryName()
    {
		var judgableItemList = GetJudgeableItemTypeLIst();

        foreach (var dataList in itemDataDic)
        {
			Const.ItemType itemType = dataList.Key;
			List<ItemData> itemDataList = dataList.Value;

			// 謎の名前をシャッフルする対象のタイプアイテムではないので判定済みとして該当アイテム数を積む
			if (judgableItemList.IndexOf(itemType) == -1)
            {
				foreach (var itemdata in itemDataList)
                {
					DungeonGlobal.JudgeItem(itemdata.id);
				}
				continue;
			}

			foreach (var itemdata in itemDataList)
            {
				string tmp = itemdata.mystery_name;
				// The partner may be the item itself. Since swaps only exchange names, the type
				// keeps the same set of names, reassigned among its items.
				ItemData otherData = itemDataList[Random.Range(0, itemDataList.Count)]; // 交換相手
				itemdata.mystery_name = otherData.mystery_name;
				otherData.mystery_name = tmp;
            }
        }
    }

	public static bool IsChangeHierarchy(int currentFloorNum)
    {
		// Call this before ChangeHierarcy, which stores the value this comparison reads.
		if (DungeonGlobal.CalcHierarchyNum(currentFloorNum) != currentHierarchyNum)
        {
			return true;
        }
		return false;
	}


	public static void ChangeHierarcy(int currentFloorNum)
    {
		currentHierarchyNum = DungeonGlobal.CalcHierarchyNum(currentFloorNum);
	}
    
    public static HierarchyData GetHierarchyDataByHierarchyNum(int hierarchyNum)
    {
        HierarchyData result = null;
        foreach (var hierarchyData in masterData.hierarchyDataList)
        {
            // Set before the comparison, so when no id matches, the last row is returned.
            result = hierarchyData;
            if (hierarchyNum == hierarchyData.id)
            {
                break;
            }
        }
        return result;
    }


    public static HierarchyData GetHierarchyData(int floorNum)
    {
		HierarchyData result = null;
		foreach (HierarchyData data in masterData.hierarchyDataList)
        {
			// Rows are read in ascending start_floor_num order. The last row starting at or before
			// floorNum wins, and a floor below the first start returns null.
			if (floorNum < data.start_floor_num) break;

			result = data;
		}
		return result;
    }

    public static int GetHierarchyNum()
    {
		return currentHierarchyNum;
    }

	static int CalcHierarchyNum(int floorNum)
    {
		// Same scan as GetHierarchyData, but yielding the id. With starts 1, 6 and 11 for ids 1, 2
		// and 3, floor 8 gives 2; a floor before the first start gives 0.
		int result = 0;
		foreach (HierarchyData data in masterData.hierarchyDataList)
		{
			if (floorNum < data.start_floor_num) break;

			result = data.id;
		}
		return result;
	}

    public static int GetFloorEnemySum(HierarchyDungeonData dungeonData)
    {
        // The +1 makes the maximum inclusive: min 3 and max 5 yield 3, 4 or 5.
        return Random.Range(dungeonData.enemy_num_min, dungeonData.enemy_num_max + 1);
	}

	public static int GetFloorItemSum(HierarchyDungeonData dungeonData)
    {
		return Random.Range(dungeonData.item_num_min, dungeonData.item_num_max + 1);
	}


    // 今のフロアが最終フロアかどうか
    public static bool IsDeepest(int currentFloorNum)
    {
		// True on or beyond deepest_num for the current difficulty.
		return DungeonGlobal.dungeonTypeDataDic[DungeonGlobal.difficultyType].deepest_num <= currentFloorNum;
    }

	public static DungeonTypeData GetDungeonTypeData(Const.DifficultyType difficultyType)
    {
		return dungeonTypeDataDic[difficultyType];
    }
	public static Dictionary<Const.DifficultyType, DungeonTypeData> GetDungeonTypeData()
    {
		return dungeonTypeDataDic;
    }


	public static HierarchyDungeonData GetHierarchyDungeonData(int floorNum)
    {
		int hierarchyNum = DungeonGlobal.CalcHierarchyNum(floorNum);
		// Throws if the hierarchy id has no layout rows.
		List<HierarchyDungeonData> dungeonDataList = hierarchyDungeonDataDic[hierarchyNum];

		MyDebug.Log("ダンジョンデータの取得。階層：" + hierarchyNum);
		int rnd = Random.Range(0, 100);

		// appear_rate weights are accumulated against rnd in 0 to 99. With rates 60 and 40 and rnd
		// 75, the first is skipped (75 is not below 60) and the second is returned. If the rates
		// total less than 100, a high rnd falls through to null.
		int next = 0;
		foreach (var dungeonData in dungeonDataList)
        {
			next += dungeonData.appear_rate;

			if (rnd < next)
            {
				return dungeonData;
			}
		}
		return null;
    }

	public static void elapseTime(float delta)
    {
		elapsedTime += delta;
	}
	public static void elapseTurn()
    {
		elapsedTurn += 1;
	}
	public static TipsData GetRandomTips()
    {
		return masterData.tipsData[Utility.GetRandom(0, masterData.tipsData.Count)];
    }

	public static void AddDefeatedEnemy(int num)
    {
		defeatedEnemyNum += num;
    }
}
