/*
 * Holds the dungeon grid of MapParts, indexed [y, x], together with the floors and paths that
 * group those parts, a per-cell disrupt grid and three sight flags. A map is either built from a
 * parts array and then filled through AddFloor and AddPath, or rebuilt from save data. The
 * save-data rebuild restores parts, aggregates, vector maps, ornaments and flags in that order.
 * Query methods truncate Vector2 positions to ints and read the grid. Random helpers pick floors
 * and free cells, and GetNearestNoOrnamentMapParts spirals outward looking for an empty Wall_0
 * cell.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class DungeonMap {
    public List<MapPath> mapPathList;
    public List<MapFloor> mapFloorList;
    /// <summary>
    /// Row index is y and column index is x throughout, so GetLength(0) is the height and
    /// GetLength(1) the width.
    /// </summary>
    private MapParts[,] mapPartsList;

    private bool isSightMap;
    private bool isSightEnemy;
    private bool isSightItem;

    /// <summary>
    /// Same shape as mapPartsList and also indexed [y, x]; Disrupt and DisruptAll only ever set
    /// cells to true, while the save-data constructor copies the saved values.
    /// </summary>
    public bool[,] disruptList { private set; get; }
    /// <summary>
    /// Starts false and is switched on only by SetEnemyRebeal; nothing in this class sets it back.
    /// </summary>
    public bool isEnemyRebealed { private set; get; }
    /// <summary>
    /// Left at zero by the array constructor until SetMapSize is called; the save-data constructor
    /// reads both sizes from the save.
    /// </summary>
    public int mapSizeWidth { private set; get; }
    public int mapSizeHeight { private set; get; }

    public DungeonMap(MapParts[,] mapPartsList)
    {
        this.mapPartsList = mapPartsList;
        this.mapPathList = new List<MapPath>();
        this.mapFloorList = new List<MapFloor>();
        // Sized from the parts array, so its rows follow GetLength(0) and its columns
        // GetLength(1).
        this.disruptList = new bool[mapPartsList.GetLength(0), mapPartsList.GetLength(1)];
        this.isEnemyRebealed = false;
    }

    public DungeonMap(SaveDataDungeonMap saveDataDungeonMap) {
        this.mapPathList = new List<MapPath>();
        this.mapFloorList = new List<MapFloor>();

        this.mapSizeWidth = saveDataDungeonMap.mapSizeWidth;
        this.mapSizeHeight = saveDataDungeonMap.mapSizeHeight;

        // Rows are the height and columns the width, matching the [y, x] indexing used everywhere
        // else.
        this.mapPartsList = new MapParts[this.mapSizeHeight, this.mapSizeWidth];
        this.disruptList = Utility.Make2DArray(saveDataDungeonMap.disruptList, this.mapSizeHeight,  this.mapSizeWidth);

        // fieldTypeList is flattened row by row: with width 5, index 7 gives x = 7 % 5 = 2 and y =
        // 7 / 5 = 1.
        for (int i = 0; i < saveDataDungeonMap.fieldTypeList.Count; i ++) {
            int x = i % this.mapSizeWidth;
            int y = i / this.mapSizeWidth;

            this.mapPartsList[y, x] = new MapParts(saveDataDungeonMap.fieldTypeList[i], x, y);
        }

        // Each saved path is rebuilt from positions, and both its plain parts and its junction
        // parts are linked back to the new path through SetMapAggregate.
        foreach(var mapPathMaster in saveDataDungeonMap.mapPathList) {
            var mapPath = new MapPath();

            foreach(var position in mapPathMaster.mapPartsPositionList) {
                mapPath.Add(GetMapParts(position));
                GetMapParts(position).SetMapAggregate(mapPath);
            }

            foreach(var position in mapPathMaster.mapPartsJunctionPositionList) {
                mapPath.SetJunction(GetMapParts(position));
                GetMapParts(position).SetMapAggregate(mapPath);
            }

            this.mapPathList.Add(mapPath);
        }

        // Floors are restored the same way as paths, then given their sight list and player sight
        // rect from the saved floor value.
        foreach(var mapFloorMaster in saveDataDungeonMap.mapFloorList) {
            var mapFloor = new MapFloor();

            foreach(var position in mapFloorMaster.mapPartsPositionList) {
                mapFloor.Add(GetMapParts(position));
                GetMapParts(position).SetMapAggregate(mapFloor);
            }

            foreach(var position in mapFloorMaster.mapPartsJunctionPositionList) {
                mapFloor.SetJunction(GetMapParts(position));
                GetMapParts(position).SetMapAggregate(mapFloor);
            }

            mapFloor.SetSightList(this, mapFloorMaster.floor);
            mapFloor.SetPlayerSightRect(mapFloorMaster.floor);

            this.mapFloorList.Add(mapFloor);
        }

        // Vector maps are refreshed only after every path and floor has been created and attached
        // to its parts.
        foreach(var mapPath in this.mapPathList) {
            mapPath.UpdateVectorMap(this);
        }

        foreach(var mapFloor in this.mapFloorList) {
            mapFloor.UpdateVectorMap(this);
        }

        // Vector2.zero marks a missing stair or goal, so a stair or goal saved at (0, 0) is not
        // placed.
        if (saveDataDungeonMap.stair.position != Vector2.zero) {
            this.GetMapParts(saveDataDungeonMap.stair.position).SetOrnament(new Stair());
        }

        if (saveDataDungeonMap.goal.position != Vector2.zero) {
            this.GetMapParts(saveDataDungeonMap.goal.position).SetOrnament(new Goal());
        }

        // Items and traps are placed as ornaments on their saved cells; each trap also gets back
        // its revealed flag and durability.
        foreach(var itemMaster in saveDataDungeonMap.itemList) {
            var item = SaveAndLoader.ConvertSaveDataToItem(itemMaster);

            this.GetMapParts(itemMaster.position).SetOrnament(item);
        }

        foreach(var trapMaster in saveDataDungeonMap.trapList) {
            var trap = new Trap(trapMaster.id);
            trap.SetRevealedFlag(trapMaster.isRevealed);
            trap.SetDurableValue(trapMaster.durableValue);

            this.GetMapParts(trapMaster.position).SetOrnament(trap);
        }

        this.SetSightMap(saveDataDungeonMap.isSightMap);
        this.SetSightItem(saveDataDungeonMap.isSightItem);
        this.SetSightEnemy(saveDataDungeonMap.isSightEnemy);
    }

	/// <summary>
	/// Returns the opposite of IsSpace, so any field type other than Wall_0 counts as a wall.
	/// </summary>
	public bool IsWall(Vector2 position) {
        return !IsSpace(position);
    }

    public bool IsSpace(Vector2 position) {
        return this.GetFieldType(position) == Const.FieldType.Wall_0;
    }

    public void SetMapSize(int mapSizeWidth, int mapSizeHeight) {
        this.mapSizeWidth = mapSizeWidth;
        this.mapSizeHeight = mapSizeHeight;
    }

    /// <summary>
    /// Indexes [y, x]; a position outside the grid throws IndexOutOfRangeException.
    /// </summary>
    public Const.FieldType GetFieldType (int x, int y)
    {
        return mapPartsList[y, x].fieldType;
    }

    /// <summary>
    /// The int casts truncate toward zero, so (2.7, 1.2) reads cell (2, 1).
    /// </summary>
    public Const.FieldType GetFieldType (Vector2 position)
    {
        return GetFieldType ((int)position.x, (int)position.y);
    }

    public Const.FieldType GetFieldType (MapParts mapParts)
    {
        return GetFieldType (mapParts.GetPosition ());
    }

    /// <summary>
    /// Covers x from x to x + width - 1 and y from y to y + height - 1. For example, AddFloor(2, 3,
    /// 4, 2) adds the eight cells with x 2 to 5 and y 3 to 4, links each to the new floor and
    /// registers the floor.
    /// </summary>
    public MapFloor AddFloor(int x, int y, int width, int height) {

        var mapFloor = new MapFloor();

        for (int j = y; j < y + height; j++)
        {
            for (int i = x; i < x + width; i++)
            {
                mapFloor.Add(mapPartsList[j, i]);
                mapPartsList[j, i].SetMapAggregate(mapFloor);
            }
        }

        mapFloorList.Add(mapFloor);

		return mapFloor;
    }

    public void AddPath (Vector2[] positionList)
    {

    }

    /// <summary>
    /// Adds the cells in the given order, truncating each position to ints, links every cell to the
    /// new path and registers it; unlike the save-data rebuild, no junctions are set here.
    /// </summary>
    public MapPath AddPath(List<Vector2> positionList) {

        var mapPath = new MapPath ();

        foreach (Vector2 position in positionList) {

			var mapParts = mapPartsList [(int)position.y, (int)position.x];

            mapPath.Add (mapParts);
            mapParts.SetMapAggregate (mapPath);
        }

        mapPathList.Add (mapPath);
        
		return mapPath;
    }
    
    //指定したフロアをのぞくランダムなフロアを返す
    public MapFloor GetRandomFloor(MapFloor excludeFloor=null)
    {
        if (mapFloorList.Count == 1)
        {
            return mapFloorList[0];
        }

        if (excludeFloor != null)
        {
            MapFloor exceptFloor = null;

            while (exceptFloor == null || exceptFloor == excludeFloor)
            {
                exceptFloor = mapFloorList[UnityEngine.Random.Range(0, mapFloorList.Count)];
            }

            return exceptFloor;
        }
        else
        {
            return mapFloorList[UnityEngine.Random.Range(0, mapFloorList.Count)];
        }
    }

    // player or enemiesのいる位置をのぞく指定したフロアのランダムな位置を返す
    public Vector2 GetRandomSafePositionInFloor (
        Player player,
        List<Enemy> enemies,
        MapFloor excludeFloor = null
    )
    {
        Vector2 position = new Vector2();
        // Each attempt draws a fresh floor as well as a fresh position, and the loop ends on the
        // first cell held by neither the player nor any enemy.
        while(true)
        {
            MapFloor mapFloor = GetRandomFloor(excludeFloor);
            position = mapFloor.GetRandomPosition();
            
            if (player.GetPosition() == position) continue;
            if (enemies.Exists((v) => v.GetPosition() == position)) continue;

            break;
        }
        
        return position;
    }

    /// <summary>
    /// Draws from any floor, with no exclusion, and passes the part type filter on to that floor.
    /// </summary>
    public MapParts GetRandomMapPartsInFloor(
        Const.MapPartsType mapPartsType = Const.MapPartsType.ALL
    ) {
        MapFloor mapFloor = GetRandomFloor();
        var mapParts = mapFloor.GetRandomMapParts(mapPartsType, false);

        return mapParts;
    }

    public Const.OrnamentType GetOrnamentType(int x, int y) {
        return this.mapPartsList[y, x].GetOrnamentType();
    }

    public Const.OrnamentType GetOrnamentType(Vector2 position) {
        return this.GetMapParts(position).GetOrnamentType();
    }

    public Ornament GetOrnament(int x, int y) {
		return mapPartsList [y, x].ornament;
    }

    public Ornament GetOrnament(Vector2 position) {
        return this.GetOrnament((int)position.x, (int)position.y);
    }

	/// <summary>
	/// Scans row by row, so the list comes out in row-major order starting at y = 0.
	/// </summary>
	public List<MapParts> GetMapPartsIncludeOrnament() {
		var mapPartsIncludeOrnamentList = new List<MapParts>();

		for (int y = 0; y < mapPartsList.GetLength(0); y++) {
			for (int x = 0; x < mapPartsList.GetLength(1); x++) {
				if (mapPartsList[y, x].ornament != null) {
					mapPartsIncludeOrnamentList.Add(mapPartsList[y, x]);
				}
			}
		}

		return mapPartsIncludeOrnamentList;
	}

    public MapParts GetMapParts(int x, int y) {
        return mapPartsList [y, x];
    }

    public MapParts GetMapParts (Vector2 position) {
		return GetMapParts ((int)position.x, (int)position.y);
    }

	public MapParts GetNearestNoOrnamentMapParts(
        MapParts mapParts,
        Const.MapPartsType mapPartsType = Const.MapPartsType.ALL,
        bool isSameAggregate = false
    ) {
		// The starting cell is accepted as it is when it is Wall_0 and empty, without the part
		// type or aggregate checks applied to the cells found later.
		if (GetFieldType(mapParts) == Const.FieldType.Wall_0 &&
			mapParts.ornament == null) {

			return mapParts;
		}

		// count is the length of the longest leg of the spiral.
		int count = 5;
        int i = 0;

		Vector2[] directionList = {
			Vector2.left,
			Vector2.down,
			Vector2.right,
			Vector2.up,
		};

		Vector2 direction = Vector2.zero;
		var referencePosition = mapParts;

		// Walks a square spiral of legs: 1 left, 1 down, 2 right, 2 up, 3 left, 3 down, and so on
		// up to 5 left and 5 down, 30 steps in all. Each step moves on from the previous cell.
		// Because i is kept across the loops, the direction turns after every leg, and the first
		// cell passing the checks is returned.
		for (int index = 1; index <= count; index++) {
			for(int j = 0; j < 2; j++) {
				direction = directionList[i];
				for (int i2 = 0; i2 < index; i2++) {
					referencePosition = GetMapParts(referencePosition.GetPosition() + direction);
                    //水と溶岩がセーブされてないので、空を見つけないとセーブできない
					if (GetFieldType(referencePosition) == Const.FieldType.Wall_0 &&
					    referencePosition.ornament == null &&
                        referencePosition.GetMapAggregate().IsSameMapPartsType(referencePosition, mapPartsType)) {

						// With isSameAggregate set, a matching cell that belongs to another floor
						// or path is passed over and the spiral keeps going.
						if (isSameAggregate) {
							if (mapParts.IsSameMapAggregate(referencePosition)) {
								return referencePosition;
							}
						} else {
							return referencePosition;
						}
					}
				}

				i = (i + 1) % directionList.Length;
			}
		}

		// Reached when none of the 30 visited cells qualified.
		return null;
	}

	/// <summary>
	/// Hands out the internal array itself, so writes through it change this map.
	/// </summary>
	public MapParts[,] GetMapPartsList() {
		return mapPartsList;
	}

    /// <summary>
    /// A junction on a floor is matched against path junctions, and one off a floor against floor
    /// junctions, so its partner is looked for in the other kind of aggregate.
    /// </summary>
    public MapParts GetConnectedJunction(MapParts targetJunction) {
		if (targetJunction.InFloor()) {
			return GetConnectedJunction(mapPathList, targetJunction);
		} else {
			return GetConnectedJunction(mapFloorList, targetJunction);
		}
    }

	/// <summary>
	/// Returns the first junction, in list order, that reports Connected with the target, or null
	/// when none does.
	/// </summary>
	public MapParts GetConnectedJunction<T>(List<T> targetMapAggregate, MapParts targetJunction) where T : MapAggregate {
		foreach (var mapAggregate in targetMapAggregate) {
			foreach(var mapParts in mapAggregate.mapPartsJunctionList) {
				if (mapParts.Connected(targetJunction)) {
				  return mapParts;
				}
			}
		}

		return null;
	}

    /// <summary>
    /// Marks each given cell at [y, x]; cells that are already marked stay marked.
    /// </summary>
    public void Disrupt(List<MapParts> mapPartsList)
    {
        foreach (var mapParts in mapPartsList)
        {
            Vector2 position = mapParts.GetPosition();
            this.disruptList[(int)position.y, (int)position.x] = true;
        }
    }

    public void DisruptAll()
    {
        for (int y = 0; y < this.disruptList.GetLength(0); y++)
        {
            for (int x = 0; x < this.disruptList.GetLength(1); x++)
            {
                this.disruptList[y, x] = true;
            }
        }
    }

    /// <summary>
    /// On a floor, the check uses the floor's player sight rect, whose Contains includes its edges.
    /// In a path, the check is whether the target is among the path's sight cells for the player's
    /// position. Each cast relies on InFloor matching the aggregate's actual type.
    /// </summary>
    public bool InPlayerSignt(Vector2 playerPosition, Vector2 targetPosition)
    {
        var playerMapParts = GetMapParts(playerPosition);

        if (playerMapParts.InFloor())
        {
            return ((MapFloor)playerMapParts.GetMapAggregate()).GetPlayerSightRect().Contains(targetPosition);
        }
        else
        {
            return ((MapPath)playerMapParts.GetMapAggregate()).GetSightList(playerPosition, this).Exists(mapParts => mapParts.GetPosition() == targetPosition);
        }
    }

    /// <summary>
    /// The ornamentType check runs first, so IsTransformed is only called on an item.
    /// </summary>
    public bool ExistsTransformItem(Vector2 position) {

        var ornament = GetMapParts(position).ornament;

        return ornament != null && 
			ornament.ornamentType == Const.OrnamentType.Item && 
			(ornament as Item).IsTransformed ();
    }

    public void SetEnemyRebeal() {
        this.isEnemyRebealed = true;
    }

    public bool IsJunction(Vector2 position) {
        var mapParts = this.GetMapParts(position);
        return mapParts.GetMapAggregate().IsJunction(mapParts);
    }

    public bool IsSightMap() {
        return isSightMap;
    }

    public bool IsSightEnemy() {
        return isSightEnemy;
    }

    public bool IsSightItem() {
        return isSightItem;
    }

    public void SetSightMap(bool flag) {
        isSightMap = flag;
    }

    public void SetSightEnemy(bool flag) {
        isSightEnemy = flag;
    }

    public void SetSightItem(bool flag) {
        isSightItem = flag;
    }

    public Item GetItem(Vector2 position) {
        return this.GetOrnament<Item>(position);
    }

    public Trap GetTrap(Vector2 position) {
        return this.GetOrnament<Trap>(position);
    }

    /// <summary>
    /// Matches the exact runtime type, so an ornament whose type is a subclass of T yields null.
    /// </summary>
    public T GetOrnament<T>(Vector2 position) where T: Ornament{
        var ornament = this.GetOrnament(position);

        if (ornament != null && ornament.GetType() == typeof(T)) {
            return ornament as T;
        } else {
            return null;
        }

    }


    public bool ExistsItem(Vector2 position) {
        return this.GetOrnamentType(position) == Const.OrnamentType.Item;
    }

    public bool ExistsTrap(Vector2 position) {
        return this.GetOrnamentType(position) == Const.OrnamentType.Trap;
    }

    /// <summary>
    /// True when an item sits at the position and the stored ornament equals the given item.
    /// </summary>
    public bool IsItem(Vector2 position, Item item) {
        return this.ExistsItem(position) &&
                this.GetOrnament(position) as Item == item;
    }

    /// <summary>
    /// True only for a trap whose master effect type is Foothold.
    /// </summary>
    public bool IsFoothold(Vector2 position) {
        var ornament = this.GetMapParts(position).ornament;

        return ornament != null && 
			ornament.ornamentType == Const.OrnamentType.Trap &&
			(ornament as Trap).master.effect_type == Const.ItemEffectType.Foothold;
    }

    public bool IsGoal(Vector2 position) {
        return this.GetOrnamentType(position) == Const.OrnamentType.Goal;
    }

    // 水の地形か（地形の種類の名前で判定。今の地形は床と壁 Wall_ だけなので水は無い）
    public bool IsWater(Vector2 position) {
        return this.GetFieldType(position).ToString().StartsWith("Water");
    }
}
