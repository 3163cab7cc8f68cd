using System;

/// <summary>
/// ダンジョン種別参照クラス
/// </summary>
[Serializable]
public class DungeonTypeData
{
    public int id; // ダンジョンID

    public string name; // ダンジョンの名前
    public string description; // ダンジョンに行くにあたっての説明
    public Const.DifficultyType difficulty_type; // ダンジョンの種類(つよさ)
    public int deepest_num; // 最深階

    public bool start_with_big_bread; // 最初からばかでかパンを持っているか持っていないか
    public int posession_limit; // 持ち物制限(制限解除は0に)
}
