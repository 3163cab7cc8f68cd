/*
 * Groups the tiles of one room or path and tracks which of them are junctions. The tiles sit in
 * three lists: all tiles, junctions and non-junctions, which Add and SetJunction keep apart.
 * UpdateVectorMap then floods outward from each junction and stores on every tile it reaches a
 * step back toward that junction and a distance, which MapParts.GetNearestJunction reads later.
 */
using UnityEngine;
using System.Collections.Generic;
using Const;

// 地形に必要なパーツ
public class MapAggregate
{
    public MapType mapType;
    public List<MapParts> mapPartsList { get; private set; }
    public List<MapParts> mapPartsJunctionList { get; private set; }
    public List<MapParts> mapPartsNoJunctionList { get; private set; }
    /// <summary>
    /// These are the eight neighbor offsets, orthogonal ones first; the flood uses all eight, so a
    /// diagonal step counts as one.
    /// </summary>
    public readonly Vector2[] aroundPosition = {
        new Vector2(0, -1),
        new Vector2(-1, 0),
        new Vector2(1, 0),
        new Vector2(0, 1),
        new Vector2(1, -1),
        new Vector2(-1, -1),
        new Vector2(-1, 1),
        new Vector2(1, 1)
    };

    public MapAggregate()
    {
        mapPartsList = new List<MapParts>();
        mapPartsNoJunctionList = new List<MapParts>();
        mapPartsJunctionList = new List<MapParts>();
    }

    public bool IsFloor()
    {
        return mapType == MapType.FLOOR;
    }

    public bool IsPath()
    {
        return mapType == MapType.PATH;
    }
    
    /// <summary>
    /// A group with zero or one junction counts as a dead end.
    /// </summary>
    public bool IsDeadEnd()
    {
        return mapPartsJunctionList.Count <= 1;
    }

    public void Add(MapParts mapParts)
    {
        mapPartsList.Add(mapParts);

        // 分岐点は除外してNoJunctionリストに加える
        if (!mapPartsJunctionList.Contains(mapParts))
        {
            // SetJunction removes a tile from the non-junction list if Add put it there first, so
            // either order of calls gives the same lists.
            mapPartsNoJunctionList.Add(mapParts);
        }
    }

    // 地形(枝でない)上のパーツをランダムに返す
    public MapParts GetRandomMapParts(MapPartsType mapPartsType = MapPartsType.ALL, bool isNoOrnament = false)
    {
        List<MapParts> tmpMapPartsList;
        switch (mapPartsType)
        {
            case MapPartsType.JUNCTION:
                tmpMapPartsList = mapPartsJunctionList;
                break;
            case MapPartsType.NO_JUNCTION:
                tmpMapPartsList = mapPartsNoJunctionList;
                break;
            case MapPartsType.ALL:
                tmpMapPartsList = mapPartsList;
                break;
            default:
                tmpMapPartsList = new List<MapParts>();
                break;
        }
        if (isNoOrnament)
        {
            // 装飾を持たないMapPartsタイルのみにする
            tmpMapPartsList = tmpMapPartsList.FindAll(v => v.ornament == null);
        }
        // For an empty list, including the default case or a filter that leaves nothing,
        // Random.Range(0, 0) returns 0 and the index throws, so callers need at least one matching
        // tile.
        return tmpMapPartsList[Random.Range(0, tmpMapPartsList.Count)];
    }

    public Vector2 GetRandomPosition()
    {
        var mapParts = GetRandomMapParts();
        return new Vector2(mapParts.x, mapParts.y);
    }


    /// <summary>
    /// Picks at random among the junctions other than excludeJunction, and returns null when there
    /// is no other junction.
    /// </summary>
    public MapParts GetAnotherJunction(MapParts excludeJunction)
    {
        List<MapParts> anotherJunctionList = new List<MapParts>();
        foreach (var junction in mapPartsJunctionList)
        {
            if (!excludeJunction.Equals(junction))
            {
                anotherJunctionList.Add(junction);
            }
        }

        if (anotherJunctionList.Count >= 1)
        {
            return anotherJunctionList[Random.Range(0, anotherJunctionList.Count)];
        }
        else
        {
            return null;
        }
    }

    public bool IsJunction(MapParts mapParts)
    {
        return mapPartsJunctionList.Contains(mapParts);
    }

