/*
 * Serializable master record for one item. It covers identity, drop and shop settings, effect
 * parameters and wait times, plus the mystery_name that SaveAndLoader.SaveDungeon writes out for
 * every item id.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// アイテム参照クラス
/// </summary>
[Serializable]
public class ItemData
{
    public int id;
    public string item_name; // アイテム名
    public int drop_rate; // 出現確率
    public string description; // アイテムの説明
    public Const.ItemEffectType effect_type; // 効果の種類
    public int effect_amount; // 効果の大きさ
    public int effect_amount2; // 効果の大きさその2
    public Const.ItemEffectRange effect_range;
    public int effect_range_amount;
    public bool is_throw_effect; // 投げた時に効果が発生するかどうか
    public Const.ItemUseType use_type; // 行動選択ダイアログに表示する文字列
    public int price; // 値段
    public bool is_shop; // ショップに売ってあるかどうか
    public int judge_wait_ms;
    public int wait_ms;
    public string mystery_name;
    public List<bool> is_drop;
}
