using System;

/// <summary>
/// 効果参照クラス
/// </summary>
[Serializable]
public class EffectData
{
    public Const.ItemEffectType effect_type; // 効果タイプ
    public int effect_amount; // 効果の大きさ
    public int effect_amount2; // 効果の大きさその2
    public Const.ItemEffectRange effect_range;
    public int effect_range_amount;

}
