/*
 * Represents one map cell: its field and map type, its coordinates, an optional ornament such as
 * an item or a trap, the group it belongs to, and for each junction a VectorMap with the step back
 * toward that junction and the distance to it.
 */
using UnityEngine;
using Const;
using System.Collections.Generic;
using System;

public class MapParts
{
    public MapType mapType;
    public FieldType fieldType;
    public Ornament ornament;
    public int x;
    public int y;
    // 1つのbuildingに対する参照
    private MapAggregate mapAggregate;
    /// <summary>
    /// Keyed by junction tile. MapParts doesn't override Equals, so keys match by reference, and
    /// AddVectorMap throws if the same junction is added twice.
    /// </summary>
    public Dictionary<MapParts, VectorMap> vectorMaps = new Dictionary<MapParts, VectorMap>();

    public MapParts(FieldType filedType, int x, int y)
    {
        this.fieldType = filedType;
        this.x = x;
        this.y = y;
    }
    
    public void SetOrnament(Ornament ornament)
    {
        this.ornament = ornament;
    }

    public OrnamentType GetOrnamentType()
    {
        if (ornament != null)
        {
            return ornament.ornamentType;
        }
        else
        {
            return OrnamentType.Empty;
        }
    }

    public bool IsTrap()
    {
        return ornament != null && ornament.IsTrap();
    }

    public void RemoveOrnament()
    {
        ornament = null;
    }

    public void SetMapAggregate(MapAggregate mapAggregate)
    {
        this.mapAggregate = mapAggregate;
    }

    public MapAggregate GetMapAggregate()
    {
        return mapAggregate;
    }
    
    public bool IsSameMapAggregate(MapParts targetMapParts)
    {
        return mapAggregate == targetMapParts.GetMapAggregate();
    }

    /// <summary>
    /// InFloor, InPath, Contained and GetNearestJunction all read mapAggregate, so SetMapAggregate
    /// has to be called before them.
    /// </summary>
    public bool InFloor()
    {
        return mapAggregate.mapType == MapType.FLOOR;
    }

    public bool InPath()
    {
        return mapAggregate.mapType == MapType.PATH;
    }

    public void AddVectorMap(MapParts junction, VectorMap vectorMap)
    {
        vectorMaps.Add(junction, vectorMap);
    }

    public VectorMap GetVectorMap(MapParts junction)
    {
        if(vectorMaps.ContainsKey(junction))
        {
            return vectorMaps[junction];
        }else
        {
            return null;
        }
    }

    /// <summary>
    /// Reads this tile's stored distance to every junction of its group and keeps the smallest. A
    /// tie keeps the earlier junction, and the result is null when the group has no junctions. It
    /// needs an entry for every junction on this tile.
    /// </summary>
    public MapParts GetNearestJunction()
    {
        MapParts result = null;
        int distance = int.MaxValue;
        foreach(var junction in mapAggregate.mapPartsJunctionList)
        {
            int tmpDistance = GetVectorMap(junction).distance;
            if(tmpDistance < distance)
            {
                distance = tmpDistance;
                result = junction;
            }
        }
        return result;
    }

    public bool Contained(MapAggregate mapAggregate)
    {
        return this.mapAggregate.Equals(mapAggregate);
    }

    public Vector2 GetPosition()
    {
        return new Vector2(x, y);
    }
    
    /// <summary>
    /// The Euclidean distance must be at most 1, so orthogonal neighbors and the tile itself count,
    /// while diagonals at about 1.41 do not.
    /// </summary>
    public bool Connected(MapParts target)
    {
        return (GetPosition() - target.GetPosition()).magnitude <= 1;
    }
}
