using System.Collections.Generic;

/// <summary>
/// キャラクター共通のステータス（PlayerStatus, EnemyStatus の基底）
/// </summary>
[System.Serializable]
public class CharacterStatus
{
    public string name;             // 名前
    public int experience;          // 経験値（敵は倒した時にもらえる経験値）
    public int hp;                  // HP
    public int max_hp;              // 最大HP
    public int attack;              // 攻撃力
    public int max_attack;          // 攻撃力の上限
    public int defense;             // 防御力
    public int max_defense;         // 防御力の上限
    public int evasion;             // 回避率
    public int max_evasion;         // 回避率の上限
    public int dexterity;           // 命中率
    public int max_dexterity;       // 命中率の上限
    public int turn_count;          // ターンカウント（行動するたびに消費）
    public int turn_num;            // 行動する時間（100 で1ターンに1回）
    public int max_turn_num;        // 行動する時間の元の値
    public List<StatusEffect> statusEffectList; // ステータス異常
}
