/*
 * Serializable master record linked to a hierarchy through hierarchy_id. It gives one dungeon type
 * with its appear_rate, plus min and max ranges for floor counts, map size, enemy count and item
 * count.
 */
using System;

/// <summary>
/// 階層ダンジョン情報参照クラス
/// </summary>
[Serializable]
public class HierarchyDungeonData
{
    public int hierarchy_id;
    public int loop_floor_num_min;
    public int loop_floor_num_max;
    public int not_loop_floor_num_min;
    public int not_loop_floor_num_max;
    public int floor_size_min; // マップの広さの基準
    public int floor_size_max; // マップの広さの基準

    public Const.DungeonType dungeon_type;
    public int appear_rate; // 出現率

    public int enemy_num_min; // 敵の数最小
    public int enemy_num_max; // 敵の数最大
    public int item_num_min; // アイテムの数最小
    public int item_num_max; // アイテムの数最大
}
