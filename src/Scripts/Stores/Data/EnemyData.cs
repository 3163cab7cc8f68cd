using System;

/// <summary>
/// 敵参照クラス
/// </summary>
[Serializable]
public class EnemyData
{
    public int id;
    public string name; // 敵の名前

    public int experience; // 敵の経験値
    public int hp; // 敵の最大HP
    public int attack; // 敵の攻撃力
    public int defense; // 敵の防御力
    public int evasion; // 敵の回避力
    public int dexterity; // 敵の命中力
    public int turn_num; // 敵が行動する時間
    public int effect_type; // 敵が繰り出す効果
    public Const.EnemyType attack_type; // 敵の攻撃種類
    public int drop_rate; // 敵が持つアイテムの割合
}
