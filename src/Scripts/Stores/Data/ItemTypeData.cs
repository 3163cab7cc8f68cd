/*
 * Serializable master record for one item type: its description, two verbs, sort order, drop share
 * and a list of is_mystery flags.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// アイテム種別参照クラス
/// </summary>
[Serializable]
public class ItemTypeData
{
    public Const.ItemType type; // アイテムタイプ
    public string description; // 説明
    public string verb1;
    public string verb2;
    public int sort_order;
    public int drop_rate; // アイテムの出現割合
    public List<bool> is_mystery;
}
