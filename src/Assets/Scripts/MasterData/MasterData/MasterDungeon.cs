/*
 * ScriptableObject asset, created from the CreateDungeon menu, that holds every dungeon master
 * table as a serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DungeonGlobalData", menuName = "CreateDungeon", order = 999)]
public class MasterDungeon : ScriptableObject
{
    public List<PlayerExperienceData> playerExperienceList;
    public List<EnemyData> enemyDataList;
    public List<ItemData> itemDataList;
    public List<ItemTypeData> itemTypeDataList;
    public List<EnemyAppearData> enemyAppearList;
    public List<TrapData> trapDataList;
    public List<HierarchyData> hierarchyDataList;
    public List<HierarchyDungeonData> hierarchyDungeonDataList;
    public List<DungeonTypeData> dungeonTypeData;
    public List<TipsData> tipsData;
    public List<BannerData> bannerData;
}
