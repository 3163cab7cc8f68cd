/*
 * Serializable master record for one band of floors: its id, name and starting floor, plus min and
 * max pairs for loop and non-loop floor counts, map size and enemy count.
 */
using System;

/// <summary>
/// 階層参照クラス
/// </summary>
[Serializable]
public class HierarchyData
{
    public int id;
    public string hierarchy_name; // 階層名

    public int start_floor_num; // 何階から
    public int loop_floor_num_min;
    public int loop_floor_num_max;
    public int not_loop_floor_num_min;
    public int not_loop_floor_num_max;
    public int floor_size_min; // マップの広さの基準
    public int floor_size_max; // マップの広さの基準
    public int enemy_num_min; // 敵の数最小
    public int enemy_num_max; // 敵の数最大
}
