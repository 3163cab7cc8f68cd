/*
 * Serializable trap master row: name, effect type, amounts and range.
 */
using UnityEngine;


[System.Serializable]
public class TrapData
{
    public int id;
    public string trap_name;

    public Const.ItemEffectType effect_type;
    public int effect_amount;
    public int effect_amount2;
    public Const.ItemEffectRange effect_range;
    public int effect_range_amount;
}