    public void SetJunction(MapParts mapParts)
    {
        mapPartsJunctionList.Add(mapParts);

        if (mapPartsNoJunctionList.Contains(mapParts))
        {
            mapPartsNoJunctionList.Remove(mapParts);
        }
    }

    public void SetJunction(Vector2 position)
    {
        var mapParts = GetMapParts(position);
        mapPartsJunctionList.Add(mapParts);

        if (mapPartsNoJunctionList.Contains(mapParts))
        {
            mapPartsNoJunctionList.Remove(mapParts);
        }
    }

    /// <summary>
    /// Searches the list in order using truncated coordinates and returns null when no tile of this
    /// group is there, which keeps the flood inside this group.
    /// </summary>
    public MapParts GetMapParts(Vector2 position)
    {
        int targetX = (int)position.x;
        int targetY = (int)position.y;
        return mapPartsList.Find(v => v.x == targetX && v.y == targetY);
    }

    /// <summary>
    /// ALL matches any tile; any other type must equal the tile's junction status.
    /// </summary>
    public bool IsSameMapPartsType(MapParts mapParts, MapPartsType mapPartsType)
    {
        if (mapPartsType == MapPartsType.ALL)
        {
            return true;
        }
        return GetMapPartsType(mapParts) == mapPartsType;
    }

    public MapPartsType GetMapPartsType(MapParts mapParts)
    {
        if(IsJunction(mapParts))
        {
            return MapPartsType.JUNCTION;
        }else
        {
            return MapPartsType.NO_JUNCTION;
        }
    }

    public void UpdateVectorMap(DungeonMap dungeonMap)
    {
        // This is a breadth-first search for each junction: counter is the ring number, searchList
        // holds the current ring and tmpList the next one. The junction itself gets direction
        // (0,0) and distance 0.
        foreach(var junction in mapPartsJunctionList)
        {
            int counter = 1;
            List<MapParts> searchList = new List<MapParts>();

            junction.AddVectorMap(junction, new VectorMap(new Vector2Int(0, 0), 0));
            searchList.Add(junction);
            while(searchList.Count != 0)
            {
                List<MapParts> tmpList = new List<MapParts>();
                
                // Each target's neighbors get their entries before the next target is searched, so
                // a tile next to two tiles of the same ring is claimed by the first, and
                // Dictionary.Add never sees the same junction twice on one tile.
                foreach(var target in searchList)
                {
                    List<MapParts> aroundList = GetAroundPartsList(target, junction, dungeonMap);
                    SetVectorMap(junction, aroundList, target, counter);
                    foreach (var mp in aroundList)
                    {
                        tmpList.Add(mp);
                    }
                }
                counter++;

                searchList = tmpList;

                // The flood stops after 100 rings with a warning; tiles farther away get no entry
                // for this junction.
                if(counter >= 100)
                {
                    MyDebug.LogWarning("[UpdateVectorMap]too large count. " + counter);
                    break;
                }
            }
        }
    }

    void SetVectorMap(MapParts junction, List<MapParts> partsList, MapParts currentTarget, int counter)
    {
        foreach (var mapParts in partsList)
        {
            // 戻る方向のベクトル
            var direction = new Vector2Int(currentTarget.x - mapParts.x, currentTarget.y - mapParts.y);
            // Example: target (5,5) finding neighbor (6,5) stores direction (-1,0), one step back
            // toward the junction, with the ring number as the distance.
            mapParts.AddVectorMap(junction, new VectorMap(direction, counter));
        }
    }

    List<MapParts> GetAroundPartsList(MapParts targetParts, MapParts junction, DungeonMap dungeonMap)
    {
        List<MapParts> resultList = new List<MapParts>();
        foreach (var direction in aroundPosition)
        {
            // 指定の分岐点への道のりが無いMapPartsタイルをaroundListに追加
            var mapParts = GetMapParts(direction + targetParts.GetPosition());
            // A neighbor qualifies only if it belongs to this group, has no entry for this
            // junction yet, and Utility.IsReachable allows the step from the target.
            if(mapParts != null && mapParts.GetVectorMap(junction) == null && Utility.IsReachable(dungeonMap, targetParts.GetPosition(), mapParts.GetPosition()))
            {
                resultList.Add(mapParts);
            }
        }

        return resultList;
    }
}
