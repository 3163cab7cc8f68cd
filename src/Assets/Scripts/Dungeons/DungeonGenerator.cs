/*
 * Makes a monster house: one room chosen by DungeonMap.GetRandomFloor from the player's room is
 * flagged. A third of its non-junction cells that are free of the player and of enemies get a
 * lightly sleeping enemy, generated for the player's floor and added to the caller's list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダンジョンの特別な部屋の生成
/// </summary>
public static class DungeonGenerator
{
    /// <summary>
    /// モンスターハウスを生成する
    /// プレイヤーのいない部屋を選び、空いているマスにこの階の敵を眠らせて置く（enemies に追加する）
    /// </summary>
    public static void GenerateMonsterHouse(DungeonMap dungeonMap, List<Enemy> enemies, Player player)
    {
        // The as cast gives null when the player's cell does not belong to a MapFloor, and that
        // null is passed on to GetRandomFloor.
        MapFloor playerFloor = dungeonMap.GetMapParts(player.GetPosition()).GetMapAggregate() as MapFloor;
        MapFloor floor = dungeonMap.GetRandomFloor(playerFloor);
        floor.SetMonsterHouseFlag(true);

        // 分岐点以外で、プレイヤーも敵もいないマス
        List<MapParts> freeList = floor.mapPartsNoJunctionList.FindAll(v =>
            v.GetPosition() != player.GetPosition() && !enemies.Exists(e => e.GetPosition() == v.GetPosition()));

        // 空いているマスの3分の1を敵で埋める
        int enemyNum = freeList.Count / 3;
        for (int i = 0; i < enemyNum; i++)
        {
            MapParts mapParts = freeList[Random.Range(0, freeList.Count)];
            // Each chosen cell is taken out of the list, so no two enemies share a cell.
            freeList.Remove(mapParts);

            Enemy enemy = EnemyGenerator.Generate(player.GetCurrentFloorNum(), false);
            enemy.SetLightSleep(true);
            enemy.SetPosition(mapParts.GetPosition());
            enemies.Add(enemy);
        }
    }
}
