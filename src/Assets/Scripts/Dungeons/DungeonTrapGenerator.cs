/*
 * Places traps on dungeon tiles. Generate chooses a tile or a trap at random when either is not
 * given, then sets the trap as the tile's ornament. GenerateInitDungeon calls Generate once per
 * floor, plus zero or one extra time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

static public class DungeonTrapGenerator
{
    static public MapParts Generate(DungeonMap dungeonMap, MapParts mapParts = null, Trap trap = null)
    {
        if (mapParts == null)
        {
            var floor = dungeonMap.GetRandomFloor(null);
            // Only non-junction tiles with no ornament are chosen, so a trap never lands on a
            // junction or on an item or trap already placed.
            mapParts = floor.GetRandomMapParts(Const.MapPartsType.NO_JUNCTION, true);
        }
        if (trap == null)
        {
            trap = GenerateRandomTrap();
        }
        mapParts.SetOrnament(trap);
        return mapParts;
    }

    static public List<MapParts> GenerateInitDungeon(DungeonMap dungeonMap)
    {
        var trapList = new List<MapParts>();
        // Random.Range with ints excludes its maximum, so 5 floors give 5 or 6 traps.
        int num = Mathf.CeilToInt(dungeonMap.mapFloorList.Count * 1f) + UnityEngine.Random.Range(0, 2);
        for (int i = 0; i < num; ++i)
        {
            trapList.Add(Generate(dungeonMap));
        }
        return trapList;
    }

    static public Trap GenerateRandomTrap()
    {
        return new Trap(DungeonGlobal.GetRandomTrapId());
    }
}
