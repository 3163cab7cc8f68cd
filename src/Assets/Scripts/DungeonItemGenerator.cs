/*
 * Creates the items placed on dungeon floors by weighted random choice. The static constructor
 * turns DungeonGlobal's drop weights into 100-slot arrays, one for item types and one per type for
 * item ids. Each entry appears as many times as its weight, so one index from 0 to 99 selects in
 * proportion. GenerateRandomItem picks a type, then an id allowed at the current difficulty, and
 * then sets amount, enhancement and curse by type; Generate places the result on a map part.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class DungeonItemGenerator // 設定をもとにダンジョンのアイテムを作るクラス
{
	private static Dictionary<Const.ItemType, int> itemTypeDropRateDic;
	private static Dictionary<Const.ItemType, List<ItemData>> itemDataDic;

	private static Const.ItemType[] randomItemTypeRateList;
	private static Dictionary<Const.ItemType, int[]> randomitemRateList;
	

	static DungeonItemGenerator()
	{
		itemTypeDropRateDic = DungeonGlobal.GetItemTypeDropRateDic();
		itemDataDic = DungeonGlobal.GetItemDataDic();

		// アイテムの生成用
		randomItemTypeRateList = new Const.ItemType[100];

		// タイプの生成率を元に生成しやすい配列に積んでおく
		int index = 0;
		randomitemRateList = new Dictionary<Const.ItemType, int[]>();
		foreach(var pair in itemTypeDropRateDic)
        {
			var type = pair.Key;
			// A type with weight 30 fills 30 consecutive slots. The weights fill all 100 slots
			// only when they total 100, and a larger total would run past the array.
			for (int i = 0; i < pair.Value; ++i)
            {
				randomItemTypeRateList[index] = type;
				index += 1;
			}

			randomitemRateList[type] = new int[100];
			int itemIndex = 0; // タイプごとにアイテムの位置は0から
			foreach(var data in itemDataDic[type])
            {
				// Each type's 100 id slots are filled the same way from the items' drop_rate
				// values.
				for (int i = 0; i < data.drop_rate; ++i)
                {
					randomitemRateList[type][itemIndex] = data.id;
					itemIndex += 1;
				}
			}
		}
	}

	public static List<MapParts> GenerateInitDungeon(DungeonMap dungeonMap, HierarchyDungeonData dungeonData)
    {
		List<MapParts> itemMapPartsList = new List<MapParts>();

		// ダンジョンのアイテムの数
		var itemSum = DungeonGlobal.GetFloorItemSum(dungeonData);
		for (int i = 0; i < itemSum; ++i)
		{
			itemMapPartsList.Add(Generate(dungeonMap: dungeonMap, isInit: true));
		}
		return itemMapPartsList;
	}

	// アイテムをダンジョンにセットする
	public static MapParts Generate(DungeonMap dungeonMap, MapParts mapParts = null, Item item = null, bool isInit = false)
    {
		// 座標指定なし
		if (mapParts == null)
            mapParts = dungeonMap.GetRandomFloor().GetRandomMapParts(Const.MapPartsType.NO_JUNCTION, true);

		// アイテム指定なし
		if (item == null)
			item = GenerateRandomItem(isInit);

		mapParts.SetOrnament(item);
		return mapParts;
	}

	public static Item GenerateRandomItem(bool isInit = false)
    {
		// アイテムの種類を決定
		Item item = new Item(GetItemId(GetItemType()), isInit);

		// 矢・金の場合は個数を決めてやる
		if (item.itemType == Const.ItemType.Money)
		{
			// The integer Random.Range excludes its maximum: money gets 5 to 199, arrows 3 to 6
			// and staffs 3 to 5.
			item.SetAmount(Random.Range(5, 200));
		}
		else if (item.itemType == Const.ItemType.Arrow)
		{
			item.SetAmount(Random.Range(3, 7));
		}

		// 杖・指輪は個数を決めてやる
		else if (item.itemType == Const.ItemType.Staff)
		{
			// Staffs with the Death or Teleport effect keep whatever amount the Item constructor
			// gave them.
			if (item.master.effect_type != Const.ItemEffectType.Death && item.master.effect_type != Const.ItemEffectType.Teleport)
			{
				item.SetAmount(Random.Range(3, 6));
			}
		}
		else if (item.itemType == Const.ItemType.Ring)
		{
			if (item.master.effect_type == Const.ItemEffectType.Power)
			{
				if (Random.Range(0, 100) < 50)
					item.SetAmount(item.master.effect_amount2);
				else
					item.SetAmount(item.master.effect_amount);

				if (item.GetAmount() < 0)
					item.SetCurse(true);
			}
			else
			{
				// 50%で呪われる
				if (Utility.Probability(0.5f))
					item.SetCurse(true);
			}
		}
		// その他は強化値をつけてやる
		else if (item.isEnhancable)
		{
			// GetEnhanceNum yields -1 to 3, so only the -1 case becomes cursed.
			item.SetAmount(DungeonGlobal.GetEnhanceNum());

			// 強化値が-なら呪われたアイテムになっていることにする
			if (item.GetAmount() < 0)
				item.SetCurse(true);
		}

		return item;
	}

	// アイテムの種類を生成するルーチン
	private static Const.ItemType GetItemType()
	{
		return randomItemTypeRateList[Utility.GetRandom(0, 100)];
	}

	// アイテムの種類から指定する種類IDを生成するルーチン
	private static int GetItemId(Const.ItemType itemType)
	{
		// Redraws until the id drops at the current difficulty; the loop ends only if some id of
		// this type is allowed there.
		do
		{
			int id = randomitemRateList[itemType][Utility.GetRandom(0, 100)];

			// ダンジョンのタイプに出現するアイテムか
			if (DungeonGlobal.IsDropWithDifficulty(id))
            {
				return id;
            }
		} while (true);
	}
}
