/*
 * A corridor group of PATH type whose sight is the 3×3 block of map cells centered on a position,
 * the center included, gathered column by column.
 */
using UnityEngine;
using System.Collections.Generic;
using Const;

public class MapPath : MapAggregate
{
    public MapPath() : base()
    {
        mapType = MapType.PATH;
    }

    public List<MapParts> GetSightList(Vector2 position, DungeonMap dungeonMap)
    {
        List<MapParts> sightList = new List<MapParts>();
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                var mapParts = dungeonMap.GetMapParts((int)position.x + x, (int)position.y + y);
                sightList.Add(mapParts);
            }
        }
        return sightList;
    }
}
