/*
 * A room: a MapAggregate of FLOOR type with its rectangle, monster-house flags and two sight
 * areas, each being the room grown by one cell on every side.
 */
using UnityEngine;
using System.Collections.Generic;
using Const;

// 地形全般に必要なパーツ
public class MapFloor : MapAggregate
{
    private List<MapParts> sightList = new List<MapParts>();
    public bool isMonsterHouse { get; private set; }
    public bool isMonsterHouseAnnounced { get; private set; }
    public Rect floor { get; private set; }
    private Rect playerSightRect;


    public MapFloor():base()
    {
        isMonsterHouse = false;
        isMonsterHouseAnnounced = false;
        mapType = MapType.FLOOR;
    }

    public void SetMonsterHouseFlag(bool flag)
    {
        isMonsterHouse = flag;
    }

    public void SetMonsterHouseAnnouncedFlag(bool flag)
    {
        isMonsterHouseAnnounced = flag;
    }

    public void SetSightList(DungeonMap dungeonMap, Rect floor)
    {
        // Walks the room plus a one-cell border; a room at x=2, y=3, 4 wide and 2 high covers x 1
        // to 6 and y 2 to 5, and adds those 24 tiles to sightList.
        for (int y = (int)floor.y - 1; y < floor.y + floor.height + 1; y++)
        {
            for (int x = (int)floor.x - 1; x < floor.x + floor.width + 1; x++)
            {
                MapParts mapParts = dungeonMap.GetMapParts(x, y);
                sightList.Add(mapParts);
            }
        }
        this.floor = floor;
    }

    public List<MapParts> GetSightList()
    {
        return sightList;
    }


    public void SetPlayerSightRect(Rect floorRect)
    {
        playerSightRect = new Rect(floorRect.x - 1, floorRect.y - 1, floorRect.width + 2, floorRect.height + 2);
    }

    public Rect GetPlayerSightRect()
    {
        return playerSightRect;
    }
}
