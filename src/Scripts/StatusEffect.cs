using UnityEngine;

/// <summary>
/// ステータス異常（キャラクター・アイテムが持ち、セーブデータにも保存される）
/// </summary>
[System.Serializable]
public class StatusEffect
{
    public Const.ItemEffectType effectType; // 異常の種類
    public Sprite[] sprite;                 // アイコン画像
    public int turnCount;                   // 残りターン数
}
