/*
 * ScriptableObject holding one item's master values: name, drop rate, description, and effect
 * type, amounts and range.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "Item", menuName = "CreateItem")]
public class MasterItem : ScriptableObject
{
    public int id;
    public string item_name;

    public int drop_rate;
    public string description;
    public Const.ItemEffectType effect_type;
    public int effect_amount;
    public int effect_amount2;
    public Const.ItemEffectRange effect_range;
    public int effect_range_amount;
}
