/*
 * Builds a random tile dungeon in stages. It places room rectangles in a small continuous plane
 * and pushes them apart until none overlap. It then scales them to tile units, stamps them and the
 * corridors between them into a shared status grid, and converts that grid into wall and floor
 * tile types for a DungeonMap. Generate runs everything inside a retry loop: a stage that breaks
 * its spacing or corridor rules throws or drops a route, and the attempt is rebuilt from fresh
 * random values. The status grid, junction lists, map sizes, padding and polygon angle data are
 * fields, so helpers depend on Generate's call order. Maze dungeons create no rooms and instead
 * carve a random-walk corridor network inside a fixed 32 by 32 area.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every attempt inside Generate rebuilds the per-attempt fields: the status grid
/// generate_status_list (indexed [y, x]), the junction lists, the sizes and the angle data. A new
/// GenerateStatus array holds 0 in every cell, so the whole grid starts as GeneratableFloor.
/// </summary>
public class DungeonMapGenerator
{
    // マップの床判定用リスト
    private GenerateStatus[,] generate_status_list;

    /// <summary>
    /// Room-side cells where an accepted corridor meets a room, gathered by MakePath only after a
    /// route passes all its checks. At the end they mark junction cells in each MapFloor whose
    /// rectangle contains them.
    /// </summary>
    private List<Vector2Int> floorJunctionList;
    /// <summary>
    /// Corridor-side partner cells of the floor junctions, each one step from the room edge along
    /// the route. They are matched against route coordinates when each MapPath is registered.
    /// </summary>
    private List<Vector2Int> pathJunctionList;

    // マップのサイズ設定用変数
    private int mapSizeWidth, mapSizeHeight;
    // 床生成可能範囲設定変数
    private int floorGeneratableRangeWidth, floorGeneratableRangeHeight;
    // 床生成用マージン変数
    private int floor_padding_width, floor_padding_height;

    /// <summary>
    /// Stored in a field because SetRandomPoint reads it from there rather than taking it as a
    /// parameter, to turn off the inner room for Grid layouts.
    /// </summary>
    private Const.DungeonType dungeonType;
    //　頂点を回転して求める際の角の数を表す
    private int angleNum;
    // 図形を回転して求める際の図形の回転開始角度を表す
    private float startRadian;

    // ダンジョンマップを生成する
    public DungeonMap Generate(int loopFloorNumMin, int loopFloorNumMax, int notLoopFloorNumMin, int notLoopFloorNumMax, int floorSizeMin, int floorSizeMax, Const.DungeonType dungeonType = Const.DungeonType.Grid)
    {
        // Must be set before SetRandomPoint runs, since that method reads the field and not the
        // argument.
        this.dungeonType = dungeonType;

        MapParts[,] map_data;
        int[,] weightMap;

        // These lists are declared outside the retry loop so the values of the last attempt are
        // still available after the loop exits.
        List<List<Vector2>> wide_route_list = new List<List<Vector2>>();
        List<List<Vector2>> main_to_out_route_list = new List<List<Vector2>>();
        List<List<Vector2>> outer_route_list = new List<List<Vector2>>();

        List<RefRect> main_rect_list = new List<RefRect>();
        List<RefRect> inner_rect_list = new List<RefRect>();
        List<RefRect> outer_rect_list = new List<RefRect>();
        List<RefRect> inner_floor_list = new List<RefRect>();
        List<RefRect> main_floor_list = new List<RefRect>();
        List<RefRect> outer_floor_list = new List<RefRect>();

        // Counts attempts. It caps retries at 10000 and is logged as the number of regenerations.
        int counter = 0;

        if (dungeonType == Const.DungeonType.Maze)
        {
            // Fixing these gives a Maze attempt one main-floor draw and no extra floors. Because
            // the main vertex list is left empty for Maze below, no room rectangles are produced
            // at all.
            loopFloorNumMin = loopFloorNumMax = 1;
            notLoopFloorNumMin = notLoopFloorNumMax = 0;
            floorSizeMin = floorSizeMax = 48;
        }
        // Each pass is one complete attempt. The loop only leaves through the success checks near
        // the end or the attempt cap.
        while (true)
        {
            MyDebug.Log("------------------");
            counter++;
            // Reset so that GetGridVertexes or GetFigureRotatedVertexes draws a new random start
            // angle. GetFigureRotatedVertexes only sets the angle state while angleNum is 0.
            startRadian = 0f;
            angleNum = 0;

            //　主幹となる外形を生成する
            //主幹の数をランダムで決める
            int main_floor_num = Random.Range(loopFloorNumMin, loopFloorNumMax + 1);
            int notLoopFloorNum = Random.Range(notLoopFloorNumMin, notLoopFloorNumMax + 1);

            List<Vector2> main_floor_vertexes;
            //　グリッドタイプの時
            if (dungeonType == Const.DungeonType.Grid)
            {
                // Grid vertices sit near ±1 on each axis in row-major order, which
                // GenerateGridPath relies on when it links neighbours by index.
                main_floor_vertexes = GetGridVertexes(main_floor_num);
            }
            else if (dungeonType == Const.DungeonType.Maze)
            {
                // No main vertices, so Maze attempts have no rooms and GenerateMaze alone supplies
                // the corridors.
                main_floor_vertexes = new List<Vector2>();
            }
            else
            {
                //　補助なしの場合はサークルで生成される
                main_floor_vertexes = GetFigureRotatedVertexes(main_floor_num);
            }

            //　主幹でないところを生成
            //内側の十字の床を求める
            List<Vector2> inner_floor_vertexes = new List<Vector2>();
            //外側の後ろの床を求める
            List<Vector2> outer_floor_vertexes = new List<Vector2>();
            // Fresh route and junction lists for every attempt, so nothing from a rejected attempt
            // leaks into the next.
            wide_route_list = new List<List<Vector2>>();
            main_to_out_route_list = new List<List<Vector2>>();
            outer_route_list = new List<List<Vector2>>();
            floorJunctionList = new List<Vector2Int>();
            pathJunctionList = new List<Vector2Int>();

            //　幾何的な箱の位置と大きさ
            main_rect_list = new List<RefRect>();
            inner_rect_list = new List<RefRect>();
            outer_rect_list = new List<RefRect>();
            inner_floor_list = new List<RefRect>();
            main_floor_list = new List<RefRect>();
            outer_floor_list = new List<RefRect>();
            //　外側の部分をランダムの角度で生成させる

            SetRandomPoint(main_floor_vertexes, inner_floor_vertexes, outer_floor_vertexes, notLoopFloorNum);

            //　部屋の幾何情報を作成
            foreach (Vector2 vertex in main_floor_vertexes)
            {
                // Each box is centred on its vertex with sides of (n+2)*0.2 for a random n between
                // floorSizeMin and floorSizeMax.
                main_rect_list.Add(MakeGeometicFloor(floorSizeMin, floorSizeMax, vertex));
            }
            foreach (Vector2 inner_floor in inner_floor_vertexes)
            {
                inner_rect_list.Add(MakeGeometicFloor(floorSizeMin, floorSizeMax, inner_floor));
            }
            foreach (Vector2 outer_floor in outer_floor_vertexes)
            {
                outer_rect_list.Add(MakeGeometicFloor(floorSizeMin, floorSizeMax, outer_floor));
            }

            //　それぞれが接触しないように拡大する
            try
            {
                // Grid scales centres proportionally about the origin, which keeps rows and
                // columns aligned. The other types push each box outward by a fixed step.
                if (dungeonType == Const.DungeonType.Grid)
                {
                    ScalingGeometicFloor(main_rect_list, inner_rect_list, outer_rect_list, ScaleGridFloor);
                }
                else
                {
                    ScalingGeometicFloor(main_rect_list, inner_rect_list, outer_rect_list, ScaleFloor);
                }
            }
            catch (System.Exception)
            {
                // ScalingGeometicFloor throws once it needs 100 push steps. The attempt is
                // abandoned and the loop restarts with new random rooms.
                continue;
            }

            //　部屋の幾何情報から部屋情報に変換
            foreach (RefRect rect in main_rect_list)
            {
                // Converted in list order, so main_floor_list[i] still matches
                // main_floor_vertexes[i] for the nearest-vertex lookup below.
                main_floor_list.Add(MakeFloorByGeometicFloor(rect));
            }
            foreach (RefRect rect in inner_rect_list)
            {
                inner_floor_list.Add(MakeFloorByGeometicFloor(rect));
            }
            foreach (RefRect rect in outer_rect_list)
            {
                outer_floor_list.Add(MakeFloorByGeometicFloor(rect));
            }

            //　例外発生
            foreach (RefRect rect in main_rect_list.Concat(inner_rect_list).Concat(outer_rect_list))
            {
                // Only logs far-out boxes; the attempt carries on regardless.
                if (Mathf.Abs(rect.x) >= 200 || Mathf.Abs(rect.y) >= 200)
                {
                    MyDebug.LogError("異常");
                }
            }

            //床が生成可能な範囲を決める
            RefRect map_size_rect = GetMapFloorRect(main_floor_list, outer_floor_list);
            if (dungeonType == Const.DungeonType.Maze)
            {
                // Maze ignores the empty bounding box and uses a fixed 32 by 32 area, matching the
                // GenerateMaze(32, 32) call below.
                map_size_rect = new RefRect(0, 0, 32, 32);
            }
            floorGeneratableRangeWidth = (int)map_size_rect.width;
            floorGeneratableRangeHeight = (int)map_size_rect.height;

            // The 18 extra cells give a padding of 9 on each side. The unchecked neighbour lookups
            // in MakePath depend on this margin. For example, a range of 40 by 30 gives a 58 by 48
            // map.
            mapSizeWidth = floorGeneratableRangeWidth + 18;
            mapSizeHeight = floorGeneratableRangeHeight + 18;

            floor_padding_width = ((mapSizeWidth - floorGeneratableRangeWidth) / 2);
            floor_padding_height = ((mapSizeHeight - floorGeneratableRangeHeight) / 2);

            // The grid must exist before rooms are stamped, before MakePath runs and before
            // GenerateMaze writes its corridor into it.
            this.generate_status_list = new GenerateStatus[mapSizeHeight, mapSizeWidth];
            // Moves every floor in place so the bounding box's minimum corner lands at (padding,
            // padding). A floor at x -23 with a box starting at -30 moves to -23 + 30 + 9 = 16.
            AdjustFloorSizeToMap(main_floor_list.Concat(inner_floor_list.Concat(outer_floor_list)).ToList(), map_size_rect);

            foreach (RefRect map_rect in main_floor_list.Concat(inner_floor_list.Concat(outer_floor_list)))
            {
                try
                {
                    // A floor that indexes outside the grid throws. That stops only its own
                    // stamping, not the attempt.
                    UpdateGenerateFloorStatus(map_rect);
                }
                catch (System.Exception)
                {

                }
            }

            //　ルートの作成
            //　外周の部屋との距離がわからないので、配列に入れて短い順で作ってやる
            for (int i = 0; i < outer_floor_list.Count; i++)
            {
                try
                {
                    int index = GetNearestVertexIndex(outer_floor_vertexes[i], main_floor_vertexes);
                    // All rooms are already stamped at this point, so MakePath sees each room's
                    // surrounding rings when it judges the route.
                    List<Vector2> outer_route = MakePath(outer_floor_list[i], main_floor_list[index],false);
                    outer_route_list.Add(outer_route);
                }
                catch (System.Exception)
                {

                }
            }

            //　主幹の部屋内で配置できる床だけを抜き出す;
            List<RefRect> main_floor_list_cut = new List<RefRect>();
            // Skips the first and last main floors. With two or fewer main floors the list is
            // empty, the index lookup throws, and the inner floor gets no route.
            for (int i = 1; i < main_floor_list.Count - 1; i++)
            {
                main_floor_list_cut.Add(main_floor_list[i]);
            }
            for (int i = 0; i < inner_floor_list.Count; i++)
            {
                //　十字部屋になる予定のルートを求める

                //　主幹の部屋の側面、もしくは旗の部屋の側面
                try
                {
                    // An inner floor gets one or two routes to different middle main floors. If
                    // the second draw repeats the first index, only one route is made.
                    int index = Random.Range(0, main_floor_list_cut.Count);
                    int index2 = -1;
                    //　7割の確率で2ルートになるように
                    if (Utility.Probability(0.7f))
                    {
                        index2 = Random.Range(0, main_floor_list_cut.Count);
                    }
                    List<Vector2> wide_route = MakePath(inner_floor_list[i], main_floor_list_cut[index],false);
                    main_to_out_route_list.Add(wide_route);
                    if (index2 != -1 && (index2 != index))
                    {
                        wide_route = MakePath(inner_floor_list[i], main_floor_list_cut[index2],false);
                        main_to_out_route_list.Add(wide_route);
                    }
                }
                catch (System.Exception)
                {

                }
            }

            //ルートを結ぶ  
            if (dungeonType == Const.DungeonType.Grid)
            {
                try
                {
                    // One rejected grid link throws out of GenerateGridPath, so none of its routes
                    // are kept and wide_route_list stays empty for this attempt.
                    wide_route_list = GenerateGridPath(main_floor_list);
                }
                catch
                {
                }
            }
            else if (dungeonType == Const.DungeonType.Maze)
            {
                // Returns a single route holding every maze cell, and also stamps those cells as
                // Path.
                wide_route_list = GenerateMaze(32, 32);
            }
            else
            {
                // Consecutive main floors are linked, and the modulo joins the last one back to
                // the first. With 5 floors, Loop makes 0-1, 1-2, 2-3, 3-4 and 4-0, while NotLoop
                // stops after 3-4.
                int limit = main_floor_list.Count;
                if (dungeonType == Const.DungeonType.NotLoop)
                {
                    limit = main_floor_list.Count - 1;
                }
                for (int i = 0; i < limit; i++)
                {
                    try
                    {
                        List<Vector2> wide_route = MakePath(main_floor_list[i], main_floor_list[(i + 1) % main_floor_list.Count], false);
                        wide_route_list.Add(wide_route);
                    }
                    catch (System.Exception)
                    {

                    }
                }
            }
            //　失敗したら再度やり直し
            if (outer_route_list.Count >= outer_rect_list.Count && main_to_out_route_list.Count >= inner_rect_list.Count)
            {
                if (dungeonType == Const.DungeonType.Loop)
                {
                    if (wide_route_list.Count == main_rect_list.Count)
                        break;
                }
                else if (dungeonType == Const.DungeonType.NotLoop)
                {
                    if (wide_route_list.Count == main_rect_list.Count - 1)
                        break;
                }
                else if (dungeonType == Const.DungeonType.Grid)
                {
                    if (wide_route_list.Count >= main_rect_list.Count - 1)
                        break;
                }
                else
                {
                    break;
                }
            }

            // After 10000 attempts the loop exits with whatever state the last attempt left, even
            // if it failed its checks.
            if (counter >= 10000)
            {
                MyDebug.Log("[generate]counter is too large. counter:" + counter);
                break;
            }
        }
        MyDebug.Log("regenerate num:" + (counter - 1));
        //　生成できた場合

        //　床判定リストをタイプ判定の配列に変える
        map_data = new MapParts[mapSizeHeight, mapSizeWidth];
        weightMap = new int[mapSizeHeight, mapSizeWidth];
        for (int y = 0; y < map_data.GetLength(0); y++)
        {
            for (int x = 0; x < map_data.GetLength(1); x++)
            {
                if (generate_status_list[y, x] == GenerateStatus.Floor)
                {
                    map_data[y, x] = new MapParts(Const.FieldType.Wall_0, x, y);
                    SetWeight(x, y, weightMap);
                }
                else if (generate_status_list[y, x] == GenerateStatus.Path)
                {
                    map_data[y, x] = new MapParts(Const.FieldType.Wall_0, x, y);
                    SetWeight(x, y, weightMap);
                }
                else
                {
                    map_data[y, x] = new MapParts(Const.FieldType.Wall_123456789, x, y);
                }
            }
        }

        // A second pass is needed because a cell's weight is complete only after all its
        // neighbours were visited. Non-open cells with weight 0 keep Wall_123456789.
        for (int y = 0; y < map_data.GetLength(0); y++)
        {
            for (int x = 0; x < map_data.GetLength(1); x++)
            {
                if (map_data[y, x].fieldType != Const.FieldType.Wall_0)
                {
                    if (weightMap[y, x] != 0)
                    {
                        map_data[y, x].fieldType = getFieldType(weightMap[y, x]);
                    }
                }
            }
        }

        //　データとして、フィールドを変換する
        //ダンジョンマップを生成する
        DungeonMap dungeon_map = new DungeonMap(map_data);

        //　通路のみの配列と、広間と通路の配列を足した配列
        List<List<Vector2>> root_list = wide_route_list.ConvertAll(v => v);
        foreach (List<Vector2> main_out_list in main_to_out_route_list)
        {
            root_list.Add(main_out_list);
        }
        foreach (List<Vector2> route in outer_route_list)
        {
            root_list.Add(route);
        }
        // One route that fails to register stops the remaining routes from being added. The error
        // and every route are logged.
        try
        {
            foreach (List<Vector2> route in root_list)
            {
                MapPath map_path = dungeon_map.AddPath(route);
                //　分岐点を作成
                foreach (Vector2 vertex in route)
                {
                    foreach (Vector2Int junction in pathJunctionList)
                    {
                        // Route vertices are floats, so they are truncated before being compared
                        // with the integer junction cells recorded by MakePath.
                        if ((int)vertex.x == junction.x && (int)vertex.y == junction.y)
                        {
                            map_path.SetJunction(map_path.GetMapParts(vertex));
                        }
                    }
                }
                // Called only after the junction cells are set, so the vector map is built with
                // them in place.
                map_path.UpdateVectorMap(dungeon_map);
            }
        }
        catch (System.Exception)
        {
            MyDebug.LogError("パスがおかしい");
            foreach (List<Vector2> route in root_list)
            {
                MyDebug.Log("パス" + route);
            }
        }

        // Floors are registered after all paths, in main, inner, outer order.
        foreach (RefRect map_floor in main_floor_list.Concat(inner_floor_list).ToList().Concat(outer_floor_list).ToList())
        {
            MapFloor dungeon_map_floor = dungeon_map.AddFloor((int)map_floor.x, (int)map_floor.y, (int)map_floor.width, (int)map_floor.height);
            // 分岐点を作成
            foreach (var junction in this.floorJunctionList)
            {
                // 床の中のJuctionならJunctionにする
                if (map_floor.Contains(new Vector2(junction.x, junction.y)))
                {
                    // Floor junctions were recorded on room cells, so only the floor whose
                    // rectangle contains one marks it.
                    dungeon_map_floor.SetJunction(dungeon_map_floor.GetMapParts(new Vector2(junction.x, junction.y)));
                }
            }

            dungeon_map_floor.UpdateVectorMap(dungeon_map);
            dungeon_map_floor.SetSightList(dungeon_map, map_floor.ToRect());
            dungeon_map_floor.SetPlayerSightRect(map_floor.ToRect());
        }
        // The size reported includes the padding on both sides, not just the floor range.
        dungeon_map.SetMapSize(mapSizeWidth, mapSizeHeight);

        return dungeon_map;
    }

    // 入力された床が占める最小の範囲を返す
    private RefRect GetMapFloorRect(List<RefRect> main_floor_list, List<RefRect> outer_floor_list)
    {
        // Takes the minimum corner and maximum far edge over all rooms. For (0,0,10,5) and
        // (20,-4,6,6) the result is (0,-4,26,10). For Maze both lists are empty, and Generate
        // replaces the result.
        IEnumerable<RefRect> floor_list = main_floor_list.Concat(outer_floor_list);
        Vector2 rect_start = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 rect_end = new Vector2(float.MinValue, float.MinValue);
        foreach (RefRect rect in floor_list)
        {
            rect_start.x = Mathf.Min(rect_start.x, rect.x);
            rect_start.y = Mathf.Min(rect_start.y, rect.y);
            rect_end.x = Mathf.Max(rect_end.x, rect.x + rect.width);
            rect_end.y = Mathf.Max(rect_end.y, rect.y + rect.height);
        }
        return new RefRect(rect_start.x, rect_start.y, rect_end.x - rect_start.x, rect_end.y - rect_start.y);
    }

    /// <summary>
    /// Changes the shared RefRect objects in place, so the floor lists see the shift. It needs
    /// floor_padding_width and floor_padding_height set beforehand.
    /// </summary>
    private void AdjustFloorSizeToMap(List<RefRect> rects, RefRect map_rect)
    {
        foreach (RefRect rect in rects)
        {
            rect.x = rect.x - map_rect.x + floor_padding_width;
            rect.y = rect.y - map_rect.y + floor_padding_height;
        }
    }

    /// <summary>
    /// Grows one corridor network on a width by height grid. It first walks from (0,0) in straight
    /// runs, then repeatedly branches from a path cell whose neighbour is free on three sides,
    /// until no branch point is left. Finally it shifts the cells into map coordinates.
    /// </summary>
    private List<List<Vector2>> GenerateMaze(int width, int height)
    {
        List<List<Vector2>> routes = new List<List<Vector2>>();
        List<Vector2> path = new List<Vector2>();
        // true marks a cell still free; SetMazeCheck clears it once the cell or its surroundings
        // are used.
        bool[,] isNotVisited = new bool[height, width];
        Vector2 padding = new Vector2(floor_padding_width, floor_padding_height);
        Vector2 direction = Vector2.zero;

        int tryCount;
        for (int i = 0; i < isNotVisited.GetLength(0); i++)
        {
            for (int j = 0; j < isNotVisited.GetLength(1); j++)
            {
                isNotVisited[i, j] = true;
            }
        }

        tryCount = 0;
        // The path list is added before it is filled. The returned route is that same list object,
        // so it ends up holding every carved cell.
        routes.Add(path);
        do
        {
            int moveCount = 0;
            // The first call returns (0,0). Later calls choose a branch point, or (-1,-1) once
            // none exists, which ends the outer loop.
            Vector2 currentPos = GetMazeNextStartPos(isNotVisited, path, tryCount == 0);
            if (currentPos == new Vector2(-1, -1))
            {
                break;
            }
            SetMazeCheck(currentPos, isNotVisited);
            path.Add(currentPos);
            do
            {
                // Each turn picks a random direction whose next cells, diagonals and the cell two
                // steps ahead are free. It returns (-1,-1) when boxed in, which ends this walk.
                direction = GetMazeDirection(currentPos, direction, isNotVisited);
                if (direction == new Vector2(-1, -1))
                {
                    break;
                }
                // Each straight run is 3 to 6 cells long, since the integer upper bound is
                // exclusive. It stops early when IsMazeMovable refuses the next step.
                int distance = Random.Range(3, 7);
                Vector2 start = currentPos;
                for (int i = 0; i < distance; i++)
                {
                    if (!IsMazeMovable(currentPos + direction, direction, isNotVisited))
                    {
                        break;
                    }
                    currentPos += direction;
                    SetMazeCheck(currentPos, isNotVisited);
                    path.Add(currentPos);
                    // Blocks the four neighbours of the run's start, which keeps later walks from
                    // passing right beside the turning cell.
                    SetMazeCheck(start + Vector2.up, isNotVisited);
                    SetMazeCheck(start + Vector2.down, isNotVisited);
                    SetMazeCheck(start + Vector2.left, isNotVisited);
                    SetMazeCheck(start + Vector2.right, isNotVisited);
                }
                moveCount++;
                // Both counters cap their loops at 1000 so a faulty state cannot spin forever.
                if (moveCount >= 1000)
                {
                    MyDebug.LogError("おかしいmove");
                    break;
                }
            }
            while (true);
            tryCount++;
            if (tryCount >= 1000)
            {
                MyDebug.LogError("おかしい迷路");
                break;
            }
        }
        while (true);

        for (int i = 0; i < path.Count; i++)
        {
            // Adds the padding to move maze coordinates into map coordinates, so cell (0,0)
            // becomes (9,9), then stamps it as Path in the status grid.
            path[i] += padding;
            Vector2 pos = path[i];
            this.generate_status_list[(int)pos.y, (int)pos.x] = GenerateStatus.Path;
        }

        return routes;
    }

    private void SetMazeCheck(Vector2 pos, bool[,] checkList)
    {
        // Unity's Rect.Contains treats the max edge as outside. With a size of length minus 1,
        // only indices 0 through length minus 2 count as inside, so for 32 that is 0 through 30.
        Rect rect = new Rect(0, 0, checkList.GetLength(0) - 1, checkList.GetLength(1) - 1);
        if (rect.Contains(pos))
        {
            checkList[(int)pos.y, (int)pos.x] = false;
        }
    }

    private bool IsMazeMovable(Vector2 currentPos, Vector2 direction, bool[,] checkList)
    {
        Rect rect = new Rect(0, 0, checkList.GetLength(0) - 1, checkList.GetLength(1) - 1);
        // The step target must lie inside and be free. The cell beyond it must be free or outside,
        // which leaves at least one blocked cell between separate corridors.
        bool b1 = rect.Contains(currentPos) && checkList[(int)currentPos.y, (int)currentPos.x];
        Vector2 pos = currentPos + direction;
        bool b2 = (rect.Contains(pos) && checkList[(int)pos.y, (int)pos.x]) || !rect.Contains(pos);
        return b1 && b2;
    }

    private Vector2 GetMazeDirection(Vector2 currentPos, Vector2 direction, bool[,] checkList)
    {
        int x = (int)currentPos.x;
        int y = (int)currentPos.y;
        List<Vector2> directionList = new List<Vector2>();
        Rect rect = new Rect(0, 0, checkList.GetLength(0) - 1, checkList.GetLength(1) - 1);
        // Each of b1 to b4 requires the adjacent cell to be inside and free, its two side
        // diagonals to be free when inside, and the cell two steps away to be free when inside.
        bool b1 = rect.Contains(new Vector2(x - 1, y)) && checkList[y, x - 1];
        if (b1 && rect.Contains(new Vector2(x - 1, y + 1)))
        {
            b1 = checkList[y + 1, x - 1];
        }

        if (b1 && rect.Contains(new Vector2(x - 1, y - 1)))
        {
            b1 = checkList[y - 1, x - 1];
        }
        bool b2 = rect.Contains(new Vector2(x + 1, y)) && checkList[y, x + 1];
        if (b2 && rect.Contains(new Vector2(x + 1, y + 1)))
        {
            b2 = checkList[y + 1, x + 1];
        }
        if (b2 && rect.Contains(new Vector2(x + 1, y - 1)))
        {
            b2 = checkList[y - 1, x + 1];
        }
        bool b3 = rect.Contains(new Vector2(x, y - 1)) && checkList[y - 1, x];
        if (b3 && rect.Contains(new Vector2(x + 1, y - 1)))
        {
            b3 = checkList[y - 1, x + 1];
        }
        if (b3 && rect.Contains(new Vector2(x - 1, y - 1)))
        {
            b3 = checkList[y - 1, x - 1];
        }
        bool b4 = rect.Contains(new Vector2(x, y + 1)) && checkList[y + 1, x];
        if (b4 && rect.Contains(new Vector2(x + 1, y + 1)))
        {
            b4 = checkList[y + 1, x + 1];
        }
        if (b4 && rect.Contains(new Vector2(x - 1, y + 1)))
        {
            b4 = checkList[y + 1, x - 1];
        }
        if (b1 && rect.Contains(new Vector2(x - 2, y)))
        {
            b1 = checkList[y, x - 2];
        }
        if (b2 && rect.Contains(new Vector2(x + 2, y)))
        {
            b2 = checkList[y, x + 2];
        }
        if (b3 && rect.Contains(new Vector2(x, y - 2)))
        {
            b3 = checkList[y - 2, x];
        }
        if (b4 && rect.Contains(new Vector2(x, y + 2)))
        {
            b4 = checkList[y + 2, x];
        }
        if (b1)
        {
            directionList.Add(Vector2.left);
        }
        if (b2)
        {
            directionList.Add(Vector2.right);
        }
        if (b3)
        {
            // Vector2.down is (0,-1), matching b3's check of row y-1, so the direction vectors and
            // array rows agree.
            directionList.Add(Vector2.down);
        }
        if (b4)
        {
            directionList.Add(Vector2.up);
        }
        if (directionList.Count >= 1)
        {
            return GetMazeRandomDirection(directionList.ToArray());
        }
        return new Vector2(-1, -1);
    }

    private Vector2 GetMazeRandomDirection(params Vector2[] directions)
    {
        // Uniform pick; the caller only passes non-empty arrays.
        return directions[Random.Range(0, directions.Length)];
    }

    private Vector2 GetMazeNextStartPos(bool[,] checkList, List<Vector2> pathes, bool isInit)
    {
        Rect checkListRect = new Rect(0, 0, checkList.GetLength(0) - 1, checkList.GetLength(1) - 1);
        // This method works from the path list rather than the visited array. Each Contains call
        // scans the whole list, so the cost grows quadratically with the path length.
        List<Vector2> directionList = new List<Vector2> { Vector2.up, Vector2.down, Vector2.left, Vector2.right };

        if (isInit)
        {
            return new Vector2(0, 0);
        }

        // Keeps path cells with at least one direction whose neighbour is not on the path and
        // whose left, right and straight-ahead cells beyond it are off the path or outside the
        // area.
        List<Vector2> nextList = pathes.FindAll(v =>
        {
            foreach (var direction in directionList)
            {
                Vector2 left = GetMazeRelationalDirectionLeft(direction);
                Vector2 right = GetMazeRelationalDirectionRight(direction);
                bool b1 = false, b2 = false, b3 = false;

                if (checkListRect.Contains(v + direction) && !pathes.Contains(v + direction))
                {
                    if (checkListRect.Contains(v + direction + left))
                    {
                        if (!pathes.Contains(v + direction + left))
                        {
                            b1 = true;
                        }
                    }
                    else
                    {
                        b1 = true;
                    }

                    if (checkListRect.Contains(v + direction + right))
                    {
                        if (!pathes.Contains(v + direction + right))
                        {
                            b2 = true;
                        }
                    }
                    else
                    {
                        b2 = true;
                    }

                    if (checkListRect.Contains(v + direction + direction))
                    {
                        if (!pathes.Contains(v + direction + direction))
                        {
                            b3 = true;
                        }
                    }
                    else
                    {
                        b3 = true;
                    }

                    if (b1 && b2 && b3)
                    {
                        return true;
                    }
                }
            }

            return false;
        });
        if (nextList.Count >= 1)
        {
            // Picks a qualifying cell, then repeats the same test on its four directions to
            // collect the free neighbours. At least one must qualify, since the cell passed that
            // test above.
            Vector2 pos = nextList[Random.Range(0, nextList.Count)];
            List<Vector2> nexts = new List<Vector2>();

            foreach (var direction in directionList)
            {
                Vector2 left = GetMazeRelationalDirectionLeft(direction);
                Vector2 right = GetMazeRelationalDirectionRight(direction);
                bool b1 = false, b2 = false, b3 = false;

                if (checkListRect.Contains(pos + direction) && !pathes.Contains(pos + direction))
                {
                    if (checkListRect.Contains(pos + direction + left))
                    {
                        if (!pathes.Contains(pos + direction + left))
                        {
                            b1 = true;
                        }
                    }
                    else
                    {
                        b1 = true;
                    }

                    if (checkListRect.Contains(pos + direction + right))
                    {
                        if (!pathes.Contains(pos + direction + right))
                        {
                            b2 = true;
                        }
                    }
                    else
                    {
                        b2 = true;
                    }

                    if (checkListRect.Contains(pos + direction + direction))
                    {
                        if (!pathes.Contains(pos + direction + direction))
                        {
                            b3 = true;
                        }
                    }
                    else
                    {
                        b3 = true;
                    }

                    if (b1 && b2 && b3)
                    {
                        nexts.Add(pos + direction);
                    }
                }
            }

            return nexts[Random.Range(0, nexts.Count)];
        }
        return new Vector2(-1, -1);
    }

    private Vector2 GetMazeRelationalDirectionLeft(Vector2 main)
    {
        // Turns a unit direction 90 degrees: left gives up and up gives right. Any other input
        // returns the zero vector.
        Vector2 direction = new Vector2();

        if (main == Vector2.left)
        {
            return Vector2.up;
        }
        else if (main == Vector2.right)
        {
            return Vector2.down;
        }
        else if (main == Vector2.up)
        {
            return Vector2.right;
        }
        else if (main == Vector2.down)
        {
            return Vector2.left;
        }

        return direction;
    }

    private Vector2 GetMazeRelationalDirectionRight(Vector2 main)
    {
        // Opposite turn to the left helper: left gives down and up gives left. Any other input
        // returns the zero vector.
        Vector2 direction = new Vector2();

        if (main == Vector2.left)
        {
            return Vector2.down;
        }
        else if (main == Vector2.right)
        {
            return Vector2.up;
        }
        else if (main == Vector2.up)
        {
            return Vector2.left;
        }
        else if (main == Vector2.down)
        {
            return Vector2.right;
        }

        return direction;
    }

    // Grid形の床を生成する
    private List<List<Vector2>> GenerateGridPath(List<RefRect> rects)
    {
        // Links each grid room to its right and lower neighbours. It expects row-major order from
        // GetGridVertexes, which only yields these counts or none.
        List<List<Vector2>> routes = new List<List<Vector2>>();
        int cols = 0;
        int rows = 0;

        // 4分割、6分割、9分割を前提
        switch (rects.Count)
        {
            case 4:
                cols = 2;
                rows = 2;
                break;
            case 6:
                cols = 2;
                rows = 3;
                break;
            case 9:
                cols = 3;
                rows = 3;
                break;
        }

        foreach (RefRect rect in rects)
        {
            int floor_index = rects.IndexOf(rect);
            // IndexOf recovers each room's row-major index for the neighbour lookup.
            foreach (int target_index in GetConnectableGridPath(floor_index, cols, rows))
            {
                // A MakePath rejection throws out of this method, so the caller loses every grid
                // route of the attempt.
                routes.Add(this.MakePath(rect, rects[target_index]));
            }
        }
        return routes;
    }

    //Gridタイプで繋ぐインデックスを返す
    private List<int> GetConnectableGridPath(int index, int col, int row)
    {
        List<int> connectable_floor = new List<int>();
        // Indices are row-major. In a 3 by 3 grid, index 4 links to 5 and 7, index 2 links only
        // down to 5, and index 8 links to nothing. That gives 12 links for 9 rooms, 7 for 6 and 4
        // for 4.
        if ((index + 1) % col != 0)
        {
            //端じゃなければ右が通路対象
            connectable_floor.Add(index + 1);
        }
        if (index / col + 1 < row)
        {
            //下段じゃなければ下が通路対象
            connectable_floor.Add(index + col);
        }

        return connectable_floor;
    }
    // マップ上の座標をFigure上の座標に変換
    private Vector2 ConvertMapToFigurePosition(Vector2 mapPosition)
    {
        // Maps a map coordinate into the -1 to 1 figure range. With padding 9 and a range of 40, x
        // 11 gives 2*20/40-1 = 0.
        Vector2 position = new Vector2(2 * (mapPosition.x + floor_padding_width) / floorGeneratableRangeWidth - 1, 2 * (mapPosition.y + floor_padding_height) / floorGeneratableRangeHeight - 1);
        MyDebug.LogWarning($"convertMapToFigurePosition : {mapPosition} to {position}");
        return position;
    }

    // targetVertexに一番近い点のindexを返す
    private int GetNearestVertexIndex(Vector2 targetVertex, List<Vector2> vertexes)
    {
        // Linear scan for the smallest distance. Ties keep the earlier index, and an empty list
        // returns 0.
        float minLength = float.MaxValue;
        int index = 0;
        for (int i = 0; i < vertexes.Count; i++)
        {
            Vector2 vertex = vertexes[i];
            float length = (targetVertex - vertex).magnitude;
            if (length < minLength)
            {
                minLength = length;
                index = i;
            }
        }
        return index;
    }

    // vertexListの点から遠すぎず近すぎない点を探す
    private Vector2 GetSafeVertex(List<Vector2> vertexList)
    {
        // Tries up to 100 random points in the square from -1 to 1 and accepts the first one
        // farther than 0.4 from every listed point. It returns (-1,-1) if none qualifies.
        int retryLimit = 100;
        Vector2 safeVertex = new Vector2(-1, -1);
        for (int i = 0; i < retryLimit; i++)
        {
            Vector2 tmp = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            if (vertexList.All(v => ((v - tmp).magnitude > 0.4f)))
            {
                safeVertex = tmp;
                break;
            }
        }
        MyDebug.Log("GetSafeVertex : " + safeVertex);
        return safeVertex;
    }

    // 幾何的な箱を床に変換する
    private RefRect MakeFloorByGeometicFloor(RefRect rect)
    {
        float scale = 5f;
        // Scales by 5 and trims one tile off each side. A box built from size n is (n+2)*0.2 wide,
        // so this gives about n+2-2 = n tiles, with (int) truncating toward zero.
        return new RefRect((int)(rect.x * scale + 1), (int)(rect.y * scale + 1), (int)(rect.width * scale - 2), (int)(rect.height * scale - 2));
    }

    // refRectの中心点を求める
    private Vector2 GetRefRectCenter(RefRect rect)
    {
        return new Vector2(rect.x + rect.width / 2, rect.y + rect.height / 2);
    }

    // 幾何箱たちが重ならないようにscaleNumで等分に等速で拡大していく
    // 拡大する方法はscaleFloorAction
    private void ScalingGeometicFloor(List<RefRect> mainRefRects, List<RefRect> innerRefRects, List<RefRect> outerRefRects, UnityEngine.Events.UnityAction<List<RefRect>, float> scaleFloorAction = null)
    {
        // The 0.2 step is applied to whole groups. loopCount is shared by the outer check and
        // every inner overlap loop, so the 100-step limit covers all pushes of one call together.
        List<List<RefRect>> refRects = new List<List<RefRect>> { innerRefRects, mainRefRects, outerRefRects };
        int loopCount = 0;
        int loopLimit = 100;
        float scaleNum = 0.2f;

        if (scaleFloorAction == null)
        {
            scaleFloorAction = ScaleFloor;
        }

        while (ShouldScaling(innerRefRects, mainRefRects, outerRefRects))
        {
            loopCount++;
            if (loopCount >= loopLimit)
            {
                MyDebug.LogWarning("スケールしすぎ");
                throw new System.Exception();
            }

            for (int i = 0; i < refRects.Count; i++)
            {
                List<RefRect> rects1 = refRects[i];
                for (int j = 0; j < refRects.Count; j++)
                {
                    List<RefRect> rects2 = refRects[j];
                    // An overlap involving the outer group moves only outer rooms. One involving
                    // main moves main and outer together, so outer rooms stay beyond the main
                    // ring. Only inner-inner overlaps move all three groups.
                    if (rects1 == outerRefRects || rects2 == outerRefRects)
                    {
                        while (IsOverlaps(rects1, rects2))
                        {
                            loopCount++;
                            if (loopCount >= loopLimit)
                            {
                                MyDebug.LogWarning("outerスケールしすぎ");
                                throw new System.Exception();
                            }
                            scaleFloorAction(outerRefRects, scaleNum);
                        }
                    }
                    else if (rects1 == mainRefRects || rects2 == mainRefRects)
                    {
                        while (IsOverlaps(rects1, rects2))
                        {
                            loopCount++;
                            if (loopCount >= loopLimit)
                            {
                                MyDebug.LogWarning("mainスケールしすぎ");
                                throw new System.Exception();
                            }
                            scaleFloorAction(mainRefRects, scaleNum);
                            scaleFloorAction(outerRefRects, scaleNum);
                        }
                    }
                    else if (rects1 == innerRefRects || rects2 == innerRefRects)
                    {
                        while (IsOverlaps(rects1, rects2))
                        {
                            loopCount++;
                            if (loopCount >= loopLimit)
                            {
                                MyDebug.LogWarning("innerスケールしすぎ");
                                throw new System.Exception();
                            }
                            scaleFloorAction(innerRefRects, scaleNum);
                            scaleFloorAction(mainRefRects, scaleNum);
                            scaleFloorAction(outerRefRects, scaleNum);
                        }
                    }
                }
            }
        }

        // One extra push after all overlaps are gone, so main and outer rooms keep a gap instead
        // of just touching.
        scaleFloorAction(mainRefRects, 0.2f);
        scaleFloorAction(outerRefRects, 0.2f);
    }

    // Grid用のScale方法
    private void ScaleGridFloor(List<RefRect> rects, float scaleNum)
    {
        for (int i = 0; i < rects.Count; i++)
        {
            RefRect rect = rects[i];
            Vector2 center = GetRefRectCenter(rect);
            // Multiplies the centre by 1 + scaleNum. A centre at (2,0) with 0.2 moves to (2.4,0),
            // and centres sharing an x or y value still share it afterwards.
            center *= new Vector2(1 + scaleNum, 1 + scaleNum);
            rect.x = center.x - rect.width / 2;
            rect.y = center.y - rect.height / 2;
        }
    }

    // 図形とかその他用のScale方法
    private void ScaleFloor(List<RefRect> rects, float scaleNum)
    {
        for (int i = 0; i < rects.Count; i++)
        {
            RefRect rect = rects[i];
            Vector2 center = GetRefRectCenter(rect);
            // Moves the centre a fixed distance outward along its own direction, so (2,0) with 0.2
            // goes to (2.2,0). A centre exactly at the origin has a zero normalized vector and
            // stays put.
            center += center.normalized * scaleNum;
            rect.x = center.x - rect.width / 2;
            rect.y = center.y - rect.height / 2;
        }
    }
    private bool IsOverlaps(List<RefRect> rects1, List<RefRect> rects2)
    {
        foreach(RefRect r1 in rects1)
        {
            foreach (RefRect r2 in rects2)
            {
                // r1 != r2 keeps a rectangle from being tested against itself when both lists are
                // the same group.
                if((r1 != r2) && r1.Overlaps(r2))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool ShouldScaling(List<RefRect> innerRefRects, List<RefRect> mainRefRects, List<RefRect> outerRefRects)
    {
        // Checks every ordered pair across all three groups at once. Each overlap is therefore
        // seen twice, but only the first hit matters.
        List<RefRect> refRectList = mainRefRects.ConvertAll(v => v);
        refRectList = refRectList.Concat(innerRefRects).ToList();
        refRectList = refRectList.Concat(outerRefRects).ToList();
        for (int i = 0; i < refRectList.Count; i++)
        {
            RefRect rect1 = refRectList[i];
            for (int j = 0; j < refRectList.Count; j++)
            {
                RefRect rect2 = refRectList[j];
                if (rect1 != rect2 && rect1.Overlaps(rect2))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private RefRect MakeGeometicFloor(int floorSizeMin, int floorSizeMax, Vector2 vertex)
    {
        // 幾何上の箱を生成する
        float unit = 0.2f;

        RefRect retVal = new RefRect();
        // With unit 0.2, a size of 6 gives (6+2)*0.2 = 1.6 units, and the +2 is removed again when
        // MakeFloorByGeometicFloor converts to tiles.
        float width = (Random.Range(floorSizeMin, floorSizeMax + 1) + 2) * unit;
        float height = (Random.Range(floorSizeMin, floorSizeMax + 1) + 2) * unit;

        retVal.x = vertex.x - width / 2;
        retVal.y = vertex.y - height / 2;
        retVal.width = width;
        retVal.height = height;

        return retVal;
    }

    // figureのvertexList内の領域からランダム点を生成して、floor_numの数で返す
    private void SetRandomPoint(List<Vector2> vertexList, List<Vector2> innerVertexList, List<Vector2> outerVertexList, int point_num)
    {
        bool is_create_center = false;
        // A 50% chance that the first extra floor becomes the single central inner room; Grid
        // layouts never get one.
        bool isCreateInner = Utility.Probability(0.5f);
        if (this.dungeonType == Const.DungeonType.Grid)
        {
            isCreateInner = false;
        }

        List<int> floorIndexList = new List<int>();
        for (int i = 0; i < vertexList.Count; i++)
        {
            floorIndexList.Add(i);
        }

        for (int i = 0; i < point_num; i++)
        {
            if (!is_create_center && isCreateInner)
            {
                is_create_center = true;
                List<Vector2> inner_vertexes = GetFigureRotatedVertexes(1, Random.Range(0.4f, 0.5f));
                innerVertexList.Add(inner_vertexes[0]);
            }
            else
            {
                if (floorIndexList.Count >= 1)
                {
                    // Each main index can host at most one outer room, so extra floors beyond the
                    // main count are dropped.
                    int randomIndex = floorIndexList[Random.Range(0, floorIndexList.Count)];
                    floorIndexList.Remove(randomIndex);
                    // Places the outer room along the chosen main vertex's angle at radius 1.4 to
                    // 1.6, outside the unit-radius main ring.
                    Vector2 outer_vertex = GetFigureRotatedVertex(GetRadian(randomIndex), Random.Range(1.4f, 1.6f));
                    outerVertexList.Add(outer_vertex);
                }
            }
        }
    }

    //mainFloorIndexから正多角形の点のいち
    private float GetRadian(int mainFloorIndex)
    {
        // The angle of the i-th corner of a regular angleNum-gon. With angleNum 4 and startRadian
        // 0.5, index 2 gives 0.5 + π. It needs angleNum set by one of the vertex builders first.
        float rad = Mathf.PI * 2 / angleNum;
        return startRadian + rad * mainFloorIndex;
    }
    // 主幹の部屋の四角点を求める
    private List<Vector2> GetGridVertexes(int _angleNum)
    {
        List<Vector2> retval = new List<Vector2>();
        List<int> angleNumList = new List<int>();
        angleNumList.Add(4);
        angleNumList.Add(6);
        angleNumList.Add(9);
        // Reversed to 9, 6, 4, so the loop picks the largest layout not above the request: 7 gives
        // 6, and 3 leaves angleNum at 0 with no vertices.
        angleNumList.Reverse();

        startRadian = Random.Range(0, Mathf.PI * 2);

        foreach (int num in angleNumList)
        {
            if (_angleNum >= num)
            {
                angleNum = num;
                break;
            }
        }
        switch (angleNum)
        {
            case 4:
                retval.Add(GetRandomGridPosition(-1, -1));
                retval.Add(GetRandomGridPosition(1, -1));
                retval.Add(GetRandomGridPosition(-1, 1));
                retval.Add(GetRandomGridPosition(1, 1));
                break;
            case 6:
                retval.Add(GetRandomGridPosition(-0.5f, -1));
                retval.Add(GetRandomGridPosition(0.5f, -1));
                retval.Add(GetRandomGridPosition(-0.5f, 0));
                retval.Add(GetRandomGridPosition(0.5f, 0));
                retval.Add(GetRandomGridPosition(-0.5f, 1));
                retval.Add(GetRandomGridPosition(0.5f, 1));
                break;
            case 9:
                retval.Add(GetRandomGridPosition(-1, -1));
                retval.Add(GetRandomGridPosition(0, -1));
                retval.Add(GetRandomGridPosition(1, -1));
                retval.Add(GetRandomGridPosition(-1, 0));
                retval.Add(GetRandomGridPosition(0, 0));
                retval.Add(GetRandomGridPosition(1, 0));
                retval.Add(GetRandomGridPosition(-1, 1));
                retval.Add(GetRandomGridPosition(0, 1));
                retval.Add(GetRandomGridPosition(1, 1));
                break;
        }

        return retval;
    }

    private Vector2 GetRandomGridPosition(float xSign, float ySign)
    {
        // Each non-zero axis lands 1 to 1.2 units from the centre with the given sign, and a 0
        // sign keeps that axis at 0.
        return new Vector2(Random.Range(1f, 1.2f) * xSign, Random.Range(1f, 1.2f) * ySign);
    }

    private List<Vector2> GetFigureRotatedVertexes(int _angleNum, float radius = 1f)
    {
        List<Vector2> retVal = new List<Vector2>();
        float rad = Mathf.PI * 2 / _angleNum;
        // Only the first call in an attempt sets the start angle and corner count. Later calls,
        // such as the inner-room call with _angleNum 1, reuse the main startRadian, so their first
        // point lies along the first main vertex's direction.
        if (angleNum == 0)
        {
            startRadian = Random.Range(0, Mathf.PI * 2);
            angleNum = _angleNum;
        }
        for (int i = 0; i < angleNum; i++)
        {
            retVal.Add(new Vector2(Mathf.Cos(startRadian + rad * i) * radius, Mathf.Sin(startRadian + rad * i) * radius));
        }
        return retVal;
    }

    // 指定角度と半径の点を求める
    private Vector2 GetFigureRotatedVertex(float radian, float radius = 1f)
    {
        // A point on the circle of the given radius at the given angle.
        return new Vector2(Mathf.Cos(radian) * radius, Mathf.Sin(radian) * radius);
    }

    // GetFigureVertexes()で生成した点の辺上の点を返す
    private Vector2[] GetRandomFigurePositions(int angleNum)
    {
        // The same random fraction is used on every edge, so every returned point sits equally far
        // along its edge.
        float rand = Random.Range(0, 1f);

        Vector2[] vertexes1 = GetFigureVertexes(angleNum);
        Vector2[] vertexes2 = new Vector2[angleNum];

        int length = vertexes1.Length;
        // 線分上を指定されて進んだ点を計算する
        for (int i = 0; i < vertexes1.Length; i++)
        {
            Vector2 start = vertexes1[(i) % length];
            Vector2 end = vertexes1[(i + 1) % length];
            float addX = (end.x - start.x) * rand + start.x;
            // Computes y from the edge's line equation at the chosen x.
            float addY = ((end.y - start.y) / (end.x - start.x)) * (addX - start.x) + (start.y);
            Vector2 random = new Vector2(addX, addY);
            vertexes2[i] = random;
        }
        return vertexes2;
    }

    // floorCountに辺が一致する凸図形のリストを返す
    private Vector2[] GetFigureVertexes(int angleNum)
    {
        Vector2[] vertexes = new Vector2[angleNum];
        float rad = Mathf.PI * 2 / angleNum;
        // A quarter-turn offset on a square puts corners at 45 degrees so its sides run along the
        // axes. Other counts start with a corner straight up.
        float offset = angleNum == 4 ? (Mathf.PI / 4) : (Mathf.PI / 2);
        for (int i = 0; i < vertexes.Length; i++)
        {
            vertexes[i] = new Vector2(Mathf.Cos((offset) + rad * i) * 1, Mathf.Sin((offset) + rad * i) * 1);
        }
        return vertexes;
    }

    private List<Vector2> MakePath(RefRect floor1, RefRect floor2, bool isOutside = false)
    {
        // 1部屋目の通路を生やす位置
        Vector2 floor1_target_position = new Vector2(Random.Range((int)(floor1.x + 1), (int)(floor1.x + floor1.width - 1)), Random.Range((int)(floor1.y + 1), (int)(floor1.y + floor1.height - 1)));
        // 2部屋目の通路を生やす位置
        Vector2 floor2_target_position = new Vector2(Random.Range((int)(floor2.x + 1), (int)(floor2.x + floor2.width - 1)), Random.Range((int)(floor2.y + 1), (int)(floor2.y + floor2.height - 1)));
        Vector2 start = floor1_target_position;
        Vector2 end = floor2_target_position;

        List<Vector2> path = new List<Vector2>();

        // パスの床判定リスト上の値
        int overlapedPath = 0;
        int hitCount = 0;
        int sameRowPathCounter = 0;
        int sameColumnPathCounter = 0;
        bool isCrossed = false;
        bool isPathCrossed = false;

        // Junctions go into local lists first and reach the shared lists only if the route is
        // accepted, so a rejected route leaves no marks.
        List<Vector2Int> floorJunction = new List<Vector2Int>();
        List<Vector2Int> pathJunction = new List<Vector2Int>();
        GenerateStatus prePathStatus = GenerateStatus.None;
        Vector2Int prePathPos = Vector2Int.zero;

        List<int> orderIndexes = new List<int>();
        List<int> orderIndexes2 = new List<int>();

        bool isVertical = false;
        bool isHorizontal = false;

        //始点と終点が条件を満たす位置関係にあるかを調べ、経路を割り出す
        if (start.x <= end.x)
        {
            // The route is an L shape: one leg along a row and one along a column. The flags pick
            // which corner it bends through: when start is at or before end on both axes, the legs
            // run along end.x and start.y and meet at (end.x, start.y).
            isHorizontal = true;
        }
        if (start.y <= end.y)
        {
            isVertical = true;
        }
        if (!isVertical && !isHorizontal)
        {
            orderIndexes.Add((int)end.y);
            orderIndexes2.Add((int)start.y);

            orderIndexes.Add((int)end.x);
            orderIndexes2.Add((int)start.x);
        }
        else if (!isVertical && isHorizontal)
        {
            orderIndexes.Add((int)start.x);
            orderIndexes2.Add((int)end.x);

            orderIndexes.Add((int)end.y);
            orderIndexes2.Add((int)start.y);
        }
        else if (isVertical && !isHorizontal)
        {
            orderIndexes.Add((int)end.x);
            orderIndexes2.Add((int)start.x);

            orderIndexes.Add((int)start.y);
            orderIndexes2.Add((int)end.y);
        }
        else if (isVertical && isHorizontal)
        {
            orderIndexes.Add((int)start.y);
            orderIndexes2.Add((int)end.y);

            orderIndexes.Add((int)start.x);
            orderIndexes2.Add((int)end.x);
        }

        //チェック開始
        for (int i = 0; i < orderIndexes.Count; i++)
        {
            // Each leg covers orderIndexes[i] to orderIndexes2[i] inclusive, so the corner cell is
            // visited by both legs.
            for (int j = 0; j <= (orderIndexes2[i] - orderIndexes[i]); j++)
            {

                //実際のインデックスを返す変数
                int pathIndexX, pathIndexY;
                //コスパの悪い場合分け
                if (!isVertical && !isHorizontal)
                {
                    if (i == 0)
                    {
                        pathIndexX = (int)end.x;
                        pathIndexY = orderIndexes2[i] - j;
                    }
                    else
                    {
                        pathIndexX = orderIndexes2[i] - j;
                        pathIndexY = (int)start.y;
                    }
                }
                else if (!isVertical && isHorizontal)
                {
                    if (i == 0)
                    {
                        pathIndexX = orderIndexes[i] + j;
                        pathIndexY = (int)end.y;
                    }
                    else
                    {
                        pathIndexX = (int)start.x;
                        pathIndexY = orderIndexes2[i] - j;
                    }
                }
                else if (isVertical && !isHorizontal)
                {
                    if (i == 0)
                    {
                        pathIndexX = orderIndexes2[i] - j;
                        pathIndexY = (int)end.y;
                    }
                    else
                    {
                        pathIndexX = (int)start.x;
                        pathIndexY = orderIndexes[i] + j;
                    }
                }
                else if (isVertical && isHorizontal)
                {
                    if (i == 0)
                    {
                        pathIndexX = (int)end.x;
                        pathIndexY = orderIndexes[i] + j;
                    }
                    else
                    {
                        pathIndexX = orderIndexes[i] + j;
                        pathIndexY = (int)start.y;
                    }
                }
                else
                {
                    pathIndexX = pathIndexY = 0;
                    MyDebug.LogError("okasii");
                    break;
                }
                // Room cells are walked through but never added to the path, so the returned route
                // holds only corridor cells.
                if (generate_status_list[pathIndexY, pathIndexX] == GenerateStatus.Floor)
                {
                    if (GetCrossStatusCount(GenerateStatus.NotGeneratablePath, pathIndexX, pathIndexY) >= 2)
                    {
                        hitCount++;
                    }
                }
                else
                {
                    if (generate_status_list[pathIndexY, pathIndexX] == GenerateStatus.NotGeneratablePath)
                    {
                        overlapedPath++;
                    }
                    // The counters track consecutive corridor cells that have an existing Path
                    // neighbour in the same column or row. Two in a row means the new corridor
                    // runs alongside an old one, and the route is rejected.
                    if (GetVerticalStatusCount(GenerateStatus.Path, pathIndexX, pathIndexY) >= 1)
                    {
                        sameColumnPathCounter++;
                    }
                    else
                    {
                        sameColumnPathCounter = 0;
                    }

                    if (GetHorizontalStatusCount(GenerateStatus.Path, pathIndexX, pathIndexY) >= 1)
                    {
                        sameRowPathCounter++;
                    }
                    else
                    {
                        sameRowPathCounter = 0;
                    }
                    if (sameColumnPathCounter >= 2)
                    {
                        isCrossed = true;
                    }
                    if (sameRowPathCounter >= 2)
                    {
                        isPathCrossed = true;
                    }

                    path.Add(new Vector2(pathIndexX, pathIndexY));
                }

                // 分岐する通路と床を記録する
                // 分岐は床の始まりの少し先、通路の終わりの少し前に設定するので、その条件のチェックを行う
                if (generate_status_list[pathIndexY, pathIndexX] != GenerateStatus.Floor
                    && prePathStatus == GenerateStatus.Floor)
                {
                    floorJunction.Add(prePathPos);
                    pathJunction.Add(new Vector2Int(pathIndexX, pathIndexY));
                }

                // Stepping into a room marks the room cell, unless it has four room neighbours.
                // The None start value keeps the very first cell from counting as an entry.
                if (generate_status_list[pathIndexY, pathIndexX] == GenerateStatus.Floor
                    && prePathStatus != GenerateStatus.Floor
                    && prePathStatus != GenerateStatus.None
                    && GetCrossStatusCount(GenerateStatus.Floor, pathIndexX, pathIndexY) <= 3)
                {
                    floorJunction.Add(new Vector2Int(pathIndexX, pathIndexY));
                    pathJunction.Add(prePathPos);
                }

                prePathStatus = generate_status_list[pathIndexY, pathIndexX];

                prePathPos = new Vector2Int(pathIndexX, pathIndexY);
            }
        }

        // Routes crossing three or more ring cells, touching a room corner, or running beside
        // another corridor throw. Callers catch the exception and drop the route.
        if (
            overlapedPath >= 3 || hitCount >= 1 || isCrossed || isPathCrossed
            )
        {
            throw new System.Exception();
        }

        foreach (Vector2Int vertex in floorJunction)
        {
            floorJunctionList.Add(vertex);
        }
        foreach (Vector2Int vertex in pathJunction)
        {
            pathJunctionList.Add(vertex);
        }
        // 経路の床判定を座標配列を元に更新する
        foreach (Vector2 pos in path)
        {
            // Stamped only after acceptance, so later MakePath calls see this corridor as Path for
            // their own side-by-side checks.
            this.generate_status_list[(int)pos.y, (int)pos.x] = GenerateStatus.Path;
        }

        return path;
    }

    // 上下で指定の判定に一致する数を返す
    private int GetVerticalStatusCount(GenerateStatus generateStatus, int x, int y)
    {
        int retval = 0;
        // No bounds checks; callers only pass cells inside the 9-cell map padding.
        if (generate_status_list[y - 1, x] == generateStatus)
        {
            retval++;
        }
        if (generate_status_list[y + 1, x] == generateStatus)
        {
            retval++;
        }
        return retval;
    }

    // 左右で指定の判定に一致する数を返す
    private int GetHorizontalStatusCount(GenerateStatus generateStatus, int x, int y)
    {
        int retval = 0;
        // Like the vertical count, this has no bounds checks and depends on the padding margin.
        if (generate_status_list[y, x - 1] == generateStatus)
        {
            retval++;
        }
        if (generate_status_list[y, x + 1] == generateStatus)
        {
            retval++;
        }
        return retval;
    }

    // 上下左右で指定の判定に一致する数を返す
    private int GetCrossStatusCount(GenerateStatus generateStatus, int x, int y)
    {
        return GetHorizontalStatusCount(generateStatus, x, y) + GetVerticalStatusCount(generateStatus, x, y);
    }

    private void UpdateGenerateFloorStatus(RefRect rect)
    {
        // Cells up to 3 tiles around the room that were still free become NotGeneratableFloor.
        // Cells already stamped by other rooms or paths keep their status.
        for (int i = (int)Mathf.Max(rect.y - 3, 0); i < (int)Mathf.Min(rect.y + rect.height + 3, mapSizeHeight); i++)
        {
            for (int j = (int)Mathf.Max(rect.x - 3, 0); j < (int)Mathf.Min(rect.x + rect.width + 3, mapSizeWidth); j++)
            {
                if (this.generate_status_list[i, j] == GenerateStatus.GeneratableFloor)
                {
                    this.generate_status_list[i, j] = GenerateStatus.NotGeneratableFloor;
                }
            }
        }

        // The one-tile ring, after the first pass, becomes NotGeneratablePath. MakePath counts
        // these ring cells when it judges a corridor.
        for (int i = (int)Mathf.Max(rect.y - 1, 0); i < (int)Mathf.Min(rect.y + rect.height + 1, mapSizeHeight); i++)
        {
            for (int j = (int)Mathf.Max(rect.x - 1, 0); j < (int)Mathf.Min(rect.x + rect.width + 1, mapSizeWidth); j++)
            {
                if (this.generate_status_list[i, j] == GenerateStatus.NotGeneratableFloor)
                {
                    this.generate_status_list[i, j] = GenerateStatus.NotGeneratablePath;
                }
            }
        }

        if (Mathf.Abs(rect.x) >= 128 || Mathf.Abs(rect.y) >= 128)
        {
            MyDebug.LogWarning(" x : " + rect.x + ", y : " + rect.y);
            return;
        }
        //床の判定のリストを更新
        for (int i = (int)rect.y; i < (int)(rect.y + rect.height); i++)
        {
            for (int j = (int)rect.x; j < (int)(rect.x + rect.width); j++)
            {
                if (this.generate_status_list[i, j] != GenerateStatus.GeneratableFloor)
                {
                    this.generate_status_list[i, j] = GenerateStatus.Floor;
                }
            }
        }
    }

    private bool IsFloorGeneratable(RefRect rect)
    {
        // Returns true only when every cell under the rectangle is still untouched.
        for (int i = (int)rect.y; i < (int)(rect.y + rect.height); i++)
        {
            for (int j = (int)rect.x; j < (int)(rect.x + rect.width); j++)
            {
                if (this.generate_status_list[i, j] != GenerateStatus.GeneratableFloor)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private Const.FieldType getFieldType(int weight)
    {
        string retVal = "";
        for (int i = 1; i <= 9; i++)
        {
            // 2 << i gives 0x4 for i 1 up to 0x400 for i 9. Each clear bit appends its digit, so a
            // weight of 0x700 (bits 7 to 9) yields Wall_123456. Enum.Parse throws if no FieldType
            // member has that name.
            int bit = 2 << i;
            if ((weight & bit) < 1)
            {
                retVal += i;
            }
        }
        return (Const.FieldType)System.Enum.Parse(typeof(Const.FieldType), "Wall_" + retVal);
    }

    private void SetWeight(int x, int y, int[,] weight_list)
    {
        // ORs bits into the eight neighbours of an open cell: the row above gets 0x400, 0x700 and
        // 0x100, the sides get 0x490 and 0x124, and the row below gets 0x10, 0x1C and 0x4. Bit
        // 0x40 is never set, so digit 5 appears in every name built from a non-zero weight.
        if (x >= 1 && y >= 1)
        {
            weight_list[y - 1, x - 1] |= 0x400;
        }
        if (y >= 1)
        {
            weight_list[y - 1, x] |= 0x400;
            weight_list[y - 1, x] |= 0x200;
            weight_list[y - 1, x] |= 0x100;
        }
        if (x <= weight_list.GetLength(1) - 2 && y >= 1)
        {
            weight_list[y - 1, x + 1] |= 0x100;
        }

        if (x >= 1)
        {
            weight_list[y, x - 1] |= 0x400;
            weight_list[y, x - 1] |= 0x80;
            weight_list[y, x - 1] |= 0x10;
        }
        if (x <= weight_list.GetLength(1) - 2)
        {
            weight_list[y, x + 1] |= 0x4;
            weight_list[y, x + 1] |= 0x20;
            weight_list[y, x + 1] |= 0x100;
        }
        if (x >= 1 && y <= weight_list.GetLength(0) - 2)
        {
            weight_list[y + 1, x - 1] |= 0x10;
        }
        if (y <= weight_list.GetLength(0) - 2)
        {
            weight_list[y + 1, x] |= 0x10;
            weight_list[y + 1, x] |= 0x8;
            weight_list[y + 1, x] |= 0x4;
        }
        if (x <= weight_list.GetLength(1) - 2 && y <= weight_list.GetLength(0) - 2)
        {
            weight_list[y + 1, x + 1] |= 0x4;
        }
    }

    private enum GenerateStatus
    {
        /// <summary>
        /// 0 is the default of a new array, so an unstamped grid reads as GeneratableFloor
        /// everywhere.
        /// </summary>
        GeneratableFloor = 0,
        NotGeneratableFloor = 1,
        NotGeneratablePath = 2,
        Floor = 3,
        Path = 4,
        /// <summary>
        /// Only used as MakePath's starting previous status, so the first route cell never counts
        /// as entering a room.
        /// </summary>
        None = 5,
    }
}
