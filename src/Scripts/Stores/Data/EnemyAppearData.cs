using System;
using System.Collections.Generic;

/// <summary>
/// 敵出現参照クラス
/// </summary>
[Serializable]
public class EnemyAppearData
{
    public int floor_num;
    public List<int> enemy_id; // 敵のid
    public List<int> enemy_rate; // 敵の出現率
}
